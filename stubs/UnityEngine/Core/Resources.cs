// Stands in for UnityEngine.Resources: loads by path from the Resources folder beside the program (text, images, prefabs, assets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static partial class Resources
	{
		/// <summary>Reads a PNG or JPEG file into a Texture2D; the UI stand-in, which has the texture, implements it.</summary>
		static partial void LoadImage(string file, ref Object texture);

		private static Dictionary<string, List<string>> files;
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		private static string Root => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

		/// <summary>Every file under the folder, by its path without extension.</summary>
		private static Dictionary<string, List<string>> Files()
		{
			if (files != null)
				return files;
			files = new Dictionary<string, List<string>>();
			if (Directory.Exists(Root))
				foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					string relative = file.Substring(Root.Length + 1).Replace('\\', '/');
					string key = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
					if (!files.TryGetValue(key, out List<string> list))
						files[key] = list = new List<string>();
					list.Add(file);
				}
			return files;
		}

		public static Object Load(string path) => Load(path, typeof(Object));

		public static Object Load(string path, Type systemTypeInstance)
		{
			Files().TryGetValue(path.Replace('\\', '/').Trim('/'), out List<string> candidates);
			return candidates?.Select(f => Match(LoadFile(f), systemTypeInstance)).FirstOrDefault(o => o != null);
		}

		/// <summary>Everything of the type under the folder and its subfolders.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = path.Replace('\\', '/').Trim('/');
			return Files().Where(p => folder.Length == 0 || p.Key.StartsWith(folder + "/", StringComparison.Ordinal))
				.SelectMany(p => p.Value).Select(f => Match(LoadFile(f), typeof(T))).Where(o => o != null).Cast<T>().ToArray();
		}

		/// <summary>The object itself if it is of the type; for a prefab, its root's component of the type.</summary>
		private static Object Match(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset))
				return asset;
			return asset is GameObject prefab && typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
		}

		private static Object LoadFile(string file)
		{
			if (loaded.TryGetValue(file, out Object asset) && asset)
				return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".txt": case ".json": case ".csv": case ".xml":
					asset = new TextAsset(File.ReadAllText(file));
					break;
				case ".png": case ".jpg":
					LoadImage(file, ref asset);
					break;
				case ".prefab":
					GameObject prefab = Prefab(JObject.Parse(File.ReadAllText(file)));
					Serialization.Wire(prefab);
					asset = prefab;
					break;
				case ".asset":
					JObject json = JObject.Parse(File.ReadAllText(file));
					Type type = Reflection.FindType((string)json["type"]) ?? throw new TypeLoadException("No type " + json["type"] + " for " + file);
					asset = ScriptableObject.Create(type, o => JsonUtility.Read(json, o, Load));
					break;
				default:
					return null;
			}
			if (asset != null && !(asset is GameObject))
				asset.name = name;
			return loaded[file] = asset;
		}

		/// <summary>A template object outside the scene: {"name", "components": [type name or {"type", "fields"}], "children": [...]}.</summary>
		private static GameObject Prefab(JObject json, bool rect = false)
		{
			GameObject prefab = new GameObject((string)json["name"] ?? "", false, rect);
			var fieldValues = new List<KeyValuePair<Component, JObject>>();
			var listed = new HashSet<Component>();
			foreach (JToken entry in json["components"] ?? new JArray())
			{
				string typeName = entry.Type == JTokenType.String ? (string)entry : (string)entry["type"];
				Type type = Reflection.FindType(typeName) ?? throw new TypeLoadException("No component type " + typeName);
				// One a RequireComponent added is taken; a type listed again is another component.
				Component component = prefab.GetComponent(type) is Component existing && type == existing.GetType() && listed.Add(existing) ? existing : prefab.AddComponent(type);
				listed.Add(component);
				if ((entry as JObject)?["fields"] is JObject fields)
					fieldValues.Add(new KeyValuePair<Component, JObject>(component, fields));
			}
			foreach (JObject child in (json["children"] ?? new JArray()).OfType<JObject>())
			{
				GameObject childObject = Prefab(child, prefab.transform is RectTransform);
				childObject.transform.SetParent(prefab.transform, false);
				childObject.inScene = true;
			}
			// Fields are read once the children exist, so that they can name them.
			foreach (KeyValuePair<Component, JObject> pair in fieldValues)
				JsonUtility.Read(pair.Value, pair.Key, (path, type) => PrefabReference(prefab.transform, path, type));
			return prefab;
		}

		internal static void Clear()
		{
			files = null;
			loaded.Clear();
		}

		// Stands in for the prefab instances a scene holds, as the session viewer needs them: a component field whose prefab is a resource, and references between the objects of a prefab.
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
