/*
 * A seeded match in the stand-in game: its draws, the seed lock, the chat announcement, the HUD
 * and the roll log.
 */
using System.Linq;
using Xunit;

namespace MatchSeed.Tests
{
    /// <summary>
    /// Each test opens with Game.Play or Game.Fresh, so a seed, lock or setting left by an earlier
    /// test does not leak into its checks.
    /// </summary>
    public class MatchTests
    {
        /// <summary>
        /// Seven commands over two holes: rolls on the first hole, "next" to move on, rolls on the
        /// second, then back to the lobby.
        /// </summary>
        private static readonly string[] Holes = { "pickup", "pickup", "swing", "next", "pickup", "swing", "lobby" };

        [Fact]
        public void ASeedReproducesItsMatchAndAnotherSeedDoesNot()
        {
            // Only lines tagged "[host]" are kept, in order, so array equality compares the same
            // draws in the same sequence.
            string[] first = Game.Lines(Game.Play("1234ABCD", Holes), "[host]");
            string[] again = Game.Lines(Game.Play("1234ABCD", Holes), "[host]");
            string[] other = Game.Lines(Game.Play("1234ABCE", Holes), "[host]");

            // A fixed length guards the comparisons below: two empty arrays would also count as
            // equal.
            Assert.Equal(7, first.Length);
            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void TheLockIsReleasedOnTheReturnAndWhenHostingStops()
        {
            // Three "next" steps play out the match, and the return to the driving range must
            // release the lock taken at the start.
            string returned = Game.Play("1234ABCD", "next", "next", "next");
            Assert.Contains("Match seed locked: 1234ABCD", returned);
            Assert.Contains("Back in the driving range.", returned);
            Assert.Contains("Match seed released: 1234ABCD", returned);

            // This match never returns, so nothing is released until the explicit "stop" that
            // follows.
            Assert.DoesNotContain("released", Game.Play("1234ABCD"));
            Assert.Contains("Match seed released: 1234ABCD", Game.Run("stop"));
        }

        [Fact]
        public void TheSeedIsAnnouncedOnceAHoleOnlyWhenChosen()
        {
            // Each hole gets a short wait for the announcement, so two holes should give exactly
            // two chat lines.
            string chosen = Game.Play("1234ABCD", "wait 0.2", "next", "wait 0.2", "lobby");
            Assert.Equal(2, Game.Lines(chosen, "[chat] This match is seeded using seed 1234ABCD").Length);

            // A match without a chosen seed still locks one, but nothing is said in chat.
            string random = Game.Play(string.Empty, "wait 0.2", "lobby");
            Assert.Contains("Match seed locked: ", random);
            Assert.DoesNotContain("[chat]", random);
        }

        [Fact]
        public void TheHudShowsTheNextSeedInTheRangeAndTheActiveOneInAMatch()
        {
            Game.Fresh();
            // The seed is set while in the range, so the HUD shows it as the next one, then as the
            // active one once the match starts.
            Assert.Contains("[screen] Next match seed: 0000BEEF", Game.Run("matchSeed 0000BEEF"));
            Assert.Contains("[screen] SEED: 0000BEEF", Game.Run("start", "wait 3.1"));
            Assert.Contains("[screen] Next match seed: 0000BEEF", Game.Run("lobby"));

            // With no chosen seed, nothing is shown on screen in the range or in the match.
            Assert.DoesNotContain("[screen]", Game.Play(string.Empty, "lobby"));
        }

        [Fact]
        public void RollsAreLoggedOnlyWithLogRollsOn()
        {
            // Play runs Fresh, which turns LogRolls off, so no roll lines are expected.
            Assert.DoesNotContain("hole=", Game.Play("1234ABCD", "pickup", "lobby"));

            Game.Fresh();
            // LogRolls is set after Fresh, which would otherwise reset it to false.
            Plugin.Settings.LogRolls.Value = true;
            string logged = Game.Run("matchSeed 1234ABCD", "start", "wait 3.1", "pickup", "lobby");
            // Turned off again before the asserts, so it is off whatever they find.
            Plugin.Settings.LogRolls.Value = false;

            // One roll of each kind on the first hole, index 0, is expected: wind, the picked-up
            // item, the layout seed and the Tees scope.
            foreach (string line in new[] { "wind hole=0 speed=", "item hole=0 player=0 item=", "layout seed hole=0 -> ", "scope Tees hole=0 sub=0 -> " })
            {
                Assert.Contains(line, logged);
            }
        }
    }
}
