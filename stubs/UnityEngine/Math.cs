// Stand-in for Unity's Mathf and Random.
using System;

namespace UnityEngine
{
    /// <summary>Float and int helpers in Unity's conventions (degrees, clamped lerps).</summary>
    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);

        /// <summary>Shortest signed difference from current to target, in degrees, within [-180, 180].</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = (target - current) % 360f;
            if (delta < 0f) delta += 360f;
            if (delta > 180f) delta -= 360f;
            return delta;
        }

        /// <summary>Tests min first, then max, so it never throws; with min > max a value below min gives min.</summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        /// <summary>Linear interpolation with t clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float Pow(float f, float p) => (float)Math.Pow(f, p);

        public static float Min(float a, float b) => a < b ? a : b;

        /// <summary>The smallest value, or 0 when none are given.</summary>
        public static float Min(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
            return m;
        }

        /// <summary>The largest value, or 0 when none are given.</summary>
        public static float Max(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
            return m;
        }

        public static int Max(int a, int b) => a > b ? a : b;

        public static int Abs(int value) => Math.Abs(value);
    }

    /// <summary>One shared generator; InitState reseeds it for repeatable runs.</summary>
    public static class Random
    {
        private static System.Random _rng = new System.Random();

        public static void InitState(int seed) => _rng = new System.Random(seed);

        /// <summary>A value in [0, 1], both ends included.</summary>
        public static float value => _rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        /// <summary>A value between min and max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>An int in [min, max); min when they are equal; in (max, min] when min is greater.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return _rng.Next(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return _rng.Next(maxExclusive + 1, minInclusive + 1);
        }
    }
}
