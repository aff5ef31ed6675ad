// Stands in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject, found through it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			if (this is MonoBehaviour behaviour)
			{
				behaviour.Disable();
				behaviour.SendDestroy();
			}
			// A Transform is removed like any other component here; Unity refuses to destroy a
			// Transform and logs an error.
			gameObject.components.Remove(this);
			MarkDestroyed();
		}

		internal void MarkDestroyed() => base.DestroyNow();
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				(this as MonoBehaviour)?.Refresh();
			}
		}

		public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
	}
}
