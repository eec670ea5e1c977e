/*
 * Holds one seed's predicted outcome for one hole, as built by HoleModel.Predict, and writes it
 * out in the same route notation that RouteSpec.TryParse reads.
 */
using System.Collections.Generic;

namespace MatchSeed
{
    // What one seed gives on one hole: the spawn side, the item draws and the spin draws.
    internal sealed class HolePrediction
    {
        internal HolePrediction(int holeIndex, string side, IReadOnlyList<string> items, IReadOnlyList<float> spinRolls, IReadOnlyList<SpinWish> spins)
        {
            HoleIndex = holeIndex;
            Side = side;
            Items = items;
            SpinRolls = spinRolls;
            Spins = spins;
        }

        internal int HoleIndex { get; }

        internal string Side { get; }

        internal IReadOnlyList<string> Items { get; }

        internal IReadOnlyList<float> SpinRolls { get; }

        internal IReadOnlyList<SpinWish> Spins { get; }

        /// <summary>
        /// Spins are written as their Zero, Left, Right or Any category, not as the raw values kept
        /// in SpinRolls.
        /// </summary>
        internal string Format()
        {
            return RouteSpec.FormatHole(HoleIndex, Side, Items, Spins);
        }
    }
}
