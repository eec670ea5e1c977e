/*
 * Answers, for a given seed, which tee side a hole spawns on, which items its boxes give and how
 * its overcharged swings spin, and checks a route against the loaded holes and item pool. The
 * constructor fixes each hole's side labels for the player count once, and every later method only
 * reads them, so one model can serve several search threads. Each check reseeds the caller's
 * IRandomSource from a stream key built from the seed, a stream id and the hole index, so one
 * source can be reused across holes and seeds, but each thread needs its own. The Satisfies path
 * indexes holes and the item pool without the checks that Validate makes, so Validate must pass
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchSeed
{
    // Predicts a hole's spawn side, item draws and overcharge spins from the seed alone,
    // using the active tee platforms of each hole and the current item pool.
    internal sealed class HoleModel : IHoleModel
    {
        private readonly IReadOnlyList<HoleSetup> holes;

        private readonly ItemPoolData itemPool;

        private readonly float spinZeroThreshold;

        private readonly TeePlatformInfo[][] activePlatforms;

        /// <summary>
        /// Holds one label per active platform, in the order PickIndex chooses from. A null row
        /// means the hole had no platform data, and an empty label means a platform with no side of
        /// its own.
        /// </summary>
        private readonly string[][] sideLabels;

        internal HoleModel(IReadOnlyList<HoleSetup> holes, ItemPoolData itemPool, int players, float spinZeroThreshold)
        {
            this.holes = holes;
            this.itemPool = itemPool;
            this.spinZeroThreshold = spinZeroThreshold;
            activePlatforms = new TeePlatformInfo[holes.Count][];
            sideLabels = new string[holes.Count][];

            for (int holeIndex = 0; holeIndex < holes.Count; holeIndex++)
            {
                IReadOnlyList<TeePlatformInfo> platforms = holes[holeIndex].Platforms;

                // A hole without platform data keeps a null row, which HasSpawnData, PredictSide
                // and validation all treat as having no spawn data.
                if (platforms == null)
                {
                    continue;
                }

                List<TeePlatformInfo> active = SpawnPredictor.GetActive(platforms, players);
                activePlatforms[holeIndex] = active.ToArray();
                sideLabels[holeIndex] = SpawnPredictor.GetSideLabels(active);
            }
        }

        internal int HoleCount
        {
            get { return holes.Count; }
        }

        /// <summary>
        /// Stops at the first failing hole and puts a message the player can act on into error.
        /// Spin wishes are not checked here, because any roll can be asked for.
        /// </summary>
        internal bool Validate(RouteSpec spec, out string error)
        {
            error = null;

            foreach (HoleWish hole in spec.Holes)
            {
                // HoleIndex is zero-based from the parser, so the message adds one back.
                if (hole.HoleIndex >= holes.Count)
                {
                    error = string.Format("Hole {0} is not in the current hole list ({1} holes). ", hole.HoleIndex + 1, holes.Count)
                        + "Set the holes in Match Setup first.";
                    return false;
                }

                if (hole.Side != null && !TryValidateSide(hole, out error))
                {
                    return false;
                }

                // ItemDrawCount is zero when every item is ?, so a hole with only free items is
                // accepted even when there is no pool.
                if (hole.ItemDrawCount > 0 && !TryValidateItems(hole, out error))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns -1 when the hole has no spawn data; otherwise it returns the index PickIndex
        /// gives among the active platforms.
        /// </summary>
        internal int PredictPlatformIndex(uint seed, int holeIndex, IRandomSource random)
        {
            string[] labels = holeIndex < sideLabels.Length ? sideLabels[holeIndex] : null;

            return labels == null ? -1 : SpawnPredictor.PickIndex(random, seed, holeIndex, labels.Length);
        }

        /// <summary>
        /// Returns null both for an out-of-range hole or index and for a platform whose label is
        /// empty.
        /// </summary>
        internal string GetSideLabel(int holeIndex, int activePlatformIndex)
        {
            string[] labels = holeIndex < sideLabels.Length ? sideLabels[holeIndex] : null;
            bool hasLabel = labels != null && activePlatformIndex >= 0 && activePlatformIndex < labels.Length;

            return hasLabel && labels[activePlatformIndex].Length > 0
                ? labels[activePlatformIndex]
                : null;
        }

        internal bool HasSpawnData(int holeIndex)
        {
            return holeIndex < sideLabels.Length && sideLabels[holeIndex] != null;
        }

        // How many bits of seed a route needs: the side's share among the hole's sides,
        // each item's share of the pool and each constrained spin.
        internal double EstimateBits(RouteSpec spec)
        {
            double bits = 0;

            foreach (HoleWish hole in spec.Holes)
            {
                if (hole.Side != null && HasSpawnData(hole.HoleIndex))
                {
                    // Counts the side as one of labels.Length equal picks, so four labels add log2
                    // 4 = 2 bits. A hole without spawn data adds nothing.
                    bits += Math.Log(sideLabels[hole.HoleIndex].Length, 2);
                }

                foreach (string item in hole.Items.Where(item => item != null))
                {
                    // An item with a 0.25 share adds 2 bits. An item with no share, or no pool at
                    // all, adds nothing rather than an infinite cost.
                    float share = itemPool == null ? 0f : itemPool.ShareOf(item);
                    bits += share > 0f ? -Math.Log(share, 2) : 0;
                }

                foreach (SpinWish spin in hole.Spins)
                {
                    // A Zero spin adds -log2 of the threshold, for example 3 bits for 0.125. Left
                    // or Right adds one bit each, and Any adds nothing.
                    bits += spin == SpinWish.Zero
                        ? -Math.Log(spinZeroThreshold, 2)
                        : (spin == SpinWish.Any ? 0 : 1);
                }
            }

            return bits;
        }

        /// <summary>
        /// Rejects a missing or empty pool first, then any named item with no share, since Pick
        /// could never return it.
        /// </summary>
        private bool TryValidateItems(HoleWish wish, out string error)
        {
            error = null;

            if (itemPool == null || itemPool.Count == 0)
            {
                error = "The current rules have no item pool to predict from. Open the lobby and try again.";
                return false;
            }

            foreach (string item in wish.Items.Where(item => item != null))
            {
                if (itemPool.ShareOf(item) <= 0f)
                {
                    error = string.Format("Hole {0}: {1} ({2}) can never come out of the item boxes ", wish.HoleIndex + 1, ItemCodes.CodeFor(item), item)
                        + "under the current rules, so no seed can give it. Change the item rules or the route.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the side, then the items, then the spins, and stops at the first miss so that
        /// later streams are never drawn for a failing seed.
        /// </summary>
        public bool Satisfies(uint seed, HoleWish wish, IRandomSource random)
        {
            return SatisfiesSide(seed, wish, random) && SatisfiesItems(seed, wish, random) && SatisfiesSpins(seed, wish, random);
        }

        /// <summary>
        /// Draws from the same ItemRolls stream key as SatisfiesItems, so the items listed here are
        /// the ones a search checked. Items come out null when there is no pool. The pickups and
        /// spins arguments set how many draws to show, independent of any route.
        /// </summary>
        internal HolePrediction Predict(uint seed, int holeIndex, int pickups, int spins, IRandomSource random)
        {
            string side = PredictSide(seed, holeIndex, random);
            var items = new List<string>();

            random.InitState(StreamKey.Derive(seed, StreamId.ItemRolls, holeIndex, 0));

            for (int pickup = 0; pickup < pickups; pickup++)
            {
                items.Add(itemPool?.Pick(random.Value()));
            }

            float[] rolls = SpinRule.Draw(random, seed, holeIndex, spins);
            List<SpinWish> spinWishes = rolls.Select(roll => SpinRule.Describe(roll, spinZeroThreshold)).ToList();

            return new HolePrediction(holeIndex, side, items, rolls, spinWishes);
        }

        private bool TryValidateSide(HoleWish wish, out string error)
        {
            error = null;
            // Validate has already checked that the index is in range before calling this.
            HoleSetup hole = holes[wish.HoleIndex];
            string[] labels = sideLabels[wish.HoleIndex];

            if (labels == null)
            {
                error = string.Format("Hole {0} ({1}) has no tee platform data yet. Load it once with ", wish.HoleIndex + 1, hole.Name)
                    + "AutoDumpHoles on (or run seedDumpHole on it), then search again.";
                return false;
            }

            // Compares whole labels, so a wish for L does not match an LL platform.
            if (!labels.Contains(wish.Side))
            {
                // Empty labels are left out of the list of sides offered in the message.
                string known = string.Join(" ", labels.Where(label => label.Length > 0));
                error = string.Format("Hole {0} ({1}) has no '{2}' platform for one player", wish.HoleIndex + 1, hole.Name, wish.Side)
                    + (known.Length > 0 ? "; it has: " + known + "." : ".");
                return false;
            }

            return true;
        }

        private bool SatisfiesSide(uint seed, HoleWish wish, IRandomSource random)
        {
            if (wish.Side == null)
            {
                return true;
            }

            // No bounds check is made here; Validate ensures that HoleIndex is within the hole
            // list.
            string[] labels = sideLabels[wish.HoleIndex];

            if (labels == null)
            {
                return false;
            }

            int picked = SpawnPredictor.PickIndex(random, seed, wish.HoleIndex, labels.Length);
            return labels[picked] == wish.Side;
        }

        private bool SatisfiesItems(uint seed, HoleWish wish, IRandomSource random)
        {
            if (wish.ItemDrawCount == 0)
            {
                return true;
            }

            // Reseeding restarts the item stream, so pickup n is always the nth draw of this hole,
            // whatever earlier checks drew.
            random.InitState(StreamKey.Derive(seed, StreamId.ItemRolls, wish.HoleIndex, 0));

            // Draws only through the last constrained pickup. Free pickups still use up their draw
            // so that later ones line up: ?Co rolls twice and tests only the second roll.
            for (int pickup = 0; pickup < wish.ItemDrawCount; pickup++)
            {
                float roll = random.Value();
                string wanted = wish.Items[pickup];

                if (wanted != null && itemPool.Pick(roll) != wanted)
                {
                    return false;
                }
            }

            return true;
        }

        private bool SatisfiesSpins(uint seed, HoleWish wish, IRandomSource random)
        {
            if (wish.SpinDrawCount == 0)
            {
                return true;
            }

            // Overcharge has its own stream id, so spin rolls do not depend on how many item draws
            // were made.
            random.InitState(StreamKey.Derive(seed, StreamId.Overcharge, wish.HoleIndex, 0));

            for (int spin = 0; spin < wish.SpinDrawCount; spin++)
            {
                // Each swing is one draw between -1 and 1, which SpinRule.Matches tests against
                // the wished category.
                float overcharge = random.RangeFloat(-1f, 1f);

                if (!SpinRule.Matches(wish.Spins[spin], overcharge, spinZeroThreshold))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the hole has no labels, when the label set is empty, or when the
        /// picked platform has no side.
        /// </summary>
        private string PredictSide(uint seed, int holeIndex, IRandomSource random)
        {
            string[] labels = holeIndex < sideLabels.Length ? sideLabels[holeIndex] : null;

            if (labels == null || labels.Length == 0)
            {
                return null;
            }

            string side = labels[SpawnPredictor.PickIndex(random, seed, holeIndex, labels.Length)];

            // an empty label means the platform has no side of its own
            return side.Length == 0 ? null : side;
        }
    }
}
