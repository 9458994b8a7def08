// Stand-in of UnityEngine.Random on System.Random: float Range inclusive, int Range max-exclusive.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random sGenerator = new System.Random();
		static int sSeed;

		public static int seed { get { return sSeed; } set { InitState(value); } }
		/// <summary>
		/// A seed starts System.Random's sequence, so the numbers differ from those Unity draws
		/// after the same seed.
		/// </summary>
		public static void InitState(int seed) { sSeed = seed; sGenerator = new System.Random(seed); }

		// A float in [0, 1], both ends included as in Unity.
		public static float value { get { return (float)(sGenerator.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max <= min ? min : sGenerator.Next(min, max); }

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 p;
				do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
				return p;
			}
		}
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
				return p;
			}
		}
	}
}
