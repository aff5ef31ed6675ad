// Stands in for Unity's scene loading: builds a root object and gives its components what the scene would have wired.
using System;

namespace UnityEngine
{
	public static class SceneBuilder
	{
		/// <summary>
		/// Creates an active scene root with the components; their serialized references are wired before Awake.
		/// As in a scene, Awake and OnEnable come when the engine starts, once every root exists (at once if it has started).
		/// </summary>
		public static GameObject CreateRoot(string name, params Type[] components)
		{
			EngineLoop.BeforeScene();
			GameObject root = new GameObject(name, false);
			foreach (Type type in components)
				root.AddComponent(type);
			Serialization.Wire(root);
			root.inScene = true;
			EngineLoop.AddRoot(root);
			return root;
		}
	}
}
