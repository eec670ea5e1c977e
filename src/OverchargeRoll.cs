/*
 * Wraps the overcharge sidespin draw. The roll is taken inside a seeded Overcharge scope and
 * reported to SeedVerify when that scope is active, and the finally block exits the scope even
 * when the draw throws.
 */
using UnityEngine;

namespace MatchSeed
{
    public static class OverchargeRoll
    {
        public static float Range(float minInclusive, float maxInclusive)
        {
            var token = SeedScope.Enter(StreamId.Overcharge, 0, false, false);
            try
            {
                var roll = Random.Range(minInclusive, maxInclusive);
                if (token.IsActive)
                {
                    SeedVerify.OnSpinRoll(roll);
                }

                return roll;
            }
            finally
            {
                SeedScope.Exit(in token);
            }
        }
    }
}
