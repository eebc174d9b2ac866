// Stand-in for UnityEngine.Random: one global seedable generator, safe to call from any thread.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		[Serializable]
		public struct State
		{
			internal uint s0, s1, s2, s3;
		}

		static readonly object gate = new object();
		static State current = Seeded(Environment.TickCount);

		static State Seeded(int seed)
		{
			State s;
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1u;
			s.s2 = s.s1 * 1812433253u + 1u;
			s.s3 = s.s2 * 1812433253u + 1u;
			return s;
		}

		// next 32 bits; call with gate held
		static uint Next()
		{
			uint t = current.s0 ^ (current.s0 << 11);
			current.s0 = current.s1;
			current.s1 = current.s2;
			current.s2 = current.s3;
			current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
			return current.s3;
		}

		public static void InitState(int seed)
		{
			lock (gate) current = Seeded(seed);
		}

		public static State state
		{
			get { lock (gate) return current; }
			set { lock (gate) current = value; }
		}

		// 0..1, both ends included.
		public static float value
		{
			get
			{
				lock (gate) return (Next() & 0x7FFFFFu) / 8388607f;
			}
		}

		// min..max, both ends included.
		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		// min included, max excluded; with min > max the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			uint r;
			lock (gate) r = Next();
			if (min < max) return (int)(min + (long)(r % (ulong)((long)max - min)));
			return (int)(min - (long)(r % (ulong)((long)min - max)));
		}
	}
}
