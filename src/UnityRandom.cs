/*
 * InitState expands one 32-bit seed into four state words, and NextUInt advances them with a
 * xorshift step. Value, RangeInt and RangeFloat all build on NextUInt, so each of their calls
 * takes exactly one step, except a RangeInt call with an empty range.
 */
using System;

namespace MatchSeed
{
    // Offline implementation of UnityEngine.Random.
    internal sealed class UnityRandom : IRandomSource
    {
        private const uint STATE_MULTIPLIER = 1812433253u;
        private const uint VALUE_MASK = (1u << 23) - 1u;
        private const float VALUE_SCALE = 1f / (1u << 23);
        private uint s0;
        private uint s1;
        private uint s2;
        private uint s3;

        internal int[] GetStateWords()
        {
            return new[] { unchecked((int)s0), unchecked((int)s1), unchecked((int)s2), unchecked((int)s3) };
        }

        public void InitState(int seed)
        {
            unchecked
            {
                s0 = (uint)seed;
                // Each word is the previous one times the multiplier plus 1, wrapping on overflow:
                // seed 0 gives the words 0, 1 and 1812433254 before the last.
                s1 = s0 * STATE_MULTIPLIER + 1u;
                s2 = s1 * STATE_MULTIPLIER + 1u;
                s3 = s2 * STATE_MULTIPLIER + 1u;
            }
        }

        internal uint NextUInt()
        {
            unchecked
            {
                var t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ (t ^ (t >> 8));
                return s3;
            }
        }

        public float Value()
        {
            unchecked
            {
                // Only the low 23 bits are kept and scaled by 2^-23, so results run from 0 up to 1
                // - 2^-23 and never reach 1.
                return (NextUInt() & VALUE_MASK) * VALUE_SCALE;
            }
        }

        public int RangeInt(int minInclusive, int maxExclusive)
        {
            unchecked
            {
                var span = (long)maxExclusive - minInclusive;
                if (span <= 0L)
                {
                    // An empty or reversed range returns the minimum and leaves the state as it
                    // was.
                    return minInclusive;
                }

                return (int)(minInclusive + NextUInt() % (uint)Math.Min(span, uint.MaxValue));
            }
        }

        public float RangeFloat(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * Value();
        }
    }
}
