// Stand-in for UnityEngine.Random: the engine's shared random source, over System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		// A float in [0, 1].
		public static float value
		{
			get { return (float)s_Random.NextDouble(); }
		}

		// A float between min and max, both inclusive; min greater than max is allowed.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// An int in [min, max): max is exclusive, so Range(0, 1) is always 0. Equal bounds give min;
		// min greater than max gives a value in (max, min], as in Unity.
		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + (long)Math.Floor(s_Random.NextDouble() * ((long)max - min)));
			if (min > max)
				return (int)(min - (long)Math.Floor(s_Random.NextDouble() * ((long)min - max)));
			return min;
		}

		// A point chosen uniformly inside the sphere of radius 1 around the origin.
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					float px = (float)(s_Random.NextDouble() * 2.0 - 1.0);
					float py = (float)(s_Random.NextDouble() * 2.0 - 1.0);
					float pz = (float)(s_Random.NextDouble() * 2.0 - 1.0);
					if (px * px + py * py + pz * pz <= 1f)
						return new Vector3(px, py, pz);
				}
			}
		}
	}
}
