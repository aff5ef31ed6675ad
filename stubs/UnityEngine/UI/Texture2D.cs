// Stands in for UnityEngine Texture, Texture2D, TextureFormat, FilterMode, TextureWrapMode and ImageConversion, and reads PNG/JPEG resources for Resources: a texture holds its pixels; PNG/JPEG go through StbImageSharp and StbImageWriteSharp.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	/// <summary>
	/// Pixels are stored row by row from the bottom row up, as Unity stores them. An Alpha8
	/// texture keeps only alpha and reads back white; an RGB24 texture reads back opaque.
	/// </summary>
	public sealed partial class Texture2D : Texture
	{
		private Color32[] pixels;
		private TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			format = textureFormat;
			Resize(width, height);
		}

		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height)
				return;
			pixels[y * width + x] = Stored(color);
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < pixels.Length && i < colors.Length; i++)
				pixels[i] = Stored(colors[i]);
		}

		/// <summary>Uploads to the graphics card in Unity; the pixels here are already where they are read.</summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		internal void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		private Color32 Stored(Color32 color)
		{
			if (format == TextureFormat.Alpha8)
				return new Color32(255, 255, 255, color.a);
			if (format == TextureFormat.RGB24)
				return new Color32(color.r, color.g, color.b, 255);
			return color;
		}

		/// <summary>Decodes a PNG or JPEG into this texture, which takes the image's size; false when the data is no image.</summary>
		internal bool Load(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (System.Exception)
			{
				return false;
			}
			format = TextureFormat.RGBA32;
			Resize(image.Width, image.Height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			return true;
		}

		/// <summary>The pixels as RGBA bytes, top row first.</summary>
		internal byte[] TopDownRgba()
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					int i = ((height - 1 - y) * width + x) * 4;
					data[i] = c.r;
					data[i + 1] = c.g;
					data[i + 2] = c.b;
					data[i + 3] = c.a;
				}
			}
			return data;
		}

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

	// Stands in for Unity's offscreen rendering that PrintManager uses: Camera.Render / targetTexture, RenderTexture and Texture2D.ReadPixels; nothing is drawn, so a render target reads back blank.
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

	public static partial class Resources
	{
		/// <summary>Reads a PNG or JPEG file as a texture of the image's size.</summary>
		static partial void LoadImage(string file, ref Object texture)
		{
			Texture2D image = new Texture2D(2, 2);
			if (image.Load(File.ReadAllBytes(file)))
				texture = image;
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			return tex.Load(data);
		}

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WritePng(tex.TopDownRgba(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		public static byte[] EncodeToJPG(this Texture2D tex)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WriteJpg(tex.TopDownRgba(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
				return stream.ToArray();
			}
		}
	}
}
