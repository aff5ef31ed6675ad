// Stands in for UnityEngine.ScriptableObject: a data object with Awake, OnEnable, OnDisable and OnDestroy.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type) => Create(type, null);

		/// <summary>Creates it, lets the loader set its serialized fields, then sends Awake and OnEnable.</summary>
		internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.SetDefaults(instance);
			fill?.Invoke(instance);
			Messages.Send(instance, "Awake");
			Messages.Send(instance, "OnEnable");
			return instance;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			Messages.Send(this, "OnDisable");
			Messages.Send(this, "OnDestroy");
			base.DestroyNow();
		}
	}
}
