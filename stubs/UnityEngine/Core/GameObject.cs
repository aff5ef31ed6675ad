// Stands in for UnityEngine.GameObject: components, activation (OnEnable/OnDisable at once), hierarchy search.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;
		/// <summary>False for Resources templates: they live outside the scene and get no messages.</summary>
		internal bool inScene = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene, bool rect = false)
		{
			this.name = name;
			this.inScene = inScene;
			components.Add(rect ? new RectTransform() : new Transform());
			components[0].gameObject = this;
		}

		public Transform transform => (Transform)components[0];
		// Stands in for the members of Unity's core objects that the UI scripts call.
		/// <summary>A GameObject is its own gameObject.</summary>
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>Active in a scene: its behaviours get Awake, OnEnable, Update and coroutines.</summary>
		internal bool IsLive => !destroyed && activeInHierarchy && transform.root.gameObject.inScene;

		public void SetActive(bool value)
		{
			if (active == value || destroyed)
				return;
			active = value;
			RefreshTree();
		}

		/// <summary>Brings every behaviour below this object in line with its active state, as Unity does on any change.</summary>
		internal void RefreshTree()
		{
			foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true))
				behaviour.Refresh();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in require.types)
					if (required != null && GetComponent(required) == null)
						AddComponent(required);
			if (type == typeof(RectTransform))
				return transform as RectTransform ?? UseRectTransform();
			if (type == typeof(Transform))
				return transform;
			Component component = AddRaw(type);
			Serialization.SetDefaults(component);
			(component as MonoBehaviour)?.Refresh();
			return component;
		}

		internal Component AddRaw(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		/// <summary>Unity swaps the Transform for a RectTransform when a UI component needs one.</summary>
		private RectTransform UseRectTransform()
		{
			Transform old = transform;
			RectTransform rect = new RectTransform { gameObject = this };
			rect.TakeOver(old);
			components[0] = rect;
			old.destroyed = true;
			all.Remove(old);
			return rect;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Below(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					found.AddRange(t.gameObject.GetComponents<T>());
			return found.ToArray();
		}

		/// <summary>This object and its descendants, depth first, parents before children.</summary>
		private IEnumerable<GameObject> Below(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (Transform child in transform.children.ToArray())
				foreach (GameObject g in child.gameObject.Below(includeInactive))
					yield return g;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			GameObject[] tree = Below(true).ToArray();
			foreach (GameObject g in tree)
				foreach (MonoBehaviour behaviour in g.GetComponents<MonoBehaviour>())
					behaviour.Disable();
			foreach (GameObject g in tree)
				foreach (MonoBehaviour behaviour in g.GetComponents<MonoBehaviour>())
					behaviour.SendDestroy();
			transform.Detach();
			foreach (GameObject g in tree)
			{
				foreach (Component component in g.components.ToArray())
					component.MarkDestroyed();
				g.destroyed = true;
				all.Remove(g);
			}
		}
	}
}
