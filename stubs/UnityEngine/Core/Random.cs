// Stand-in for the game engine's UnityEngine.Random (Range with an exclusive int maximum, value, InitState).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		static readonly object s_Lock = new object();

		public static void InitState(int seed) { lock (s_Lock) s_Rng = new System.Random(seed); }

		public static float value { get { lock (s_Lock) return (float)s_Rng.NextDouble(); } }

		/// <summary>
		/// This never returns maxInclusive itself, unlike Unity, where that bound is inclusive.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			lock (s_Lock) return minInclusive + (float)s_Rng.NextDouble() * (maxInclusive - minInclusive);
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive) return minInclusive;
			lock (s_Lock) return s_Rng.Next(minInclusive, maxExclusive);
		}
	}
}
