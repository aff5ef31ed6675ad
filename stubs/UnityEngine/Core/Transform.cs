// Stands in for UnityEngine.Transform: parenting, children in sibling order, local and world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Scales here are multiplied axis by axis and applied before the rotation. Where a
	/// non-uniformly scaled ancestor has a rotated descendant, lossyScale, TransformPoint,
	/// InverseTransformPoint and position differ from Unity, which chains each level's full matrix.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		private Vector3 localPositionValue;
		private Quaternion localRotationValue = Quaternion.identity;
		private Vector3 localScaleValue = Vector3.one;

		public Transform parent { get => parentTransform; set => SetParent(value); }
		public Transform root => parentTransform == null ? this : parentTransform.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTransform)
				return;
			Vector3 world = position;
			Detach();
			parentTransform = parent;
			parent?.children.Add(this);
			if (worldPositionStays)
				position = world;
			gameObject.RefreshTree();
			foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
				Messages.Notify(behaviour, "OnTransformParentChanged");
		}

		internal void Detach()
		{
			parentTransform?.children.Remove(this);
			parentTransform = null;
		}

		/// <summary>Takes the place of a Transform that a RectTransform replaces.</summary>
		internal void TakeOver(Transform old)
		{
			parentTransform = old.parentTransform;
			if (parentTransform != null)
				parentTransform.children[parentTransform.children.IndexOf(old)] = this;
			children = old.children;
			foreach (Transform child in children)
				child.parentTransform = this;
			localPositionValue = old.localPositionValue;
			localRotationValue = old.localRotationValue;
			localScaleValue = old.localScaleValue;
		}

		/// <summary>
		/// A root transform reports sibling index 0 here, and SetSiblingIndex leaves it in place.
		/// Unity instead gives a root its index among the scene's root objects and reorders them.
		/// </summary>
		public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null)
				return;
			List<Transform> siblings = parentTransform.children;
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
		public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
		public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
		public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotationValue = Quaternion.Euler(value); }

		public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
		public Quaternion rotation
		{
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}
		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}
		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 scale = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
		}

		private static float Divide(float value, float by) => by == 0f ? 0f : value / by;
	}
}
