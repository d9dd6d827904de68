// Stand-in for Unity's Random: a seedable generator for values and ranges.
namespace UnityEngine;

public static class Random
{
	private static System.Random generator = new System.Random();

	public static void InitState(int seed)
	{
		generator = new System.Random(seed);
	}

	// 0..1, both ends included.
	public static float value
	{
		get { return generator.Next(16777217) / 16777216f; }
	}

	// min..max, both ends included.
	public static float Range(float minInclusive, float maxInclusive)
	{
		return minInclusive + (maxInclusive - minInclusive) * value;
	}

	// min..max-1; min when they are equal.
	public static int Range(int minInclusive, int maxExclusive)
	{
		if (maxExclusive > minInclusive) return minInclusive + (int)(generator.NextDouble() * ((long)maxExclusive - minInclusive));
		if (maxExclusive < minInclusive) return minInclusive - (int)(generator.NextDouble() * ((long)minInclusive - maxExclusive));
		return minInclusive;
	}
}
