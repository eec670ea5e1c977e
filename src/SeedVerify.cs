/*
 * Game postfixes call OnSpawnPicked, OnItemRolled and OnSpinRoll. Each gets a SearchContext from
 * TryGetContext, built once per seed, predicts with the shared Predictor, and logs a MATCH or
 * MISMATCH line. Per-hole counters number pickups and spins, so the nth event is compared with the
 * nth prediction, and spawns are compared once per hole. SeedSession calls OnMatchStart when a
 * seed locks, and the command calls it when turning verification on; it clears counters, totals
 * and the cached context.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchSeed {
	// Runtime check that the model's predictions match what the game actually produced: each predicted
	// decision is logged and compared with what the game rolled for it, so a wrong prediction is
	// visible while playing rather than only showing up as a failed search. Off by default; switch on
	// with 'seedVerify on'. It only runs on the server during a seeded match.
	internal static class SeedVerify {
		private const string TAG = "[Verify] ";
		private const int HOST_SLOT = 0;

		private static SearchContext context;
		private static uint contextSeed;
		/// <summary>
		/// Counts so far per zero-based hole index, read and advanced by NextCount.
		/// </summary>
		private static readonly Dictionary<int, int> PickupsByHole = new Dictionary<int, int>();
		private static readonly Dictionary<int, int> SpinsByHole = new Dictionary<int, int>();
		private static readonly HashSet<int> SpawnsCheckedByHole = new HashSet<int>();
		/// <summary>
		/// The mod's generator copy, the one seedSelfTest checks; a single instance is reused by
		/// every prediction.
		/// </summary>
		private static readonly UnityRandom Predictor = new UnityRandom();

		private static int matchCount;
		private static int mismatchCount;

		internal static bool IsEnabled { get; private set; }

		[CCommand("seedVerify", "Log predicted vs actual spawn side, item pickups and overcharge sidespin during a seeded match: seedVerify on|off")]
		private static void SeedVerifyCommand(string state = "") {
			// Null, spacing and case are ignored; anything but on or off only reports the current
			// state.
			string normalised = (state ?? string.Empty).Trim().ToLowerInvariant();
			if (normalised == "on") {
				// Refused while the generator copy is not trusted: its predictions would not be meaningful.
				if (!SeedSelfTest.EnsureChecked()) {
					Say("Cannot verify yet: the generator copy failed seedSelfTest, so predictions cannot be computed safely during a match.");
					return;
				}
				IsEnabled = true;
				// Turning on clears counts left from any earlier session, so numbering starts at
				// the next event.
				OnMatchStart();
			} else if (normalised == "off") {
				IsEnabled = false;
			}
			Say("Verification is " + (IsEnabled ? "ON" : "OFF") + ". Start a match with a seed (matchSeed <seed>) and watch the log for [Verify] lines.");
		}

		internal static void OnMatchStart() {
			PickupsByHole.Clear();
			SpinsByHole.Clear();
			SpawnsCheckedByHole.Clear();
			context = null;
			matchCount = 0;
			mismatchCount = 0;
		}

		// Logged rather than only counted, so both directions show: a spawn that lands where the seed says is reassurance as much as
		// a mismatch is evidence, and a tally at the end could not tell which one was happening when.
		internal static void OnSpawnPicked(TeeingSpot spot) {
			if (!TryGetContext(out SearchContext ready, out uint seed, out int hole)) return;
			// HashSet.Add returns false for a hole already checked, so only the first spawn pick
			// per hole is compared; a null spot is skipped before its hole is marked.
			if (spot == null || !SpawnsCheckedByHole.Add(hole)) return;

			int predicted = ready.Model.PredictPlatformIndex(seed, hole, Predictor);
			int actual = GetActiveIndex(spot.teeingPlatform);
			string actualSide = ready.Model.GetSideLabel(hole, actual);
			string predictedSide = ready.Model.GetSideLabel(hole, predicted);
			// A negative prediction never counts as a match, even when GetActiveIndex also returns
			// -1.
			Record(predicted >= 0 && predicted == actual, $"hole {hole + 1} spawn: predicted {predictedSide ?? "?"} (platform #{predicted}), actual {actualSide ?? "?"} (platform #{actual}, {spot.teeingPlatform?.name})");
		}

		internal static void OnItemRolled(PlayerInfo player, string item) {
			if (!TryGetContext(out SearchContext ready, out uint seed, out int hole)) return;
			if (ScopePatcher.GetPlayerSlot(player) != HOST_SLOT) return; // the host is the only replayable slot
			// count is the number of earlier host pickups on this hole; predicting count+1 items
			// and taking Items[count] compares, for example, the third pickup (count 2) with the
			// third predicted item.
			int count = NextCount(PickupsByHole, hole);
			string predicted = ready.Model.Predict(seed, hole, count + 1, 0, Predictor).Items[count];
			Record(predicted == item, $"hole {hole + 1} pickup #{count + 1}: predicted {ItemCodes.CodeFor(predicted)}, actual {ItemCodes.CodeFor(item)}");
		}

		internal static void OnSpinRoll(float roll) {
			if (!TryGetContext(out _, out uint seed, out int hole)) return;
			int count = NextCount(SpinsByHole, hole);
			// The same last-of-count+1 scheme as pickups; spins are not filtered by player, so
			// every roll reaching this advances the counter.
			float predicted = SpinRule.Draw(Predictor, seed, hole, count + 1)[count];
			SpinWish labelled = SpinRule.Describe(roll, Plugin.Settings.SpinZeroThreshold.Value);
			// An exact float comparison: the prediction must reproduce the roll with no tolerance.
			Record(predicted == roll, $"hole {hole + 1} overcharged swing #{count + 1}: predicted roll {predicted:+0.0000;-0.0000}, actual {roll:+0.0000;-0.0000} (expected to curve: {labelled}; watch which way the ball really curves)");
		}

		private static bool TryGetContext(out SearchContext ready, out uint seed, out int hole) {
			ready = null;
			seed = 0u;
			// Read before the checks so the out value is set on every return path.
			hole = CourseManager.CurrentHoleCourseIndex;
			if (!IsEnabled || !SeedSession.IsSeeding || SeedSession.IsInLobby || hole < 0) return false;

			seed = SeedSession.ActiveSeed.Value;
			// Rebuilt only when the seed changes or OnMatchStart has cleared it.
			if (context == null || contextSeed != seed) {
				if (!SearchContext.TryBuild(out context, out string failure)) {
					Say($"Cannot verify: {failure}");
					// A build failure switches verification off, so the message appears once
					// rather than on every event.
					IsEnabled = false;
					return false;
				}
				contextSeed = seed;
			}
			ready = context;
			// Holes the model does not cover are skipped.
			return hole < ready.Model.HoleCount;
		}

		private static int GetActiveIndex(GolfTeeingPlatform platform) {
			if (!GolfTeeManager.HasInstance || platform == null) return -1;
			// The index counts active platforms only; IndexOf gives -1 when the platform is not
			// among them.
			var active = GolfTeeManager.Instance.allTeeingPlaforms.Where(candidate => candidate.IsActive).ToList();
			return active.IndexOf(platform);
		}

		/// <summary>
		/// Returns the count before this event and stores it plus one; a hole not yet seen starts
		/// at 0.
		/// </summary>
		private static int NextCount(Dictionary<int, int> counts, int hole) {
			counts.TryGetValue(hole, out int current);
			counts[hole] = current + 1;
			return current;
		}

		private static void Record(bool isMatch, string message) {
			if (isMatch) matchCount++; else mismatchCount++;
			// Totals cover all three kinds since the last OnMatchStart.
			Say($"{(isMatch ? "MATCH   " : "MISMATCH")} {message}  [totals: {matchCount} match, {mismatchCount} mismatch]");
		}

		private static void Say(string message) {
			Plugin.Log.LogInfo($"{TAG}{message}");
			UnityEngine.Debug.Log($"{TAG}{message}");
		}
	}
}
