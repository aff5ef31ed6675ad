/*
 * Shows a grade on one entry as a color, an icon and an opacity. Good, Neutral and Bad are fully
 * opaque, while NaN uses the unknown color and icon at half opacity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	public class GradeEntryUI : MonoBehaviour
	{
		[Header("GRADE COLOR")]
		[SerializeField] private Image colorImage;
		[SerializeField] private Color goodColor = Color.green;
		[SerializeField] private Color neutralColor = Color.yellow;
		[SerializeField] private Color badColor = Color.red;
		[SerializeField] private Color unknownColor = Color.gray;

		[Header("GRADE ICON")]
		[SerializeField] private Image iconImage;
		[SerializeField] private Sprite goodIcon;
		[SerializeField] private Sprite neutralIcon;
		[SerializeField] private Sprite badIcon;
		[SerializeField] private Sprite unknownIcon;
		
		private CanvasGroup canvasGroup;
		/// <summary>
		/// Looked up lazily. If the object has no CanvasGroup, the alpha step is skipped and the
		/// lookup repeats on later calls.
		/// </summary>
		private CanvasGroup CanvasGroup
		{
			get
			{
				if (canvasGroup == null) { canvasGroup = GetComponent<CanvasGroup>(); }
				return canvasGroup;
			}
		}

		private void OnValidate()
		{
		}

		/// <summary>
		/// NaN is the unknown grade, drawn with unknownColor and unknownIcon.
		/// </summary>
		public enum Grade
		{
			Good,
			Neutral,
			Bad,
			NaN
		}

		/// <summary>
		/// Each image is updated only if it is assigned, and an unassigned icon sprite clears the
		/// image's sprite. Values outside the four cases change nothing.
		/// </summary>
		public void SetGrade(Grade grade)
		{
			switch (grade)
			{
				case Grade.Good:
					if (colorImage != null) { colorImage.color = goodColor; }
					if (iconImage != null) { iconImage.sprite = goodIcon == null ? null : goodIcon; }
					if (CanvasGroup != null) { CanvasGroup.alpha = 1f; }
					break;

				case Grade.Neutral:
					if (colorImage != null) { colorImage.color = neutralColor; }
					if (iconImage != null) { iconImage.sprite = neutralIcon == null ? null : neutralIcon; }
					if (CanvasGroup != null) { CanvasGroup.alpha = 1f; }
					break;

				case Grade.Bad:
					if (colorImage != null) { colorImage.color = badColor; }
					if (iconImage != null) { iconImage.sprite = badIcon == null ? null : badIcon; }
					if (CanvasGroup != null) { CanvasGroup.alpha = 1f; }
					break;

				case Grade.NaN:
					if (colorImage != null) { colorImage.color = unknownColor; }
					if (iconImage != null) { iconImage.sprite = unknownIcon == null ? null : unknownIcon; }
					if (CanvasGroup != null) { CanvasGroup.alpha = 0.5f; }
					break;
			}
		}
	}
}
