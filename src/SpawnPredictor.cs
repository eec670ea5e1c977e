/*
 * Predicts a player's spawn platform on a hole. GetActive keeps the platforms used at a player
 * count, GetSideLabels names them left to right, and PickIndex draws the chosen active index from
 * the seed's Tees stream for that hole. PickIndex reseeds the random source it is given, so any
 * earlier state in that source is lost.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchSeed
{
    internal static class SpawnPredictor
    {
        internal const string LEFT = "L";
        internal const string RIGHT = "R";
        internal const string FAR_LEFT = "LL";
        internal const string FAR_RIGHT = "RR";

        internal static List<TeePlatformInfo> GetActive(
            IReadOnlyList<TeePlatformInfo> platforms,
            int players)
        {
            return platforms.Where(platform => platform.MinPlayerCount <= players).ToList();
        }

        internal static string[] GetSideLabels(IReadOnlyList<TeePlatformInfo> active)
        {
            // Every platform starts unlabelled, and that is what any count other than two or four
            // returns.
            var labels = Enumerable.Repeat(string.Empty, active.Count).ToArray();
            string[] names;
            switch (active.Count)
            {
                case 2:
                    names = new[] { LEFT, RIGHT };
                    break;

                case 4:
                    names = new[] { FAR_LEFT, LEFT, RIGHT, FAR_RIGHT };
                    break;

                default:
                    return labels;
            }

            // Indices are sorted by the signed distance along the first platform's right axis,
            // smallest first. The reference projects to 0, so a partner projecting to -3 gets L
            // and the reference gets R.
            var reference = active[0];
            var byProjection = Enumerable.Range(0, active.Count)
                .OrderBy(
                    index => (active[index].X - reference.X) * reference.RightX +
                        (active[index].Z - reference.Z) * reference.RightZ)
                .ToArray();
            for (var rank = 0; rank < byProjection.Length; rank++)
            {
                labels[byProjection[rank]] = names[rank];
            }

            return labels;
        }

        internal static int PickIndex(IRandomSource random, uint seed, int holeIndex, int activeCount)
        {
            random.InitState(StreamKey.Derive(seed, StreamId.Tees, holeIndex, 0));
            // Max keeps the upper bound at 1 or more, so an empty active list still asks for the
            // range 0 to 1.
            return random.RangeInt(0, System.Math.Max(1, activeCount));
        }
    }
}
