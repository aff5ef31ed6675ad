// Stands in for UnityEngine Animator, AnimationCurve and Keyframe: the Animator holds its parameters; curves evaluate as Unity's Hermite keys do.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Holds the parameters set on it; no animation plays.</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private readonly Dictionary<int, int> integers = new Dictionary<int, int>();

		/// <summary>FNV-1a of the name, the same number for the same name.</summary>
		public static int StringToHash(string name)
		{
			unchecked
			{
				uint hash = 2166136261;
				foreach (char c in name)
					hash = (hash ^ c) * 16777619;
				return (int)hash;
			}
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			bools[id] = value;
		}

		public void SetInteger(int id, int value)
		{
			integers[id] = value;
		}
	}

	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; }
		public float value { get; }
		public float inTangent { get; }
		public float outTangent { get; }
	}

	public class AnimationCurve
	{
		private readonly Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
			System.Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
		}

		/// <summary>
		/// A cubic Hermite segment between neighbouring keys, from the left key's out tangent
		/// to the right key's in tangent; outside the keys the end values hold.
		/// </summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			if (time >= keys[keys.Length - 1].time)
				return keys[keys.Length - 1].value;

			int i = 1;
			while (keys[i].time < time)
				i++;
			Keyframe k0 = keys[i - 1];
			Keyframe k1 = keys[i];
			float dt = k1.time - k0.time;
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * dt * k1.inTangent;
		}
	}
}
