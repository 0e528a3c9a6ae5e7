// Stand-in for UnityEngine.Vector3: a 3D vector of floats with the members and operators the game's scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector3
	{
		// Below this length Unity's normalized returns the zero vector.
		const float kEpsilon = 1e-5f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float magnitude
		{
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		// A copy scaled to length 1, or the zero vector when the length is 1e-5 or less.
		public Vector3 normalized
		{
			get
			{
				float mag = magnitude;
				if (mag > kEpsilon)
					return new Vector3(x / mag, y / mag, z / mag);
				return zero;
			}
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}

		// t is clamped to [0, 1], so the result always lies on the segment from a to b.
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		// Engine-side helper (not used by the scripts) for the rotation code in Quaternion.
		internal static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator *(float d, Vector3 a)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		// Unity's format: one decimal per component, e.g. "(1.0, 2.0, 3.0)".
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
