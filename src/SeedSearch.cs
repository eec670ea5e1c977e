/*
 * Owns at most one seed search at a time, plus the seedPredict command. TryStart checks the route,
 * builds a SearchContext and runs the generator self-test. It then starts a SearchJob with
 * UnityRandom on worker threads or, when the self-test fails, with RealUnityRandom stepped from
 * Pump on the main thread. The current field holds the run until Pump sees that the job is done;
 * Report then prints the matching seeds with per-hole predictions and stores them. Pump must be
 * called every frame for results, progress and the main-thread fallback to advance. Code here that
 * drives the real generator saves Random.state around it and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace MatchSeed
{
    // Console commands: search for seeds that give a route, and predict what a seed gives on the
    // current hole list. Searches run on background threads, or in small slices on the main
    // thread when the generator self-test fails.
    internal static class SeedSearch
    {
        // Console defaults and limits.
        private const int DEFAULT_MAX_RESULTS = 5;
        private const long DEFAULT_SEED_COUNT = 20_000_000L;
        private const int DEFAULT_PREDICT_PICKUPS = 6;
        private const int DEFAULT_PREDICT_SPINS = 2;
        /// <summary>
        /// Upper limits applied with Clamp in seedPredict; larger requests are cut down rather than
        /// rejected, e.g. 50 pickups become 32.
        /// </summary>
        private const int MAX_PREDICT_PICKUPS = 32;
        private const int MAX_PREDICT_SPINS = 8;

        // How often a console print goes out while a search runs (unity thread).
        private const float PROGRESS_INTERVAL_SECONDS = 5f;

        // Main-thread fallback step budget per pump tick; the console keeps responding between.
        private const int STEP_BUDGET_MILLISECONDS = 6;

        // 'seedPredict' hole list keyword for all holes (a number names one hole).
        private const string ALL_HOLES = "all";

        // Results of the newest search (ordered as in the search), read by the result getters.
        // Stay empty when a search finished without matches.
        private static string[] lastResultSeeds = new string[0];

        /// <summary>
        /// Parallel to lastResultSeeds: entry i describes seed i. Both arrays are replaced as a
        /// whole and never edited in place.
        /// </summary>
        private static string[] lastResultDescriptions = new string[0];

        // The running search, or null. Pump retires it when its Job reports done.
        private static RunningSearch current;

        // End line printed for the last finished search (unity thread); null until one ends.
        private static string lastSummary;

        [CCommand("seedSearch",
            "Find seeds for a route: seedSearch <route> [maxResults] [seedCount] [startSeed]. Route per hole: <hole #><spawn side L/R><items, e.g. BoCoCoBo or Rd></spin Z/L/R>, comma-separated, e.g. 1LBoCoCoBo,2RCoBo/Z. Leave out what does not matter.",
            false, false)]
        private static void SeedSearchCommand(
            string route = "",
            int maxResults = DEFAULT_MAX_RESULTS,
            long seedCount = DEFAULT_SEED_COUNT,
            string startSeed = "")
        {
            // Only a failure is replied to here; on success TryStart has already printed the start
            // line.
            string error = TryStart(route, maxResults, seedCount, startSeed);
            if (error != null)
            {
                Reply(error);
            }
        }

        // Parses and starts a background search over a seed range for a route, or returns the reason.
        internal static string TryStart(string route, int maxResults, long seedCount, string startSeed)
        {
            // A finished job that Pump has not yet retired does not block a new start; the new
            // search replaces current.
            if (current != null && !current.Job.IsDone)
            {
                return "A search is already running. Wait for it or run seedSearchCancel.";
            }

            if (!TryPrepare(route, startSeed, out RouteSpec spec, out SearchContext context, out uint firstSeed, out string error))
            {
                return error;
            }

            // The previous results and summary are cleared only after the new search has passed
            // all checks, so a rejected command keeps the last results readable.
            lastSummary = null;
            lastResultSeeds = new string[0];
            lastResultDescriptions = new string[0];
            // True selects UnityRandom on worker threads; false selects RealUnityRandom, which
            // Pump steps on the main thread.
            bool threaded = SeedSelfTest.EnsureChecked();
            // A factory rather than a single instance, so the job can create its own generators.
            Func<IRandomSource> createRandom = threaded
                ? new Func<IRandomSource>(() => new UnityRandom())
                : new Func<IRandomSource>(() => new RealUnityRandom());
            // seedCount is raised to at least 1 before it reaches the job, e.g. 0 or -5 becomes 1.
            var job = new SearchJob(spec, context.Model, createRandom, firstSeed, Math.Max(1L, seedCount), maxResults);
            if (threaded)
            {
                // Only the threaded mode starts workers; the other mode advances only through
                // Pump's StepOnMainThread.
                job.StartThreads(Plugin.Settings.SearchThreads.Value);
            }

            current = new RunningSearch
            {
                Job = job, Context = context, Route = spec, RouteText = route, IsThreaded = threaded,
                Timer = Stopwatch.StartNew(), NextProgressTime = Time.realtimeSinceStartup + PROGRESS_INTERVAL_SECONDS,
            };
            // Announces the job's SeedCount, the clamped count the job was built with, not the
            // typed one.
            AnnounceStart(current, job.SeedCount);
            return null;
        }

        // Console command: cancels the running search.
        [CCommand("seedSearchCancel", "Stop the running seed search", false, false)]
        private static void SeedSearchCancelCommand()
        {
            Reply(TryCancel());
        }

        // Cancels the running search; the Pump summary reports it. Returns the reply line.
        internal static string TryCancel()
        {
            if (current == null || current.Job.IsDone)
            {
                return "No search is running.";
            }

            // Cancel only requests the stop; current stays set until Pump sees the job done and
            // prints the Cancelled summary.
            current.Job.Cancel();
            return "Cancelling the search...";
        }

        // True while a search has not been retired yet.
        internal static bool IsRunning => current != null;

        // The running search's progress text, or the last finished search's end line.
        internal static string GetStatusLine()
        {
            // While a search runs, its progress is returned; after Pump retires it, the stored
            // summary is returned, which is null before any search has finished.
            return current != null ? BuildProgressText(current) : lastSummary;
        }

        // Seeds and descriptions of the newest search's matches (empty when none).
        internal static string[] GetLastResultSeeds() => lastResultSeeds;

        internal static string[] GetLastResultDescriptions() => lastResultDescriptions;

        [CCommand("seedPredict",
            "Show what a seed gives on the current hole list: seedPredict <seed> [holes: all or e.g. 1,3] [pickups] [spins]",
            false, false)]
        private static void SeedPredictCommand(
            string seed = "",
            string holes = ALL_HOLES,
            int pickups = DEFAULT_PREDICT_PICKUPS,
            int spins = DEFAULT_PREDICT_SPINS)
        {
            // The seed is parsed before the lobby checks, so a missing seed is reported even
            // outside the lobby.
            if (!SeedCodec.TryParse(seed, out uint value))
            {
                Reply("Seed was empty. Use 'seedPredict <seed> [holes] [pickups] [spins]'.");
                return;
            }

            if (!SearchContext.TryBuild(out SearchContext context, out string error))
            {
                Reply(error);
                return;
            }

            // Clamped rather than rejected: negative counts become zero, and zero spins also drops
            // the spin text below.
            pickups = Mathf.Clamp(pickups, 0, MAX_PREDICT_PICKUPS);
            spins = Mathf.Clamp(spins, 0, MAX_PREDICT_SPINS);

            // Indexes are checked against the model's hole count before DescribeSeed uses them to
            // index HoleNames.
            if (!TryParseHoles(holes, context.Model.HoleCount, out List<int> holeIndexes))
            {
                Reply($"Holes must be '{ALL_HOLES}' or hole numbers 1-{context.Model.HoleCount}, e.g. 1,3.");
                return;
            }

            Reply($"Seed {SeedCodec.Format(value)}{ExactnessNote(context)}");
            foreach (string line in DescribeSeed(context, value, holeIndexes, pickups, spins))
            {
                Debug.Log("    " + line);
            }
        }

        // Retires a finished search and sporadically reports progress while one runs (unity
        // thread). Without worker threads (generator self-test mismatch) also steps the search
        // within a time budget, restoring the game's generator state after each step.
        internal static void Pump()
        {
            // Read into a local so that clearing current below does not affect the rest of this
            // call.
            var search = current;
            if (search == null)
            {
                return;
            }

            // Stepping comes before the done check, so a slice that finishes the job is reported
            // in the same frame.
            if (!search.IsThreaded && !search.Job.IsDone)
            {
                StepOnMainThread(search.Job);
            }

            if (search.Job.IsDone)
            {
                // Cleared before Report, so IsRunning and GetStatusLine already see the search as
                // finished; Report then sets lastSummary.
                current = null;
                search.Timer.Stop();
                Report(search);
            }
            else if (Time.realtimeSinceStartup >= search.NextProgressTime)
            {
                // The next print is scheduled from now rather than from the previous due time, so
                // a long stall gives one print, not a burst.
                search.NextProgressTime = Time.realtimeSinceStartup + PROGRESS_INTERVAL_SECONDS;
                Reply(BuildProgressText(search));
            }
        }

        // "Searching... N%" text (percent of the seed range scanned, not of matches found).
        private static string BuildProgressText(RunningSearch search)
        {
            // Multiplying by 100.0 first makes the division floating point, e.g. 5,000,000 of
            // 20,000,000 seeds scanned shows 25%.
            double percent = 100.0 * search.Job.Scanned / search.Job.SeedCount;
            return $"Searching... {percent:0}% ({search.Job.Scanned} of {search.Job.SeedCount} seeds), "
                + $"{search.Job.GetResults().Count} match(es) so far.";
        }

        // Steps the search on the main thread, restoring the game's generator state afterwards.
        private static void StepOnMainThread(SearchJob job)
        {
            // The step may move the shared generator, so its state is saved and put back in
            // finally, even if Step throws, which leaves the game's next roll unchanged.
            Random.State saved = Random.state;
            try
            {
                job.Step(STEP_BUDGET_MILLISECONDS);
            }
            finally
            {
                Random.state = saved;
            }
        }

        // Parses and checks everything a search needs; fails with the reason.
        private static bool TryPrepare(string route, string startSeed, out RouteSpec spec,
            out SearchContext context, out uint firstSeed, out string error)
        {
            context = null;
            firstSeed = 0;
            if (!string.IsNullOrWhiteSpace(startSeed))
            {
                // An empty or whitespace start seed keeps the search starting at 0.
                SeedCodec.TryParse(startSeed, out firstSeed);
            }

            // Short-circuit order: route syntax first, then the lobby state, then whether the
            // route fits the model; error holds the first failure's message.
            return RouteSpec.TryParse(route, out spec, out error)
                && SearchContext.TryBuild(out context, out error)
                && context.Model.Validate(spec, out error);
        }

        // Start line: estimated odds, search mode (background threads / main thread fallback on
        // a failed generator self-test) and the rules preset.
        private static void AnnounceStart(RunningSearch search, long seedCount)
        {
            double bits = search.Context.Model.EstimateBits(search.Route);
            string mode = search.IsThreaded
                ? $"on {Plugin.Settings.SearchThreads.Value} background thread(s)"
                : "on the main thread in small slices (the built-in generator copy failed its self-test)";
            // bits is the estimated log2 of the odds, so 2^bits is shown as "1 seed in N", e.g. 10
            // bits prints 1024.
            Reply($"Searching {seedCount} seeds {mode} for {search.RouteText} - about 1 seed in {Math.Pow(2, bits):0} matches "
                + $"({search.Context.PresetName} rules, {search.Context.Model.HoleCount} holes). The game keeps running; "
                + "progress prints every few seconds. seedSearchCancel stops it."
                + ExactnessNote(search.Context));
        }

        // End summary and the matching seeds with what each gives.
        private static void Report(RunningSearch search)
        {
            List<uint> results = search.Job.GetResults();
            double seconds = search.Timer.Elapsed.TotalSeconds;
            string end = search.Job.WasCancelled ? "Cancelled" : "Finished";
            // Seconds come from the stopwatch that TryStart started and Pump stopped, so they
            // include frames where no search work was done.
            lastSummary = $"{end} after {seconds:0.0}s, {search.Job.Scanned} seeds tried: ";
            lastSummary += results.Count == 0
                ? "no match. Raise seedCount, start elsewhere with startSeed, or loosen the route."
                : $"{results.Count} match(es). Use 'matchSeed <seed>'.";
            Reply(lastSummary);
            lastResultSeeds = results.Select(seed => SeedCodec.Format(seed)).ToArray();
            // Descriptions are built on the main thread after the job has ended, with a new
            // generator for each seed.
            lastResultDescriptions = results.Select(seed => DescribeRoute(search, seed)).ToArray();
            for (int i = 0; i < lastResultSeeds.Length; i++)
            {
                Debug.Log($"    {lastResultSeeds[i]}  {lastResultDescriptions[i]}");
            }
        }

        // What a matching seed gives on each hole of the route.
        private static string DescribeRoute(RunningSearch search, uint seed)
        {
            IRandomSource random = CreateMainThreadRandom();
            Random.State saved = Random.state;
            try
            {
                // Each hole of the route is predicted with at least one pickup and as many spins
                // as the route asks for, e.g. a wish with no items and one spin predicts one
                // pickup and one spin.
                IEnumerable<string> parts = search.Route.Holes.Select(wish => search.Context.Model.Predict(
                    seed, wish.HoleIndex, Math.Max(wish.Items.Count, 1), wish.Spins.Count, random).Format());
                return string.Join("  ", parts);
            }
            finally
            {
                Random.state = saved;
            }
        }

        // 'seedPredict' lines: each hole's predicted items and spin rolls.
        private static IEnumerable<string> DescribeSeed(SearchContext context, uint seed, List<int> holeIndexes,
            int pickups, int spins)
        {
            // One generator serves every hole; the real generator's state is saved once and
            // restored after all holes, even if a prediction throws.
            IRandomSource random = CreateMainThreadRandom();
            Random.State saved = Random.state;
            var lines = new List<string>();
            try
            {
                foreach (int index in holeIndexes)
                {
                    HolePrediction prediction = context.Model.Predict(seed, index, pickups, spins, random);
                    // Rolls are printed with a sign and four decimals, e.g. 0.25 as +0.2500 and
                    // -0.1 as -0.1000.
                    string spinLine = spins > 0
                        ? "  spin " + string.Join(" ",
                            prediction.SpinRolls.Select(roll => roll.ToString("+0.0000;-0.0000")))
                        : string.Empty;
                    string noSpawnNote = context.Model.HasSpawnData(index)
                        ? string.Empty
                        : "  [spawn unknown: hole not recorded yet]";
                    // The prediction is left-aligned in 24 characters so that hole names line up
                    // across lines.
                    lines.Add($"{prediction.Format(),-24} {context.HoleNames[index]}{spinLine}{noSpawnNote}");
                }
            }
            finally
            {
                Random.state = saved;
            }

            return lines;
        }

        // The seed generator the calling thread predicts with (see RealUnityRandom).
        private static IRandomSource CreateMainThreadRandom() =>
            SeedSelfTest.EnsureChecked() ? new UnityRandom() : new RealUnityRandom();

        // Note appended when item predictions are only approximate under the current rules.
        private static string ExactnessNote(SearchContext context) =>
            context.AreItemsExact ? string.Empty
                : " Note: item predictions are approximate under these rules (item pools differ by box or distance behind the leader).";

        // Parses a 'seedPredict' hole list into zero-based model indexes (order kept, duplicates
        // kept - a duplicated hole is predicted twice).
        private static bool TryParseHoles(string text, int holeCount, out List<int> holeIndexes)
        {
            holeIndexes = new List<int>();
            // Empty text or "all" in any letter case selects every hole in order, e.g. 0, 1, 2 for
            // three holes.
            if (string.IsNullOrWhiteSpace(text)
                || string.Equals(text.Trim(), ALL_HOLES, StringComparison.OrdinalIgnoreCase))
            {
                holeIndexes.AddRange(Enumerable.Range(0, holeCount));
                return true;
            }

            const string Separators = ",;";
            // Commas and semicolons both separate entries; empty pieces such as the gap in "1,,3"
            // are dropped, and int.TryParse accepts surrounding spaces as in " 3".
            foreach (string part in text.Split(Separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                // One bad entry rejects the whole list, e.g. "1,9" fails on five holes.
                if (!int.TryParse(part, out int holeNumber) || holeNumber < 1 || holeNumber > holeCount)
                {
                    return false;
                }

                holeIndexes.Add(holeNumber - 1);
            }

            // A list of only separators, e.g. ",", gives no indexes and is rejected.
            return holeIndexes.Count > 0;
        }

        // Answers the console command and logs to BepInEx.
        private static void Reply(string message)
        {
            Debug.Log(Plugin.CONSOLE_PREFIX + message);
            Plugin.Log.LogInfo(Plugin.CONSOLE_PREFIX + message);
        }

        // One running search and the context its workers and printed results come from.
        private sealed class RunningSearch
        {
            /// <summary>
            /// Set together when the search starts; afterwards Pump and Report only read them,
            /// except NextProgressTime, which Pump moves forward.
            /// </summary>
            internal SearchJob Job;
            internal SearchContext Context;
            internal RouteSpec Route;

            // Route text exactly as typed.
            internal string RouteText;

            internal bool IsThreaded;
            internal Stopwatch Timer;

            // Next sporadic progress print (unity realtime).
            internal float NextProgressTime;
        }
    }
}
