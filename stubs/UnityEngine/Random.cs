// Stand-in for Unity's Random: a seedable System.Random behind Unity's static calls.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		public static float value { get { return (float)rng.NextDouble(); } }

		/// <summary>
		/// NextDouble never reaches 1, so unlike Unity, maxInclusive is never returned.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * (float)rng.NextDouble();
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive) return rng.Next(minInclusive, maxExclusive);
			if (minInclusive > maxExclusive) return rng.Next(maxExclusive + 1, minInclusive + 1);
			return minInclusive;
		}
	}
}
