// Stands in for UnityEngine.MonoBehaviour: the script messages (Awake, OnEnable, Start, ...) and coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		private bool awoken;
		private bool onEnableCalled;
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>Sends Awake on first activation, then OnEnable or OnDisable when enabled-and-active changes.</summary>
		internal void Refresh()
		{
			if (destroyed)
				return;
			bool live = gameObject.IsLive;
			if (live && !awoken)
			{
				awoken = true;
				Messages.Send(this, "Awake");
				if (destroyed || !gameObject.IsLive)
					return;
			}
			if (live && enabled && !onEnableCalled)
			{
				onEnableCalled = true;
				EngineLoop.Track(this);
				Messages.Send(this, "OnEnable");
			}
			else if (!(live && enabled))
				Disable();
		}

		internal void Disable()
		{
			if (onEnableCalled)
			{
				onEnableCalled = false;
				Messages.Send(this, "OnDisable");
			}
			if (!gameObject.IsLive || destroyed)
				StopAllCoroutines();
		}

		internal void SendDestroy()
		{
			StopAllCoroutines();
			if (awoken)
				Messages.Send(this, "OnDestroy");
			awoken = false;
		}

		internal bool Running => onEnableCalled && !destroyed;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (!gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
				if (coroutine.routine == routine)
					coroutine.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
				coroutine.Stop();
		}
	}
}
