// Stands in for UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text, VertexHelper, UIVertex and IMeshModifier, and for UnityEngine Material, Sprite, Mesh and TextAnchor: they hold what is set; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public class Sprite : Object
	{
	}

	/// <summary>Holds the shader values set on it.</summary>
	public class Material : Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material(Material source)
		{
			if (source != null)
				floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	/// <summary>Holds the geometry a VertexHelper fills it with.</summary>
	public sealed class Mesh : Object
	{
		internal readonly List<Vector3> vertices = new List<Vector3>();
		internal readonly List<int> triangles = new List<int>();

		public Bounds bounds
		{
			get
			{
				if (vertices.Count == 0)
					return new Bounds(Vector3.zero, Vector3.zero);
				Bounds result = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 vertex in vertices)
					result.Encapsulate(vertex);
				return result;
			}
		}
	}
}

namespace UnityEngine.UI
{
	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
	}

	/// <summary>Collects vertices and triangles and writes them into a Mesh.</summary>
	public class VertexHelper : IDisposable
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();
		private readonly List<int> indices = new List<int>();

		public VertexHelper(Mesh m)
		{
			foreach (Vector3 position in m.vertices)
				vertices.Add(new UIVertex { position = position });
			indices.AddRange(m.triangles);
		}

		public int currentVertCount
		{
			get { return vertices.Count; }
		}

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int startIndex = currentVertCount;
			for (int i = 0; i < 4; i++)
				vertices.Add(verts[i]);
			AddTriangle(startIndex, startIndex + 1, startIndex + 2);
			AddTriangle(startIndex + 2, startIndex + 3, startIndex);
		}

		public void FillMesh(Mesh mesh)
		{
			mesh.vertices.Clear();
			mesh.triangles.Clear();
			foreach (UIVertex vertex in vertices)
				mesh.vertices.Add(vertex.position);
			mesh.triangles.AddRange(indices);
		}

		public void Dispose()
		{
			Clear();
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract partial class Graphic : UIBehaviour
	{
		private static Material defaultGraphicMaterial;

		[SerializeField] private Color m_Color = Color.white;
		private Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>Without a material of its own a graphic uses the shared default one.</summary>
		public virtual Material material
		{
			get
			{
				if (m_Material != null)
					return m_Material;
				if (defaultGraphicMaterial == null)
					defaultGraphicMaterial = new Material(null);
				return defaultGraphicMaterial;
			}
			set { m_Material = value; }
		}

		// Stands in for Graphic.SetVerticesDirty, which the shot traces call: nothing is drawn, so no mesh is built.
		/// <summary>Meshes are not built, as nothing is drawn.</summary>
		public virtual void SetVerticesDirty()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		public virtual void Cull(Rect clipRect, bool validRect)
		{
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] private float m_FillAmount = 1f;
		private Sprite m_Sprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		private Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	/// <summary>There is no font to measure with, so the preferred size is 0, as for a Text without a font.</summary>
	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }

		public virtual float preferredWidth
		{
			get { return 0f; }
		}
	}
}
