// Stands in for the rendering members the session viewer and PrintManager call (Graphic.SetVerticesDirty, RenderTexture, Camera.targetTexture and Render, Texture2D.ReadPixels): nothing is drawn, so a page reads back black.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public bool autoGenerateMips { get; set; } = true;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public partial class Camera
	{
		public RenderTexture targetTexture { get; set; }

		/// <summary>The renderer is not rebuilt: rendering leaves the target as it is.</summary>
		public void Render()
		{
		}
	}

	public static class TextureReadback
	{
		/// <summary>Copies the active render texture's pixels in the rectangle; as nothing renders into it, they are black.</summary>
		public static void ReadPixels(this Texture2D texture, Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					texture.SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
		}
	}
}

namespace UnityEngine.UI
{
	public abstract partial class Graphic
	{
		/// <summary>Meshes are not built, as nothing is drawn.</summary>
		public virtual void SetVerticesDirty()
		{
		}
	}
}
