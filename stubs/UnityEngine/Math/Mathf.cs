// Stand-in for UnityEngine.Mathf: float math helpers with Unity's rules (Round and RoundToInt round half to even, Lerp clamps t).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		// Engine-side helper for the other math types; the scripts do not use it.
		internal static float Clamp01(float value)
		{
			if (value < 0f)
				return 0f;
			if (value > 1f)
				return 1f;
			return value;
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		// Below min gives min, above max gives max (min is tested first, as in Unity).
		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				value = min;
			else if (value > max)
				value = max;
			return value;
		}

		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}

		// t is clamped to [0, 1]: Lerp(0, 10, 2) is 10.
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		// Halves go to the even neighbour: 2.5 gives 2, 3.5 gives 4, -0.5 gives -0.
		public static float Round(float f)
		{
			return (float)Math.Round(f);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}

		// Halves go to the even neighbour, as in Round.
		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}
	}
}
