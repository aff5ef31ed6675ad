// Stands in for Unity's offscreen rendering that PrintManager uses: Camera.Render / targetTexture, RenderTexture and Texture2D.ReadPixels; nothing is drawn, so a render target reads back blank.
namespace UnityEngine
{
	public partial class Camera
	{
		public RenderTexture targetTexture { get; set; }

		/// <summary>Renders the camera's view into its target texture; the renderer is not rebuilt, so the target stays blank.</summary>
		public void Render()
		{
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public bool autoGenerateMips { get; set; } = true;

		/// <summary>The render target that ReadPixels reads from.</summary>
		public static RenderTexture active { get; set; }
	}

	public sealed partial class Texture2D
	{
		/// <summary>
		/// Copies a rectangle of the active render target to (destX, destY) of this texture. Nothing is
		/// ever drawn into a render target here, so the copied pixels are its cleared colour (0,0,0,0).
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			Color32 cleared = Stored(new Color32(0, 0, 0, 0));
			for (int y = System.Math.Max(destY, 0); y < System.Math.Min(destY + (int)source.height, height); y++)
			{
				for (int x = System.Math.Max(destX, 0); x < System.Math.Min(destX + (int)source.width, width); x++)
				{
					pixels[y * width + x] = cleared;
				}
			}
		}
	}
}
