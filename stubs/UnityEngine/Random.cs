// Stand-in for UnityEngine.Random (Unity 4): draws from a System.Random that seed re-seeds.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random _rng = new System.Random();
		static int _seed;

		public static int seed
		{
			get { return _seed; }
			set
			{
				_seed = value;
				_rng = new System.Random(value);
			}
		}

		// In [0, 1], both ends included.
		public static float value
		{
			get { return _rng.Next(0x1000001) / (float)0x1000000; }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// max is excluded.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? _rng.Next(min, max) : _rng.Next(max + 1, min + 1);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.magnitude <= 1f) return v;
				}
			}
		}

		internal static void Reset()
		{
			_seed = 0;
			_rng = new System.Random();
		}
	}
}
