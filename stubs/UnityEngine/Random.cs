/*
 * Stand-in for the engine's global random generator (UnityEngine.Random): a xorshift128 over four
 * 32-bit words, the generator that the plugin's offline copy (src/UnityRandom.cs) describes. It is
 * seeded from a fresh Guid at start, as the engine seeds itself, and InitState reseeds it. Value
 * keeps the low 23 bits of a step scaled to [0, 1), the float Range scales Value, and the int
 * Range takes a step modulo the width. Mathf and Vector3 hold the few maths members the plugin uses.
 */
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;

        static Random()
        {
            InitState(Guid.NewGuid().GetHashCode());
        }

        public static State state
        {
            get { return new State { s0 = (int)s0, s1 = (int)s1, s2 = (int)s2, s3 = (int)s3 }; }
            set
            {
                s0 = (uint)value.s0;
                s1 = (uint)value.s1;
                s2 = (uint)value.s2;
                s3 = (uint)value.s3;
            }
        }

        public static float value => (Next() & 0x7FFFFFu) / 8388608f;

        public static void InitState(int seed)
        {
            unchecked
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            long width = (long)maxExclusive - minInclusive;
            if (width <= 0)
            {
                return minInclusive;
            }

            return (int)(minInclusive + Next() % (uint)Math.Min(width, uint.MaxValue));
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        private static uint Next()
        {
            unchecked
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(max, Math.Max(min, value));
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
