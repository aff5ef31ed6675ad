// Stands in for what the session viewer needs of the engine core: the prefab instances a scene holds (a component field whose prefab is a resource, references between the objects of a prefab), Mathf.Max of several values, Vector3.Normalize.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Mathf
	{
		public static float Max(params float[] values) => values.Length == 0 ? 0f : values.Max();
	}

	public partial struct Vector3
	{
		public void Normalize() => this = normalized;
	}

	public static partial class Resources
	{
		private static readonly HashSet<string> instancing = new HashSet<string>();

		/// <summary>
		/// For a wired reference to a component, the prefab "&lt;owner's type&gt;/&lt;field&gt;" if there is one: an instance of
		/// it under the owner, named after the field; else null.
		/// </summary>
		internal static Component PrefabInstance(Component owner, string fieldName, Type type)
		{
			string path = owner.GetType().Name + "/" + fieldName;
			if (!instancing.Add(path))
				return null;
			try
			{
				if (!(Load(path, type) is Component template))
					return null;
				Component instance = Object.Instantiate(template, owner.transform);
				instance.gameObject.name = fieldName;
				return instance;
			}
			finally
			{
				instancing.Remove(path);
			}
		}

		/// <summary>A prefab field written "./child/child": that object below the field's holder, or its component of the field's type; other paths are resources.</summary>
		private static Object PrefabReference(Transform holder, string path, Type type)
		{
			if (!path.StartsWith("./", StringComparison.Ordinal))
				return Load(path, type);
			foreach (string name in path.Substring(2).Split('/'))
			{
				Transform child = null;
				for (int i = 0; i < holder.childCount && child == null; i++)
					if (holder.GetChild(i).name == name)
						child = holder.GetChild(i);
				holder = child ?? throw new ArgumentException("No object " + path + " in the prefab");
			}
			return type == typeof(GameObject) ? holder.gameObject : (Object)holder.GetComponent(type);
		}
	}
}
