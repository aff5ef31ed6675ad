// Stands in for UnityEditor's inspector API (the members ShotViewerUIEditor calls); there is no editor window, so nothing is drawn.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CustomEditor : Attribute
	{
		public CustomEditor(Type inspectedType) { }
	}

	/// <summary>An inspector for one object; its serialized object reads that object's fields.</summary>
	public class Editor : ScriptableObject
	{
		internal Object target;
		private SerializedObject serialized;

		public SerializedObject serializedObject => serialized ?? (serialized = new SerializedObject(target));

		public virtual void OnInspectorGUI()
		{
		}
	}

	public sealed class SerializedObject
	{
		private readonly Object target;

		public SerializedObject(Object target)
		{
			this.target = target;
		}

		/// <summary>The serialized field of that name, or null when the object has none.</summary>
		public SerializedProperty FindProperty(string propertyPath)
		{
			return target != null && Serialization.Fields(target.GetType()).Any(f => f.Name == propertyPath) ? new SerializedProperty() : null;
		}

		/// <summary>The properties read the object itself, so there is nothing to bring up to date.</summary>
		public void Update()
		{
		}

		/// <summary>No property is edited without an editor window: nothing to write back.</summary>
		public bool ApplyModifiedProperties()
		{
			return false;
		}
	}

	/// <summary>A field found by FindProperty.</summary>
	public sealed class SerializedProperty
	{
	}

	public static class EditorGUIUtility
	{
		public static bool wideMode;
		public static float labelWidth;
		public static float fieldWidth;
	}

	public static class EditorGUILayout
	{
		public static bool PropertyField(SerializedProperty property)
		{
			return false;
		}

		public static void Space()
		{
		}

		public static Rect GetControlRect(bool hasLabel, float height)
		{
			return new Rect(0f, 0f, 0f, height);
		}
	}

	public static class EditorGUI
	{
		public static void DrawRect(Rect rect, Color color)
		{
		}
	}
}
