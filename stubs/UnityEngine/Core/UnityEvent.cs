// Stands in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners; a UnityEvent's persistent calls (set in a prefab) call a component's method without arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private readonly List<Delegate> listeners = new List<Delegate>();

		protected void Add(Delegate listener) => listeners.Add(listener);
		protected void Remove(Delegate listener) => listeners.Remove(listener);
		public void RemoveAllListeners() => listeners.Clear();

		/// <summary>The listeners present when a call starts, in the order they were added.</summary>
		protected IEnumerable<T> Listeners<T>() where T : Delegate => listeners.ToArray().OfType<T>();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[Serializable]
		private class PersistentCall
		{
			[SerializeField] internal MonoBehaviour m_Target = null;
			[SerializeField] internal string m_MethodName = null;
		}

		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);

		/// <summary>The persistent calls, then the listeners, as Unity orders them.</summary>
		public void Invoke()
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
				call.m_Target.GetType().GetMethod(call.m_MethodName, Type.EmptyTypes).Invoke(call.m_Target, null);
			foreach (UnityAction call in Listeners<UnityAction>()) call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Listeners<UnityAction<T0>>()) call(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in Listeners<UnityAction<T0, T1>>()) call(arg0, arg1); }
	}
}
