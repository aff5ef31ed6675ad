// Stands in for Unity's scene loading: builds a root object and gives its components what the scene would have wired.
using System;

namespace UnityEngine
{
	public static class SceneBuilder
	{
		/// <summary>Creates an active scene root with the components; their serialized references are wired before Awake.</summary>
		public static GameObject CreateRoot(string name, params Type[] components)
		{
			EngineLoop.BeforeScene();
			GameObject root = new GameObject(name, false);
			foreach (Type type in components)
				root.AddComponent(type);
			Serialization.Wire(root);
			root.inScene = true;
			root.RefreshTree();
			return root;
		}
	}
}
