// Stand-in of Unity's AnimationCurve and Keyframe: keys sorted by time, Hermite evaluation, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		float mTime, mValue, mInTangent, mOutTangent;

		public Keyframe(float time, float value) { mTime = time; mValue = value; mInTangent = 0f; mOutTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { mTime = time; mValue = value; mInTangent = inTangent; mOutTangent = outTangent; }

		public float time { get { return mTime; } set { mTime = value; } }
		public float value { get { return mValue; } set { mValue = value; } }
		public float inTangent { get { return mInTangent; } set { mInTangent = value; } }
		public float outTangent { get { return mOutTangent; } set { mOutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> mKeys = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public Keyframe[] keys
		{
			get { return mKeys.ToArray(); }
			set
			{
				mKeys = new List<Keyframe>(value ?? new Keyframe[0]);
				mKeys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}
		public int length { get { return mKeys.Count; } }
		public Keyframe this[int index] { get { return mKeys[index]; } }

		// Inserts in time order; a key at an existing time is refused with -1, as in Unity.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < mKeys.Count && mKeys[i].time < key.time)
				i++;
			if (i < mKeys.Count && mKeys[i].time == key.time)
				return -1;
			mKeys.Insert(i, key);
			return i;
		}

		// The key gets a smooth tangent: the slope through its neighbours (flat at an end).
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i > 0 && i < mKeys.Count - 1)
			{
				Keyframe a = mKeys[i - 1], b = mKeys[i + 1];
				float slope = (b.value - a.value) / (b.time - a.time);
				mKeys[i] = new Keyframe(time, value, slope, slope);
			}
			return i;
		}

		public float Evaluate(float time)
		{
			if (mKeys.Count == 0)
				return 0f;
			Keyframe first = mKeys[0], last = mKeys[mKeys.Count - 1];
			if (time <= first.time)
				return first.value;
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (mKeys[i].time < time)
				i++;
			Keyframe k0 = mKeys[i - 1], k1 = mKeys[i];
			float dt = k1.time - k0.time;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
				return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			// This is always the unweighted cubic Hermite; Unity also honours weighted tangents,
			// which this Keyframe cannot hold.
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}
	}
}
