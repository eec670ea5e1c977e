/*
 * Checks that UnityRandom, the mod's own copy of the engine generator, gives the same answers as
 * UnityEngine.Random. For five edge seeds and 400 derived seeds it seeds both generators and
 * compares the four state words after InitState. It then reseeds for each draw kind and compares
 * eight draws of Value, Range(0,n) and Range(-1f,1f), along with the state after every draw. The
 * real generator's state is saved before the run and restored after it. The outcome sets
 * IsEmulatorTrusted, which callers read through EnsureChecked, and the console command can rerun
 * the test and dump the game's results to JSON.
 */
using System;
using System.Collections.Generic;

namespace MatchSeed {
	// Asks the game's own UnityEngine.Random and MatchSeed's copy of it for the same answers over a set of seeds,
	// and reports any difference.
	internal static class SeedSelfTest {
		private const string DUMP_OPTION = "dump";
		// Written to BepInEx/config/MatchSeed/ for a player with a different OS or Unity version to send back.
		private const string GOLDEN_FILE = "unity_random_golden.json";
		private const int SEED_COUNT = 400;
		private const int DRAWS_PER_SEED = 8;
		private const int MAX_MISMATCHES_REPORTED = 5;
		/// <summary>
		/// Set by any finished run, whether from the command or automatic, so EnsureChecked never
		/// repeats the test.
		/// </summary>
		private static bool hasRun;
		/// <summary>
		/// False until a run finds no differences; a later failing command run turns it off again.
		/// </summary>
		internal static bool IsEmulatorTrusted { get; private set; }

		[CCommand("seedSelfTest", "Check MatchSeed's copy of Unity's random generator against the game's: seedSelfTest [dump]")]
		private static void SeedSelfTestCommand(string option = "") {
			// Any option other than "dump", with case ignored, runs the check without writing the
			// file.
			bool dump = string.Equals(option, DUMP_OPTION, StringComparison.OrdinalIgnoreCase);
			Run(announce: true, dump: dump);
		}

		// Runs the test once, the first time it is needed.
		internal static bool EnsureChecked() {
			if (!hasRun) Run(announce: false, dump: false);
			return IsEmulatorTrusted;
		}

		private static void Run(bool announce, bool dump) {
			// The real generator's calls are read back from the global UnityEngine.Random.state,
			// so the test moves the game's own stream; the finally block puts it back even if a
			// comparison throws.
			var saved = UnityEngine.Random.state;
			var mismatches = new List<string>();
			var golden = new List<GoldenEntry>();

			try {
				foreach (int seed in GetTestSeeds()) golden.Add(CompareSeed(seed, mismatches));
			} finally {
				UnityEngine.Random.state = saved;
			}

			// Recorded before the dump, so a failure while writing the file still leaves the
			// result set.
			hasRun = true;
			IsEmulatorTrusted = mismatches.Count == 0;
			Report(mismatches, announce);

			if (dump) WriteGolden(golden);
		}

		/// <summary>
		/// Upper bounds are exclusive, so these exercise Range(0,2), Range(0,4) and Range(0,7).
		/// </summary>
		private static readonly int[] IntRangeUpperBounds = new[] { 2, 4, 7 };

		// Edge seeds first, then seeds derived through StreamKey.Derive.
		private static IEnumerable<int> GetTestSeeds() {
			yield return 0;
			yield return 1;
			yield return -1;
			yield return int.MaxValue;
			yield return int.MinValue;

			// Each derived seed uses i as base seed, hole and second index.
			for (int i = 0; i < SEED_COUNT; i++) {
				yield return StreamKey.Derive(
					(uint)i,
					StreamId.Tees,
					i,
					i);
			}
		}

		// Returns the whole record for one seed, draws included, so a dump shows whether the state after
		// InitState or a later draw went wrong.
		private static GoldenEntry CompareSeed(int seed, List<string> mismatches) {
			var real = new RealUnityRandom();
			var emulated = new UnityRandom();
			var entry = new GoldenEntry { seed = seed };

			real.InitState(seed);
			entry.stateAfterInit = ReadRealState();

			emulated.InitState(seed);
			// Compared before any draw, so an InitState difference is reported apart from draw
			// differences.
			Compare(mismatches, $"state after InitState({seed})", entry.stateAfterInit, emulated.GetStateWords());

			// Each DrawAndCompare reseeds both generators, so every draw kind starts from the same
			// state whatever ran before it.
			entry.values = DrawAndCompare(seed, real, emulated, mismatches, "value", random => random.Value());

			foreach (int upperBound in IntRangeUpperBounds) {
				entry.rangeInt[$"0..{upperBound}"] = DrawAndCompare(
					seed,
					real,
					emulated,
					mismatches,
					$"Range(0,{upperBound})",
					random => random.RangeInt(0, upperBound));
			}

			entry.rangeFloat = DrawAndCompare(
				seed,
				real,
				emulated,
				mismatches,
				"Range(-1f,1f)",
				random => random.RangeFloat(-1f, 1f));

			return entry;
		}

		private static T[] DrawAndCompare<T>(
			int seed,
			RealUnityRandom real,
			UnityRandom emulated,
			List<string> mismatches,
			string what,
			Func<IRandomSource, T> draw) {
			// The dump keeps the game's values; slots after a break stay at their default.
			var drawn = new T[DRAWS_PER_SEED];
			real.InitState(seed);
			emulated.InitState(seed);

			for (int i = 0; i < DRAWS_PER_SEED; i++) {
				T expected = draw(real);
				// Taken before the emulated draw runs, so the snapshot belongs to the real draw
				// alone.
				int[] stateAfterReal = ReadRealState();
				T actual = draw(emulated);
				drawn[i] = expected;

				// Equals compares the values exactly, so floats get no tolerance.
				if (!Equals(expected, actual)) {
					// One reported divergence per draw kind: once the streams differ, the draws after it cannot agree.
					mismatches.Add($"seed {seed} {what} draw {i}: game {expected}, copy {actual}");
					break;
				}

				// A state difference is recorded without stopping the loop, and each later draw
				// that still agrees adds another state entry.
				Compare(mismatches, $"seed {seed} {what} state after draw {i}", stateAfterReal, emulated.GetStateWords());
			}

			return drawn;
		}

		/// <summary>
		/// Adds at most one line per call, printing both whole arrays at the first differing word;
		/// it walks expected's length, so actual must be at least as long.
		/// </summary>
		private static void Compare(List<string> mismatches, string what, int[] expected, int[] actual) {
			for (int i = 0; i < expected.Length; i++) {
				if (expected[i] == actual[i]) continue;
				mismatches.Add($"{what}: game [{string.Join(", ", expected)}], copy [{string.Join(", ", actual)}]");
				return;
			}
		}

		// Read through JsonUtility, so the four words come out as they actually are.
		private static int[] ReadRealState() {
			return UnityEngine.JsonUtility.FromJson<StateWords>(UnityEngine.JsonUtility.ToJson(UnityEngine.Random.state)).ToArray();
		}

		/// <summary>
		/// One seed's dump record, serialised with Newtonsoft.Json, which also handles the
		/// dictionary that JsonUtility cannot.
		/// </summary>
		[Serializable]
		private sealed class GoldenEntry {
			public int seed;
			public int[] stateAfterInit;
			public float[] values;
			/// <summary>
			/// CompareSeed keys it "0..2", "0..4" and "0..7", one array per upper bound.
			/// </summary>
			public Dictionary<string, int[]> rangeInt = new Dictionary<string, int[]>();
			public float[] rangeFloat;
		}

		// The four ints of UnityEngine.Random.State as JsonUtility writes them.
		[Serializable]
		private sealed class StateWords {
			public int s0;
			public int s1;
			public int s2;
			public int s3;

			internal int[] ToArray() => new[] { s0, s1, s2, s3 };
		}

		/// <summary>
		/// Always writes the summary and up to five differences to the plugin log; announce, which
		/// the command sets and the automatic run does not, echoes them to the Unity console.
		/// </summary>
		private static void Report(List<string> mismatches, bool announce) {
			string summary = mismatches.Count == 0
				? "PASS: MatchSeed's random generator copy matches the game's exactly. Searches run on background threads."
				: $"FAIL: {mismatches.Count} difference(s). Searches use the game's own generator on the main thread instead " +
				  $"(slower, but correct). Run 'seedSelfTest dump' and send BepInEx/config/MatchSeed/{GOLDEN_FILE} to the author.";

			Plugin.Log.LogInfo($"[{MyPluginInfo.PLUGIN_GUID}] Self test: {summary}");
			if (announce) UnityEngine.Debug.Log($"[{MyPluginInfo.PLUGIN_GUID}] Self test: {summary}");

			for (int i = 0; i < Math.Min(MAX_MISMATCHES_REPORTED, mismatches.Count); i++) {
				Plugin.Log.LogWarning($"[{MyPluginInfo.PLUGIN_GUID}] Self test difference: {mismatches[i]}");
				if (announce) UnityEngine.Debug.Log($"[{MyPluginInfo.PLUGIN_GUID}] {mismatches[i]}");
			}
		}

		/// <summary>
		/// Creates the folder if needed and overwrites any earlier file.
		/// </summary>
		private static void WriteGolden(List<GoldenEntry> golden) {
			string folder = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "MatchSeed");
			System.IO.Directory.CreateDirectory(folder);

			string path = System.IO.Path.Combine(folder, GOLDEN_FILE);
			System.IO.File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(golden, Newtonsoft.Json.Formatting.Indented));

			UnityEngine.Debug.Log($"[{MyPluginInfo.PLUGIN_GUID}] Wrote {path}");
		}
	}
}
