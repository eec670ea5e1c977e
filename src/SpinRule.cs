/*
 * Draws and classifies overcharge sidespin rolls. Draw reseeds from the Overcharge stream for a
 * hole and takes one roll between -1 and 1 per overcharged swing, in swing order. Matches and
 * Describe then sort a roll into zero, left or right against a threshold.
 */
using System;

namespace MatchSeed
{
    internal static class SpinRule
    {
        internal const float DEFAULT_ZERO_THRESHOLD = 0.005f;
        private const bool POSITIVE_ROLL_CURVES_RIGHT = true;

        internal static float[] Draw(IRandomSource random, uint seed, int holeIndex, int count)
        {
            var rolls = new float[count];
            random.InitState(StreamKey.Derive(seed, StreamId.Overcharge, holeIndex, 0));
            for (var swing = 0; swing < count; swing++)
            {
                rolls[swing] = random.RangeFloat(-1f, 1f);
            }

            return rolls;
        }

        internal static bool Matches(SpinWish wish, float roll, float zeroThreshold)
        {
            switch (wish)
            {
                case SpinWish.Zero:
                    // The threshold is inclusive: with 0.005, a roll of -0.005 matches Zero and
                    // also Left.
                    return Math.Abs(roll) <= zeroThreshold;
                case SpinWish.Left:
                    return roll < 0f;
                case SpinWish.Right:
                    return roll > 0f;
                default:
                    // Any other wish accepts every roll.
                    return true;
            }
        }

        internal static SpinWish Describe(float roll, float zeroThreshold)
        {
            if (Math.Abs(roll) <= zeroThreshold)
            {
                return SpinWish.Zero;
            }

            return Matches(SpinWish.Right, roll, zeroThreshold) ? SpinWish.Right : SpinWish.Left;
        }
    }
}
