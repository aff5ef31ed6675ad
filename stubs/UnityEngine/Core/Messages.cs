// Stands in for Unity's script messages: finds a parameterless method by name on the script's type and calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The most derived declaration, whatever its access, as Unity looks it up.</summary>
		internal static MethodInfo Find(Type type, string message)
		{
			if (methods.TryGetValue((type, message), out MethodInfo found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[(type, message)] = found;
		}

		/// <summary>Calls the message; an exception is logged and the engine goes on, as Unity's does.</summary>
		internal static object Send(Object target, string message)
		{
			MethodInfo method = Find(target.GetType(), message);
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		/// <summary>Sends a notification message to a behaviour that is running.</summary>
		internal static void Notify(MonoBehaviour target, string message)
		{
			if (target.Running)
				Send(target, message);
		}

		/// <summary>Start may be a coroutine, as in Unity.</summary>
		internal static void SendStart(MonoBehaviour target)
		{
			if (Send(target, "Start") is IEnumerator routine)
				target.StartCoroutine(routine);
		}
	}
}
