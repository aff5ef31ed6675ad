// Stands in for Unity's Instantiate: copies an object tree with its serialized values, references inside it pointing to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			if (original is ScriptableObject asset)
			{
				ScriptableObject copy = ScriptableObject.Create(asset.GetType(), o => CopyFields(asset, o, map));
				copy.name = asset.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject clone = CopyTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component component && !(component is Transform))
					CopyFields(component, pair.Value, map);
			clone.name = source.name + "(Clone)";
			clone.transform.SetParent(parent, false);
			clone.inScene = true;
			clone.RefreshTree();
			return map[original];
		}

		/// <summary>Copies the objects and their placement; components are created without messages, their fields copied later.</summary>
		private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false, source.transform is RectTransform);
			copy.SetActive(source.activeSelf);
			Transform from = source.transform, to = copy.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if (from is RectTransform rectFrom && to is RectTransform rectTo)
			{
				rectTo.anchorMin = rectFrom.anchorMin;
				rectTo.anchorMax = rectFrom.anchorMax;
				rectTo.pivot = rectFrom.pivot;
				rectTo.sizeDelta = rectFrom.sizeDelta;
				rectTo.anchoredPosition = rectFrom.anchoredPosition;
			}
			map[source] = copy;
			map[from] = to;
			foreach (Component component in source.components)
				if (!(component is Transform))
					map[component] = copy.AddRaw(component.GetType());
			foreach (Transform child in from.children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParent(to, false);
				childCopy.inScene = true;
			}
			return copy;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo field in Serialization.Fields(from.GetType()))
				field.SetValue(to, Copy(field.GetValue(from), field.FieldType, map));
			if (to is Behaviour behaviour)
				behaviour.enabled = ((Behaviour)from).enabled;
		}

		private static object Copy(object value, Type type, Dictionary<Object, Object> map)
		{
			// A null field of a plain serializable class stays null here, where Unity's serializer
			// would give the copy a fresh instance.
			if (value == null || type.IsValueType || value is string)
				return value;
			if (value is Object reference)
				return reference != null && map.TryGetValue(reference, out Object copy) ? copy : value;
			Type element = Serialization.ElementType(type);
			if (element != null)
			{
				IList source = (IList)value;
				IList list = type.IsArray ? Array.CreateInstance(element, source.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < source.Count; i++)
					if (type.IsArray)
						list[i] = Copy(source[i], element, map);
					else
						list.Add(Copy(source[i], element, map));
				return list;
			}
			// An event's runtime listeners are not serialized: the copy has its persistent calls only.
			object nested = Activator.CreateInstance(value.GetType(), true);
			// The copy takes the value's runtime type; Unity's serializer, outside
			// SerializeReference, rebuilds it as the field's declared type.
			CopyFields(value, nested, map);
			return nested;
		}
	}
}
