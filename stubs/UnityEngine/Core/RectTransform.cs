// Stands in for UnityEngine.RectTransform: anchors, pivot, size and the rect they give inside the parent's rect; a prefab sets them as the serialized fields m_AnchorMin, m_AnchorMax, m_AnchoredPosition, m_SizeDelta, m_Pivot.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		[SerializeField] private Vector2 m_AnchoredPosition;
		private float z;
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => Change(ref m_SizeDelta, value); }
		public Vector2 anchorMin { get => m_AnchorMin; set => Change(ref m_AnchorMin, value); }
		public Vector2 anchorMax { get => m_AnchorMax; set => Change(ref m_AnchorMax, value); }
		public Vector2 pivot { get => m_Pivot; set => Change(ref m_Pivot, value); }

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);

		public Rect rect
		{
			get
			{
				Rect parentRect = ParentRect;
				Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, parentRect.size);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		/// <summary>Where the anchored position is measured from, in the parent's space.</summary>
		private Vector2 AnchorReference
		{
			get
			{
				Rect parentRect = ParentRect;
				Vector2 anchor = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
				return parentRect.position + Vector2.Scale(anchor, parentRect.size);
			}
		}

		public override Vector3 localPosition
		{
			get { Vector2 p = anchoredPosition + AnchorReference; return new Vector3(p.x, p.y, z); }
			set { anchoredPosition = (Vector2)value - AnchorReference; z = value.z; }
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			// An array with fewer than four elements throws an index error in this stub, whereas
			// Unity logs an error and returns without filling it.
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}

		private void Change(ref Vector2 field, Vector2 value)
		{
			if (field == value)
				return;
			field = value;
			foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
				Messages.Notify(behaviour, "OnRectTransformDimensionsChange");
		}
	}
}
