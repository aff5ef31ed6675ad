// Stands in for Unity's serializer: which fields it keeps, the values it gives them, and the references a scene wires.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Serialization
	{
		/// <summary>How deep wiring creates objects for objects it created.</summary>
		private const int WiringDepth = 6;
		private const int NestingDepth = 7;
		private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a type it can hold.</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			if (fields.TryGetValue(type, out FieldInfo[] found))
				return found;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType)));
			return fields[type] = list.ToArray();
		}

		internal static Type ElementType(Type type)
		{
			if (type.IsArray)
				return type.GetArrayRank() == 1 ? type.GetElementType() : null;
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
		}

		private static bool IsSerializable(Type type)
		{
			Type element = ElementType(type);
			if (element != null)
				return ElementType(element) == null && IsSerializable(element);
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| (type.IsSerializable && !(type.Namespace ?? "").StartsWith("System") && !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericTypeDefinition
					&& !(type.IsGenericType && !typeof(UnityEventBase).IsAssignableFrom(type)));
		}

		/// <summary>A [Serializable] class or struct whose fields Unity serializes in place.</summary>
		internal static bool IsNested(Type type) => !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && ElementType(type) == null;

		/// <summary>What Unity's deserializer leaves: no serialized string, list, array or nested class is null.</summary>
		internal static void SetDefaults(object target, int depth = 0)
		{
			foreach (FieldInfo field in Fields(target.GetType()))
			{
				Type type = field.FieldType;
				object value = field.GetValue(target);
				if (value == null && depth < NestingDepth)
				{
					if (type == typeof(string))
						value = "";
					else if (type.IsArray)
						value = Array.CreateInstance(type.GetElementType(), 0);
					else if (ElementType(type) != null || (IsNested(type) && type.IsClass))
						value = Activator.CreateInstance(type, true);
					field.SetValue(target, value);
				}
				if (value != null && IsNested(type) && type.IsClass && depth < NestingDepth)
					SetDefaults(value, depth + 1);
			}
		}

		/// <summary>Gives every component under the object the references the missing scene would have set.</summary>
		internal static void Wire(GameObject gameObject, int depth = 0)
		{
			foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
				if (!(component is Transform))
					foreach (FieldInfo field in Fields(component.GetType()))
						Wire(component, field, depth);
		}

		private static void Wire(Component component, FieldInfo field, int depth)
		{
			// A field hidden from the Inspector is never set in a scene: the scripts fill it at run time.
			if (field.IsDefined(typeof(HideInInspector)))
				return;
			Type type = field.FieldType;
			Type element = ElementType(type);
			object value = field.GetValue(component);
			if (element != null && typeof(Object).IsAssignableFrom(element) && ((ICollection)value).Count == 0)
			{
				Object item = Reference(component, field.Name, element, depth, true);
				if (item == null)
					return;
				if (type.IsArray)
				{
					Array array = Array.CreateInstance(element, 1);
					array.SetValue(item, 0);
					field.SetValue(component, array);
				}
				else
					((IList)value).Add(item);
			}
			else if (typeof(Object).IsAssignableFrom(type) && (Object)value == null)
				field.SetValue(component, Reference(component, field.Name, type, depth, false));
		}

		/// <summary>The same object's component, else a new child named after the field (an instance of the prefab "&lt;component type&gt;/&lt;field&gt;" if there is one); for an asset the resource "&lt;component type&gt;/&lt;field&gt;" if there is one, else a blank one.</summary>
		private static Object Reference(Component owner, string fieldName, Type type, int depth, bool inList)
		{
			if (type.IsAbstract || type.IsInterface || type == typeof(Object) || type == typeof(Component))
				return null;
			bool child = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			if (!child && typeof(ScriptableObject).IsAssignableFrom(type))
				return Resources.Load(owner.GetType().Name + "/" + fieldName, type) ?? ScriptableObject.CreateInstance(type);
			if (!child)
				return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null) as Object;
			if (!inList && !typeof(Transform).IsAssignableFrom(type) && type != typeof(GameObject) && owner.GetComponent(type) != null)
				return owner.GetComponent(type);
			if (depth >= WiringDepth)
				return null;
			if (type != typeof(GameObject) && Resources.PrefabInstance(owner, fieldName, type) is Component instance)
				return instance;
			GameObject created = new GameObject(fieldName, false, owner.transform is RectTransform);
			created.transform.SetParent(owner.transform, false);
			created.inScene = true;
			Object reference = type == typeof(GameObject) ? created : (Object)created.AddComponent(type);
			Wire(created, depth + 1);
			return reference;
		}
	}
}
