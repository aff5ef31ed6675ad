// Stands in for UnityEngine.UI LayoutElement, LayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup, ContentSizeFitter and LayoutRebuilder, and UnityEngine RectOffset: they hold their settings. The only layout done is the VerticalLayoutGroup's: when the layout is rebuilt (before each frame's end, or by LayoutRebuilder.ForceRebuildLayoutImmediate), it places its active children top to bottom by their heights, inside its padding and with its spacing, and a ContentSizeFitter beside it that fits the preferred height sizes it to them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] private int m_Left;
		[SerializeField] private int m_Right;
		[SerializeField] private int m_Top;
		[SerializeField] private int m_Bottom;

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			m_Left = left;
			m_Right = right;
			m_Top = top;
			m_Bottom = bottom;
		}

		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } }
		public int top { get { return m_Top; } }
		public int bottom { get { return m_Bottom; } }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private bool m_IgnoreLayout;
		[SerializeField] private float m_MinWidth = -1f;
		[SerializeField] private float m_MinHeight = -1f;
		[SerializeField] private float m_PreferredWidth = -1f;
		[SerializeField] private float m_PreferredHeight = -1f;
		[SerializeField] private float m_FlexibleWidth = -1f;
		[SerializeField] private float m_FlexibleHeight = -1f;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
		public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] private RectOffset m_Padding = new RectOffset();
		[SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] private float m_Spacing;
		[SerializeField] private bool m_ChildForceExpandWidth = true;
		[SerializeField] private bool m_ChildForceExpandHeight = true;
		[SerializeField] private bool m_ChildControlWidth = true;
		[SerializeField] private bool m_ChildControlHeight = true;

		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
		public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
		public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
		public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal static readonly List<VerticalLayoutGroup> enabledGroups = new List<VerticalLayoutGroup>();

		protected override void OnEnable() => enabledGroups.Add(this);
		protected override void OnDisable() => enabledGroups.Remove(this);

		/// <summary>Lays out the active groups, deepest first, so that a group fitted to its children has its size before the group above places it.</summary>
		internal static void Rebuild(IEnumerable<VerticalLayoutGroup> groups)
		{
			foreach (VerticalLayoutGroup group in groups.Where(g => g.IsActive()).OrderByDescending(g => g.GetComponentsInParent<Transform>(true).Length).ToArray())
				group.SetLayout();
		}

		/// <summary>
		/// Anchors each active child to the top-left corner and places it below the one before, as Unity does: a
		/// child with a top pivot at y = -(padding.top + the heights and spacings above it).
		/// </summary>
		private void SetLayout()
		{
			float height = padding.top;
			bool first = true;
			for (int i = 0; i < transform.childCount; i++)
			{
				if (!(transform.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf)
					continue;
				height += first ? 0f : spacing;
				first = false;
				child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
				Rect rect = child.rect;
				child.anchoredPosition = new Vector2(padding.left + rect.width * child.pivot.x, -height - rect.height * (1f - child.pivot.y));
				height += rect.height;
			}
			ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
			if (fitter != null && fitter.enabled && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
			{
				RectTransform rectTransform = (RectTransform)transform;
				rectTransform.sizeDelta += new Vector2(0f, height + padding.bottom - rectTransform.rect.height);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
		public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }
	}

	public class LayoutRebuilder
	{
		/// <summary>Lays out the vertical layout groups at and below the root at once.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			VerticalLayoutGroup.Rebuild(layoutRoot.GetComponentsInChildren<VerticalLayoutGroup>());
		}
	}
}

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		/// <summary>The layout rebuild that Unity does before the canvases render, ahead of the frame's end.</summary>
		static partial void RebuildLayout() => UI.VerticalLayoutGroup.Rebuild(UI.VerticalLayoutGroup.enabledGroups);
	}
}
