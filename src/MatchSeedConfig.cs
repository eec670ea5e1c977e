/*
 * Binds the mod's settings to the BepInEx config file under the Seed, Search and Debug sections
 * and exposes each entry. It is built once from the plugin's config file. The rest of the mod
 * reaches the entries through Plugin.Settings and reads Value at the moment of use, so each read
 * sees the current setting.
 */
using System;
using BepInEx.Configuration;

namespace MatchSeed
{
    internal sealed class MatchSeedConfig
    {
        private const string SECTION_SEED = "Seed";
        private const string SECTION_SEARCH = "Search";
        private const string SECTION_DEBUG = "Debug";
        private const float MIN_SPIN_THRESHOLD = 0.0005f;
        private const float MAX_SPIN_THRESHOLD = 0.25f;
        private const int MIN_SEARCH_THREADS = 1;
        private const int MAX_SEARCH_THREADS = 64;

        internal ConfigEntry<string> Seed
        {
            get;
        }

        /// <summary>
        /// HoleRecorder.ScheduleAutoDump checks this before every automatic dump.
        /// </summary>
        internal ConfigEntry<bool> AutoDumpHoles
        {
            get;
        }

        internal ConfigEntry<float> SpinZeroThreshold
        {
            get;
        }

        internal ConfigEntry<int> SearchThreads
        {
            get;
        }

        internal ConfigEntry<bool> LogRolls
        {
            get;
        }

        internal MatchSeedConfig(ConfigFile config)
        {
            // The section name is reused as the key, so this entry appears as Seed under the Seed
            // section.
            Seed = config.Bind(
                SECTION_SEED,
                SECTION_SEED,
                string.Empty,
                "Seed for the next match. Blank picks a new random seed every match. Accepts " +
                    "8 hex characters (as shown on the HUD) or any word (hashed). The 'matchSeed' " +
                    "console command overrides this until you run 'matchSeed random'.");

            AutoDumpHoles = config.Bind(
                SECTION_SEARCH,
                "AutoDumpHoles",
                true,
                "Record every hole you play (tee platforms, item pools) to " +
                    "BepInEx/config/MatchSeed/holes, so seed searches can use its spawn side. A " +
                    "hole only becomes searchable by spawn side after you have played or dumped " +
                    "it once.");

            // BepInEx clamps values outside 0.0005 to 0.25 through the acceptable range, and the
            // default is SpinRule's 0.005.
            SpinZeroThreshold = config.Bind(
                SECTION_SEARCH,
                "SpinZeroThreshold",
                SpinRule.DEFAULT_ZERO_THRESHOLD,
                new ConfigDescription(
                    "How small an overcharge sidespin roll (from -1 to 1) counts as 'no sidespin' " +
                        "(Z) in a search. The spin is this roll times a small game constant, so " +
                        "0.005 is 1/200 of the worst case. Smaller is steadier but needs more " +
                        "seeds searched.",
                    new AcceptableValueRange<float>(MIN_SPIN_THRESHOLD, MAX_SPIN_THRESHOLD)));

            // The default leaves one processor free: 8 processors give 7 threads, and a single
            // processor still gives 1 because of the Max. Values outside 1 to 64 are clamped.
            SearchThreads = config.Bind(
                SECTION_SEARCH,
                "SearchThreads",
                Math.Max(MIN_SEARCH_THREADS, Environment.ProcessorCount - MIN_SEARCH_THREADS),
                new ConfigDescription(
                    "Background threads a seed search may use. Defaults to your processor count " +
                        "minus one.",
                    new AcceptableValueRange<int>(MIN_SEARCH_THREADS, MAX_SEARCH_THREADS)));

            LogRolls = config.Bind(
                SECTION_DEBUG,
                "LogRolls",
                false,
                "Log every seeded scope, wind roll and item roll. Diff two runs' logs to verify " +
                    "they reproduce.");
        }
    }
}
