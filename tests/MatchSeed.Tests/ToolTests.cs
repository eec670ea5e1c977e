/*
 * The seed tools as a player runs them: hole dumps, seedPredict, seedSearch and its cancel,
 * seedSelfTest, seedVerify, and MatchSeedApi through the host's api word.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MatchSeed.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// Maps the tee names in the host's spawn text to route side labels, so that played output
        /// can be rebuilt as route text.
        /// </summary>
        private static readonly Dictionary<string, string> SideOfTee = new Dictionary<string, string>
        {
            ["Left tee"] = "L", ["Right tee"] = "R", ["Far left tee"] = "LL", ["Far right tee"] = "RR",
        };

        [Fact]
        public void HolesAreSavedAutomaticallyAndOnCommand()
        {
            Game.Fresh();
            // Straight after Game.Fresh() the command reports that it could not save the hole.
            Assert.Contains("[MatchSeed] Could not save the hole (", Game.Run("seedDumpHole"));

            string canyon = Path.Combine(Game.HolesFolder, "Canyon.json");
            // The file is deleted first, so its presence afterwards shows the automatic save wrote
            // it.
            File.Delete(canyon);
            string played = Game.Play(string.Empty, "next", "wait 1.2");
            Assert.Contains("Hole saved for seed searches: " + canyon, played);
            JObject dump = JObject.Parse(File.ReadAllText(canyon));
            Assert.Equal(2, (int)dump["dumpVersion"]);
            Assert.Equal(4, dump["teePlatforms"].Count());

            // Deleting the file again shows that the command writes a new file rather than finding
            // the old one.
            File.Delete(canyon);
            Assert.Contains("[MatchSeed] Hole saved: " + canyon, Game.Run("seedDumpHole"));
            Assert.True(File.Exists(canyon));
        }

        [Fact]
        public void SeedPredictGivesWhatTheMatchThenGives()
        {
            Game.RecordHoles();
            Game.Fresh();
            // Only lines containing "spin " are kept. The regex drops everything from "/" through
            // the next two words before "spin", so each line matches the form rebuilt from play.
            string[] predicted = Game.Lines(Game.Run("seedPredict 2468ACE0 1,2 2 1"), "spin ")
                .Select(line => Regex.Replace(line, @"/\S+\s+\S+\s+spin", " spin")).ToArray();

            string played = Game.Play("2468ACE0", "pickup", "pickup", "swing", "next", "pickup", "pickup", "swing", "lobby");
            // The output is split at "Hole 2", giving one part per hole. Each part is rebuilt as
            // hole number, side label, the item codes of each "gave" in order, then " spin " and
            // the roll value.
            string[] actual = played.Split(new[] { "Hole 2" }, StringSplitOptions.None).Select((hole, index) =>
                (index + 1) + SideOfTee[Regex.Match(hole, "spawn (.+?),").Groups[1].Value]
                + string.Concat(Regex.Matches(hole, @"gave (\w+)").Cast<Match>().Select(item => ItemCodes.CodeFor(item.Groups[1].Value)))
                + " spin " + Regex.Match(hole, @"roll (\S+)").Groups[1].Value).ToArray();

            Assert.Equal(actual, predicted);
        }

        [Fact]
        public void SeedPredictAnswersItsMistakes()
        {
            Game.Fresh();
            Assert.Contains("Seed was empty.", Game.Run("seedPredict"));
            Assert.Contains("hole numbers 1-3", Game.Run("seedPredict 1234ABCD 4"));
            Game.Run("stop");
            Assert.Contains("Open the lobby (driving range) first", Game.Run("seedPredict 1234ABCD"));
        }

        [Fact]
        public void ASearchResultPlayedGivesItsRoute()
        {
            Game.RecordHoles();
            Game.Fresh();
            // In the route "1LCo,2RRBo/Z", hole 1 asks for the left tee and Coffee, and hole 2
            // asks for the far right tee, SpringBoots and one swing marked Z. The first
            // eight-digit hex value after "Finished" is taken as the seed.
            Game.Run("seedSearch 1LCo,2RRBo/Z 1 3000000");
            string seed = Regex.Match(Game.AwaitSearch(), @"Finished .*\n\s+([0-9A-F]{8})\s").Groups[1].Value;

            string played = Game.Play(seed, "pickup", "next", "pickup", "swing", "lobby");
            string[] host = Game.Lines(played, "[host]");
            Assert.Contains("spawn Left tee", host[0]);
            Assert.EndsWith("gave Coffee", host[1]);
            Assert.Contains("spawn Far right tee", host[2]);
            Assert.EndsWith("gave SpringBoots", host[3]);
            // The Z wish is met when the swing's roll lies within the default zero threshold.
            Assert.True(Math.Abs(float.Parse(host[4].Split(' ').Last())) <= SpinRule.DEFAULT_ZERO_THRESHOLD);
        }

        [Fact]
        public void SearchMistakesAreAnswered()
        {
            Game.RecordHoles();
            Game.Fresh();
            Assert.Contains("Route is empty.", Game.Run("seedSearch"));
            Assert.Contains("'Xy' is not an item code.", Game.Run("seedSearch 1Xy"));
            Assert.Contains("Hole 4 is not in the current hole list (3 holes).", Game.Run("seedSearch 4Co"));
            Assert.Contains("Hole 3 (Harbour) has no 'L' platform for one player.", Game.Run("seedSearch 3L"));

            // Without Meadow's file, hole 1 reports that it has no tee data.
            File.Delete(Path.Combine(Game.HolesFolder, "Meadow.json"));
            Assert.Contains("Hole 1 (Meadow) has no tee platform data yet.", Game.Run("seedSearch 1L"));
            // Playing with seedDumpHole saves the hole again, so later tests find the file in the
            // holes folder.
            Game.Play(string.Empty, "seedDumpHole", "lobby");
        }

        [Fact]
        public void ACancelledSearchEnds()
        {
            Game.Fresh();
            Assert.Contains("No search is running.", Game.Run("seedSearchCancel"));
            // The search covers 2000000000 seeds, enough that it is still running when the cancel
            // arrives.
            Assert.Contains("Searching 2000000000 seeds", Game.Run("seedSearch 1CoCoCoCoCoCo/ZZZ 1 2000000000"));
            Assert.Contains("Cancelling the search...", Game.Run("seedSearchCancel"));
            Assert.Contains("Cancelled after", Game.AwaitSearch());
        }

        [Fact]
        public void TheSelfTestPassesAndDumpsTheGameGenerator()
        {
            string golden = Path.Combine(Game.ConfigFolder, "MatchSeed", "unity_random_golden.json");
            // Deleting the golden file first shows that the dump option wrote it again.
            File.Delete(golden);
            string output = Game.Run("seedSelfTest dump");
            Assert.Contains("[MatchSeed] Self test: PASS", output);
            Assert.Equal(405, JArray.Parse(File.ReadAllText(golden)).Count);
        }

        [Fact]
        public void VerifyMatchesEverySpawnPickupAndSwingUntilOff()
        {
            Game.RecordHoles();
            Game.Fresh();
            Assert.Contains("Verification is ON.", Game.Run("seedVerify on"));
            // The five matches are: hole 1 spawn, pickup and swing, then hole 2 spawn and pickup.
            // The final swing comes after "seedVerify off", so it is not counted, and the totals
            // read 5 match.
            string output = Game.Run("matchSeed 13572468", "start", "wait 3.1", "pickup", "swing", "next", "pickup", "seedVerify off", "swing");

            string[] verified = output.Split('\n').Where(line => line.StartsWith("[Verify] MATCH")).ToArray();
            Assert.Equal(5, verified.Length);
            Assert.Contains("hole 1 spawn", verified[0]);
            Assert.Contains("hole 1 overcharged swing #1", verified[2]);
            Assert.Contains("hole 2 pickup #1", verified[4]);
            Assert.Contains("[totals: 5 match, 0 mismatch]", verified[4]);
            Assert.DoesNotContain("MISMATCH", output);
            // "seedVerify" with no argument reports the current state.
            Assert.Contains("Verification is OFF.", Game.Run("seedVerify"));
        }

        [Fact]
        public void TheApiSetsGetsClearsAndSearches()
        {
            Game.Fresh();
            // Lower-case hex is stored in upper case, and after clearing, GetNextSeed returns
            // null.
            Assert.Contains("[api] Next match seed set to 0000BEEF.", Game.Run("api SetNextSeed 0000beef"));
            Assert.Contains("[api] 0000BEEF", Game.Run("api GetNextSeed"));
            Assert.Contains("[api] Next match will use a random seed.", Game.Run("api ClearNextSeed"));
            Assert.Contains("[api] null", Game.Run("api GetNextSeed"));

            // IsSearchRunning is true straight after StartSearch, so the search runs while
            // commands continue. AwaitSearch waits for it to end.
            Assert.Contains("Searching 100000 seeds", Game.Run("api StartSearch 1CoBo 2 100000"));
            Assert.Contains("[api] True", Game.Run("api IsSearchRunning"));
            Game.AwaitSearch();
            Assert.Contains("[api] False", Game.Run("api IsSearchRunning"));
            Assert.Contains("[api] Finished after", Game.Run("api GetSearchStatus"));
            // Two seeds and two descriptions come back, matching the 2 given to StartSearch, and
            // each description contains the route's items.
            Assert.Equal(2, Game.Lines(Game.Run("api GetLastResultSeeds"), "[api] 0").Length);
            Assert.Equal(2, Game.Lines(Game.Run("api GetLastResultDescriptions"), "CoBo").Length);
        }
    }
}
