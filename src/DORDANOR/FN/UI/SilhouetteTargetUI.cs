using Assets.Source.GameObjects;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	/// <summary>
	/// Draws a silhouette target from its grid, sized to the target's width and height.
	/// </summary>
	[RequireComponent (typeof(RectTransform))]
	public class SilhouetteTargetUI : MonoBehaviour
	{
		[SerializeField] private RawImage silhouetteImage = null;
		[SerializeField] private Color silhouetteColor = Color.white;

		/// <summary>
		/// Returns the larger of width and height in inches, the units of the target view, or 0
		/// when target is null. The width and height are millimetres.
		/// </summary>
		public float Initizalize (Target target)
		{
			Clear ();

			if (target == null || silhouetteImage == null)
				return 0;

			Vector2 size = new Vector2 (target.TargetWidth / 25.4f, target.TargetHeight / 25.4f);

			silhouetteImage.texture = target.GetSilhouetteTexture ();
			silhouetteImage.color = silhouetteColor;
			silhouetteImage.GetComponent<RectTransform>().sizeDelta = size;
			silhouetteImage.gameObject.SetActive (true);

			return Mathf.Max (size.x, size.y);
		}

		public void Clear ()
		{
			if (silhouetteImage == null)
				return;

			silhouetteImage.texture = null;
			silhouetteImage.gameObject.SetActive (false);
		}
	}
}
