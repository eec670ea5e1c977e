/*
 * Captures, once per search or prediction, the course setup that the seed math depends on.
 * TryBuild checks that the lobby singletons exist and that hole order is fixed, then reads the
 * first item pool of the rules as the close pool. It turns each course hole into a HoleSetup, with
 * tee platforms taken from a dump when a new enough dump exists, and wraps them in a HoleModel
 * fixed at one player. It also records whether every other pool samples like the close pool, and
 * which preset was active. The result never changes after it is built, so the search and the later
 * printing of results read the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace MatchSeed
{
    // What a seed search needs to know about the *current* course setup: each hole's dumped tee
    // platform spawns (if we have a dump of that hole) and the close item pool with its spawn rate.
    // Built once when a search starts, read-only while it runs.
    internal sealed class SearchContext
    {
        // The lobby always searches and predicts at 1 player: no coop term in item quantities or roll
        // counts, and no dumped spawn has more than one player side.
        private const int SEARCH_PLAYERS = 1;

        // Oldest dump version that holds the tee platform spawn layout.
        private const int SPAWN_LAYOUT_VERSION = 2;

        /// <summary>
        /// Private, so only TryBuild creates instances, and every context has passed the lobby and
        /// hole-order checks.
        /// </summary>
        private SearchContext(HoleModel model, IReadOnlyList<string> holeNames, bool areItemsExact, string presetName)
        {
            Model = model;
            HoleNames = holeNames;
            AreItemsExact = areItemsExact;
            PresetName = presetName;
        }

        // Everything a search or a prediction needs: the ordered hole models (dumped spawns where
        // available) and the close pool + spawn rate as read from the game.
        internal HoleModel Model { get; }

        // Scene names of the holes being searched, in course order; human-readable.
        internal IReadOnlyList<string> HoleNames { get; }

        // True when every preset pool gives non-close boxes (and the ahead-of-ball pool) the same
        // sample weights as the close pool, so predictions hold wherever you are in the rankings.
        internal bool AreItemsExact { get; }

        // Name of the rules preset in effect when the context was built.
        internal string PresetName { get; }

        // Reads the current settings. Fails (with a message) outside the lobby or under random
        // hole order, where the hole list or the order is not known yet.
        internal static bool TryBuild(out SearchContext context, out string error)
        {
            // The context is null on every failing path, so callers must check the return value
            // before using it.
            context = null;
            if (!SingletonNetworkBehaviour<MatchSetupRules>.HasInstance
                || !SingletonNetworkBehaviour<MatchSetupMenu>.HasInstance)
            {
                error = "Open the lobby (driving range) first: the search reads the current rules and hole list from Match Setup.";
                return false;
            }

            var menu = SingletonNetworkBehaviour<MatchSetupMenu>.Instance;
            // Rejected before any hole or pool is read, so this failure costs no dump lookups.
            if (menu.randomEnabled)
            {
                error = "Random hole order is on, so the hole order is not known until the match starts."
                    + " Turn it off and set the holes in Match Setup.";
                return false;
            }

            var holes = menu.GetCurrentCourseData().Holes;
            var rules = SingletonNetworkBehaviour<MatchSetupRules>.Instance;
            // Read once and shared by the model and the equivalence check below; it is null when
            // the rules have no pool, which also makes AreItemsExact false.
            ItemPoolData closePool = ReadClosePool(rules);
            var setups = new List<HoleSetup>();
            // Setups keep course order, so index i in the model and in HoleNames, and hole number
            // i + 1 as users type it, all name the same hole.
            foreach (HoleData hole in holes)
            {
                setups.Add(ReadHoleSetup(hole));
            }

            // The spin-zero threshold is read from the config at build time; changing the setting
            // later does not affect a context that already exists.
            var model = new HoleModel(setups, closePool, SEARCH_PLAYERS, Plugin.Settings.SpinZeroThreshold.Value);
            context = new SearchContext(
                model,
                setups.Select(setup => setup.Name).ToList(),
                AreAllPoolsEquivalent(rules, closePool),
                rules.CurrentPreset.ToString());
            error = null;
            return true;
        }

        /// <summary>
        /// Formats a zero-based index as a one-based hole label with its scene name, e.g. index 2
        /// of holes [A, B, C] gives "3 (C)"; an index past the end of HoleNames gives "?" as the
        /// name.
        /// </summary>
        internal string DescribeHole(int holeIndex)
        {
            string name = holeIndex < HoleNames.Count ? HoleNames[holeIndex] : "?";
            return $"{holeIndex + 1} ({name})";
        }

        // The first item pool of the rules; null if the rules have no pool.
        private static ItemPoolData ReadClosePool(MatchSetupRules rules)
        {
            List<ItemSpawnerSettings.ItemPoolData> pools = rules.itemSpawnerSettings.ItemPools;
            // Only pools[0] counts as the close pool; AreAllPoolsEquivalent compares the others
            // against it.
            return pools.Count == 0 ? null : ToPoolData(pools[0].pool);
        }

        // True when every pool the rules use (ahead-of-ball, positional and mobility pools) samples
        // the same as the close pool, so the close pool predicts item rolls wherever the ball is.
        private static bool AreAllPoolsEquivalent(MatchSetupRules rules, ItemPoolData closePool)
        {
            if (closePool == null)
            {
                // Without a close pool there is nothing to predict items from, so items are never
                // reported as exact.
                return false;
            }

            var pools = new List<ItemPool> { rules.itemSpawnerSettings.AheadOfBallItemPool };
            pools.AddRange(rules.itemSpawnerSettings.ItemPools.Select(data => data.pool));
            pools.AddRange(rules.mobilityItemSpawnerSettings.ItemPools.Select(data => data.pool));
            // Null pools are skipped rather than counted as different.
            return pools.Where(pool => pool != null)
                .All(pool => closePool.IsEquivalentTo(ToPoolData(pool)));
        }

        // Item names and sample weights of a pool.
        private static ItemPoolData ToPoolData(ItemPool pool)
        {
            var itemNames = new List<string>();
            var weights = new List<float>();
            // Names and weights are added in step, so index i of both lists describes the same
            // entry; the total weight comes from the pool itself and is not summed here.
            foreach (ItemPool.ItemSpawnChance entry in pool.SpawnChances)
            {
                itemNames.Add(entry.item.ToString());
                weights.Add(entry.spawnChanceWeight);
            }

            return new ItemPoolData(itemNames, weights, pool.TotalSpawnChanceWeight);
        }

        // Dump-backed spawns when the hole has a version-2 dump, no spawns otherwise.
        private static HoleSetup ReadHoleSetup(HoleData hole)
        {
            string sceneName = GetSceneName(hole);

            // Dumps are looked up under the scene name, then under the asset name.
            HoleDump dump;
            // The || short-circuits, so the asset-name lookup runs only when the scene-name lookup
            // fails; a dump found under either name but older than version 2 is treated as no
            // dump.
            if (!(HoleRecorder.TryRead(sceneName, out dump) || HoleRecorder.TryRead(hole.name, out dump))
                || dump.dumpVersion < SPAWN_LAYOUT_VERSION)
            {
                return new HoleSetup(sceneName, null);
            }

            // Platforms are ordered by registration index, and only the horizontal X and Z of the
            // position and the right vector are kept, e.g. a position of (4, 1, -2) becomes x 4, z
            // -2.
            List<TeePlatformInfo> platforms = dump.teePlatforms
                .OrderBy(platform => platform.registrationIndex)
                .Select(platform => new TeePlatformInfo(
                    platform.name,
                    platform.position[0],
                    platform.position[2],
                    platform.right[0],
                    platform.right[2],
                    platform.minPlayerCount))
                .ToList();
            return new HoleSetup(sceneName, platforms);
        }

        // HoleData's scene name, read through its Scene property via reflection; falls back to the
        // asset name when that is unavailable.
        private static string GetSceneName(HoleData hole)
        {
            // The name returned here is also the first dump lookup key and the name shown in
            // HoleNames.
            string scene = Traverse.Create(hole).Property("Scene").Property("Name").GetValue<string>();
            return string.IsNullOrEmpty(scene) ? hole.name : scene;
        }
    }
}
