// Stands in for UnityEngine.Bounds: an axis-aligned box.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		private Vector3 centerValue;
		private Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			centerValue = center;
			extents = size * 0.5f;
		}

		/// <summary>
		/// Read-only here; Unity's center and size also have setters.
		/// </summary>
		public Vector3 center => centerValue;
		public Vector3 size => extents * 2f;
		public Vector3 min => centerValue - extents;
		public Vector3 max => centerValue + extents;

		public bool Contains(Vector3 point) => point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;

		public bool Intersects(Bounds other) => min.x <= other.max.x && max.x >= other.min.x && min.y <= other.max.y && max.y >= other.min.y && min.z <= other.max.z && max.z >= other.min.z;

		public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		private void SetMinMax(Vector3 newMin, Vector3 newMax)
		{
			extents = (newMax - newMin) * 0.5f;
			centerValue = newMin + extents;
		}
	}
}
