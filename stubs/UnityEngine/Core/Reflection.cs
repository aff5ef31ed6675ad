// Stands in for the engine's knowledge of the scripts: the program's assemblies, its types by name, its start-up methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Reflection
	{
		private static List<Assembly> assemblies;
		private static List<MethodInfo> initializeMethods;

		/// <summary>The loaded assemblies built against this engine, and those they reference in turn.</summary>
		private static List<Assembly> Assemblies()
		{
			if (assemblies != null)
				return assemblies;
			string engine = typeof(Object).Assembly.GetName().Name;
			var found = new List<Assembly>();
			var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			while (pending.Count > 0)
			{
				Assembly assembly = pending.Dequeue();
				if (found.Contains(assembly) || assembly.IsDynamic || !(assembly == typeof(Object).Assembly || assembly.GetReferencedAssemblies().Any(r => r.Name == engine)))
					continue;
				found.Add(assembly);
				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
					try { pending.Enqueue(Assembly.Load(reference)); }
					catch (System.IO.IOException) { }
			}
			return assemblies = found;
		}

		internal static Type FindType(string fullName) => Assemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

		internal static List<MethodInfo> InitializeMethods()
		{
			return initializeMethods ?? (initializeMethods = Assemblies()
				.SelectMany(a => a.GetTypes())
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
				.ToList());
		}
	}
}
