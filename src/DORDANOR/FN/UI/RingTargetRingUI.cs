/*
 * Shows one Image as a circular ring whose size, stroke width and colour can be set at runtime.
 * The RectTransform and Image are looked up once and then cached, and the stroke width is set
 * through a shader property on a material owned by this ring.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	[RequireComponent (typeof(RectTransform))]
	[RequireComponent (typeof(Image))]
	public class RingTargetRingUI : MonoBehaviour
	{
		private Material material = null;
		private RectTransform rectTransform = null;
		private Image image = null;

		private Material Material
		{
			get
			{
				if (material == null)
				{
					// The image's material is copied before the first property change, so setting
					// _Width does not change other rings that share the original material.
					material = new Material (Image.material);
					image.material = material;
				}

				return material;
			}
		}

		private Image Image
		{
			get
			{
				if (image == null)
				{
					image = GetComponent<Image> ();
				}

				return image;
			}
		}

		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null)
				{
					rectTransform = GetComponent<RectTransform> ();
				}

				return rectTransform;
			}
		}

		public void SetDiameter (float diameter)
		{
			RectTransform.sizeDelta = new Vector2 (diameter, diameter);
		}

		public void SetWidth (float width)
		{
			// The width is a fraction of the ring's diameter, clamped to 0..1.
			Material.SetFloat ("_Width", Mathf.Clamp01(width));
		}

		public void SetColor (Color color)
		{
			Image.color = color;
		}
	}
}
