/*
 * The plugin as the host loads it: start-up and the matchSeed console command.
 */
using System.IO;
using Xunit;

namespace MatchSeed.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsWithEveryScopeAndTheSpinRouteAndWritesItsSettings()
        {
            // The boot log must report that every seed scope was applied and that the overcharge
            // sidespin roll was routed, before the load message is checked.
            Assert.Contains("[Info   :MatchSeed] Seed scopes applied: 20 of 20.", Game.BootOutput);
            Assert.Contains("Overcharge sidespin roll routed through the seeded stream.", Game.BootOutput);
            Assert.Contains("MatchSeed 1.4.0 loaded.", Game.BootOutput);

            // The settings file sits in the config folder and is named after the plugin GUID. Each
            // key is matched as "key = ", so this checks only that the key was written, not what
            // value it holds.
            string settings = File.ReadAllText(Path.Combine(Game.ConfigFolder, Plugin.PLUGIN_GUID + ".cfg"));
            foreach (string key in new[] { "Seed", "AutoDumpHoles", "SpinZeroThreshold", "SearchThreads", "LogRolls" })
            {
                Assert.Contains(key + " = ", settings);
            }
        }

        [Fact]
        public void MatchSeedShowsSetsAndClearsTheNextSeed()
        {
            // The test starts from Game.Fresh(), and the first check expects no active seed and a
            // random next match.
            Game.Fresh();
            Assert.Contains("[MatchSeed] Active: none | Next match: random", Game.Run("matchSeed"));
            // Hex text typed in lower case comes back in upper case.
            Assert.Contains("Next match seed set to 1234ABCD.", Game.Run("matchSeed 1234abcd"));
            // A word that is not eight hex digits is stored as its hash, so the expected text is
            // built with SeedCodec rather than written out.
            string word = SeedCodec.Format(SeedCodec.HashWord("apple"));
            // Both commands run in one call, so the combined output holds the set message, the
            // on-screen notice and the status line.
            string set = Game.Run("matchSeed apple", "matchSeed");
            Assert.Contains($"Next match seed set to {word}.", set);
            Assert.Contains($"[screen] Next match seed: {word}", set);
            Assert.Contains($"Next match: {word}", set);
            Assert.Contains("Next match will use a random seed.", Game.Run("matchSeed random"));

            // With the config Seed set, a console seed is set and then cleared with "RANDOM" in
            // upper case. The config value is still reported as the next match, so clearing the
            // console seed does not clear the config one.
            Plugin.Settings.Seed.Value = "1234ABCD";
            try
            {
                Game.Run("matchSeed 0000BEEF");
                Assert.Contains("the config Seed (1234ABCD) still applies", Game.Run("matchSeed RANDOM"));
                Assert.Contains("Next match: 1234ABCD", Game.Run("matchSeed"));
            }
            finally
            {
                // Plugin.Settings is static and shared by every test, so the config Seed is reset
                // even when an assertion fails.
                Plugin.Settings.Seed.Value = string.Empty;
            }
        }
    }
}
