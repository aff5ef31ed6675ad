// Stands in for UnityEngine.Object: identity, names, Unity's null rules, Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static int lastId;
		internal static readonly List<Object> all = new List<Object>();

		private readonly int instanceId = --lastId;
		private string objectName = "";
		internal bool destroyed;

		public Object() { all.Add(this); }

		public virtual string name { get => objectName; set => objectName = value ?? ""; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => instanceId;
		public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

		private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj))
				EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
				obj.DestroyNow();
		}

		/// <summary>Marks the object gone; subclasses first run the messages Unity sends on destruction.</summary>
		internal virtual void DestroyNow()
		{
			destroyed = true;
			all.Remove(this);
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, where it keeps the object and its hierarchy
		/// alive when another scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		/// <summary>Live objects of the type: components only on active scene objects, as Unity finds them.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			return all.Where(o => !o.destroyed && type.IsInstanceOfType(o) && (!(o is Component c) || c.gameObject.IsLive)).ToArray();
		}
	}

	[Flags]
	public enum HideFlags { None = 0, HideAndDontSave = 61 }
}
