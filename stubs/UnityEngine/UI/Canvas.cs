// Stands in for Unity's Canvas, CanvasGroup and RenderMode (UnityEngine) and GraphicRaycaster (UnityEngine.UI): they hold their settings; nothing is drawn.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] private bool m_OverrideSorting;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private bool m_PixelPerfect;
		[SerializeField] private bool m_OverridePixelPerfect;
		[SerializeField] private float m_ScaleFactor = 1f;
		[SerializeField] private float m_ReferencePixelsPerUnit = 100f;
		[SerializeField] private int m_TargetDisplay;

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public bool pixelPerfect { get { return m_PixelPerfect; } set { m_PixelPerfect = value; } }
		public bool overridePixelPerfect { get { return m_OverridePixelPerfect; } set { m_OverridePixelPerfect = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
		public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
		public int targetDisplay { get { return m_TargetDisplay; } set { m_TargetDisplay = value; } }

		/// <summary>A canvas with no canvas above it.</summary>
		public bool isRootCanvas
		{
			get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_BlocksRaycasts = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// Finds nothing under a pointer in this stub, since its body is empty, unlike Unity's, which
	/// raycasts the canvas's graphics.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : EventSystems.UIBehaviour
	{
	}
}
