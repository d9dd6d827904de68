// Stand-in for Unity's Mathf: float math helpers and a 2D gradient Perlin noise.
using System;

namespace UnityEngine;

public static class Mathf
{
	public const float PI = (float)Math.PI;
	public const float Deg2Rad = (float)(Math.PI / 180.0);
	public const float Rad2Deg = (float)(180.0 / Math.PI);
	public const float Epsilon = float.Epsilon;
	public const float Infinity = float.PositiveInfinity;

	public static float Abs(float f) { return Math.Abs(f); }

	// 1 for zero and positive values, -1 for negative ones.
	public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

	public static float Min(float a, float b) { return a < b ? a : b; }
	public static int Min(int a, int b) { return a < b ? a : b; }
	public static float Max(float a, float b) { return a > b ? a : b; }
	public static int Max(int a, int b) { return a > b ? a : b; }

	public static float Clamp(float value, float min, float max)
	{
		if (value < min) return min;
		if (value > max) return max;
		return value;
	}

	public static int Clamp(int value, int min, int max)
	{
		if (value < min) return min;
		if (value > max) return max;
		return value;
	}

	public static float Clamp01(float value)
	{
		if (value < 0f) return 0f;
		if (value > 1f) return 1f;
		return value;
	}

	public static float Lerp(float a, float b, float t)
	{
		return a + (b - a) * Clamp01(t);
	}

	public static float Floor(float f) { return (float)Math.Floor(f); }
	public static float Ceil(float f) { return (float)Math.Ceiling(f); }
	// Halves go to the even number, like Unity (System.Math.Round).
	public static float Round(float f) { return (float)Math.Round(f); }
	public static int FloorToInt(float f) { return (int)Math.Floor(f); }
	public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
	public static int RoundToInt(float f) { return (int)Math.Round(f); }

	public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
	public static float Sin(float f) { return (float)Math.Sin(f); }
	public static float Cos(float f) { return (float)Math.Cos(f); }

	// Permutation of 0..255 (repeated to 512 entries) shuffled by a fixed generator, so the noise is the same every run.
	private static readonly int[] perm = BuildPermutation();

	private static int[] BuildPermutation()
	{
		int[] p = new int[256];
		for (int i = 0; i < 256; i++) p[i] = i;
		uint state = 0x2545F491u;
		for (int i = 255; i > 0; i--)
		{
			state = state * 1664525u + 1013904223u;
			int j = (int)((state >> 8) % (uint)(i + 1));
			int t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		int[] result = new int[512];
		for (int i = 0; i < 512; i++) result[i] = p[i & 255];
		return result;
	}

	private static double Fade(double t)
	{
		return t * t * t * (t * (t * 6 - 15) + 10);
	}

	private static double Gradient(int hash, double x, double y)
	{
		switch (hash & 7)
		{
			case 0: return x + y;
			case 1: return -x + y;
			case 2: return x - y;
			case 3: return -x - y;
			case 4: return x;
			case 5: return -x;
			case 6: return y;
			default: return -y;
		}
	}

	// Smooth 2D gradient noise in 0..1, 0.5 on integer coordinates.
	public static float PerlinNoise(float x, float y)
	{
		double fx = Math.Floor((double)x);
		double fy = Math.Floor((double)y);
		int xi = (int)((long)fx & 255);
		int yi = (int)((long)fy & 255);
		double dx = x - fx;
		double dy = y - fy;
		double u = Fade(dx);
		double v = Fade(dy);

		int aa = perm[perm[xi] + yi];
		int ab = perm[perm[xi] + yi + 1];
		int ba = perm[perm[xi + 1] + yi];
		int bb = perm[perm[xi + 1] + yi + 1];

		double x1 = Lerp(Gradient(aa, dx, dy), Gradient(ba, dx - 1, dy), u);
		double x2 = Lerp(Gradient(ab, dx, dy - 1), Gradient(bb, dx - 1, dy - 1), u);
		double n = Lerp(x1, x2, v);
		// Clamped to 0..1 here, whereas Unity's PerlinNoise can return values slightly below 0 or
		// above 1. Results near the ends can therefore differ.
		return Clamp01((float)((n + 1.0) * 0.5));
	}

	private static double Lerp(double a, double b, double t)
	{
		return a + (b - a) * t;
	}
}
