// Stand-in for Unity's Random: a seedable generator for values, ranges, points and rotations.
using System;

namespace UnityEngine
{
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

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = insideUnitSphere;
                    float sqr = p.sqrMagnitude;
                    if (sqr > 1e-4f) return p / (float)Math.Sqrt(sqr);
                }
            }
        }

        // Uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                double u1 = generator.NextDouble(), u2 = generator.NextDouble(), u3 = generator.NextDouble();
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion(
                    (float)(a * Math.Sin(2 * Math.PI * u2)),
                    (float)(a * Math.Cos(2 * Math.PI * u2)),
                    (float)(b * Math.Sin(2 * Math.PI * u3)),
                    (float)(b * Math.Cos(2 * Math.PI * u3)));
            }
        }
    }
}
