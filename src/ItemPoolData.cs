/*
 * Holds the item boxes' items and weights and turns a uniform roll into an item, which is how
 * HoleModel predicts pickups. ShareOf gives an item's probability for validation and rarity
 * estimates.
 */
using System;
using System.Collections.Generic;

namespace MatchSeed
{
    // The item boxes' weighted pool under the current rules.
    internal sealed class ItemPoolData
    {
        private const float WEIGHT_TOLERANCE = 1e-05f;

        private readonly string[] items;

        private readonly float[] weights;

        private readonly float totalWeight;

        /// <summary>
        /// Copies the lists into private arrays, so later changes by the caller do not reach the
        /// pool. totalWeight is taken as given and is used only by Pick.
        /// </summary>
        internal ItemPoolData(IReadOnlyList<string> items, IReadOnlyList<float> weights, float totalWeight)
        {
            if (items.Count != weights.Count)
            {
                throw new ArgumentException("Every pool entry needs a weight.");
            }

            this.items = new string[items.Count];
            this.weights = new float[weights.Count];

            for (int index = 0; index < items.Count; index++)
            {
                this.items[index] = items[index];
                this.weights[index] = weights[index];
            }

            this.totalWeight = totalWeight;
        }

        internal int Count
        {
            get { return items.Length; }
        }

        /// <summary>
        /// Adds up every entry with this name, so an item listed twice counts both times. Returns 0
        /// for an unknown item or for weights that sum to zero.
        /// </summary>
        internal float ShareOf(string item)
        {
            float total = 0f;
            float share = 0f;

            for (int index = 0; index < items.Length; index++)
            {
                total += weights[index];

                if (items[index] == item)
                {
                    share += weights[index];
                }
            }

            return total > 0f ? share / total : 0f;
        }

        internal string Pick(float roll)
        {
            if (items.Length == 0)
            {
                return null;
            }

            // Example: weights 2, 1, 1 with a total of 4 and a roll of 0.6 give a target of 2.4.
            // The running sum passes 2 and then reaches 3, so the second item is picked.
            float target = roll * totalWeight;
            float cumulative = 0f;

            // The last entry is never tested; it takes any target left over, including one pushed
            // past the sum by rounding.
            for (int index = 0; index < items.Length - 1; index++)
            {
                cumulative += weights[index];

                if (target < cumulative)
                {
                    return items[index];
                }
            }

            return items[items.Length - 1];
        }

        /// <summary>
        /// Two pools match only if they list the same nonzero-weight items in the same order, with
        /// shares within WEIGHT_TOLERANCE.
        /// </summary>
        internal bool IsEquivalentTo(ItemPoolData other)
        {
            List<(string Item, float Share)> mine = GetLiveShares();
            List<(string Item, float Share)> theirs = other.GetLiveShares();

            if (mine.Count != theirs.Count)
            {
                return false;
            }

            for (int index = 0; index < mine.Count; index++)
            {
                if (mine[index].Item != theirs[index].Item || Math.Abs(mine[index].Share - theirs[index].Share) > WEIGHT_TOLERANCE)
                {
                    return false;
                }
            }

            return true;
        }

        private List<(string Item, float Share)> GetLiveShares()
        {
            var shares = new List<(string Item, float Share)>();
            float total = 0f;

            foreach (float weight in weights)
            {
                total += weight;
            }

            for (int index = 0; index < items.Length; index++)
            {
                if (weights[index] > 0f && total > 0f)
                {
                    shares.Add((items[index], weights[index] / total));
                }
            }

            return shares;
        }
    }
}
