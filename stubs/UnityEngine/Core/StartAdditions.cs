// Stands in for the UnityEngine.Mathf members the data model calls (Shooter, ShotFile).
using System;

namespace UnityEngine
{
	public static partial class Mathf
	{
		public static float Min(float a, float b) => a < b ? a : b;
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
	}
}
