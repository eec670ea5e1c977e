/*
 * Splits the seed range into fixed-size chunks that callers claim one at a time through an atomic
 * counter, so worker threads, Step and RunToCompletion all share one claim loop. A seed matches
 * when every constrained hole passes HoleModel.Satisfies. Matches are stored under a lock as
 * offsets from firstSeed. Reaching maxResults raises a stop flag that ends new claims, but chunks
 * already claimed still finish. Each scanning thread gets its own IRandomSource from the factory,
 * because the model reseeds it on every check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace MatchSeed
{
    // Scans a seed range in chunks for seeds that satisfy every constrained hole of a route,
    // either on worker threads or stepped within a time budget.
    internal sealed class SearchJob
    {
        private const int CHUNK_SIZE = 8192;

        private readonly HoleWish[] holes;
        private readonly IHoleModel model;
        private readonly Func<IRandomSource> randomFactory;
        private readonly uint firstSeed;
        private readonly long seedCount;
        private readonly int maxResults;
        private readonly long chunkCount;

        private long nextChunk;
        private long chunksFinished;
        private int activeWorkers;
        private volatile bool isStopRequested;
        private volatile bool wasCancelled;
        private volatile bool areWorkersStarted;
        private IRandomSource steppedRandom;

        private readonly List<long> matchOffsets = new List<long>();
        private readonly object resultsLock = new object();

        internal SearchJob(RouteSpec spec, IHoleModel model, Func<IRandomSource> randomFactory, uint firstSeed, long seedCount, int maxResults)
        {
            // The hardest holes first, so most seeds fail on their first check.
            holes = spec.Holes.Where(hole => hole.IsConstrained).OrderByDescending(Difficulty).ToArray();
            this.model = model;
            this.randomFactory = randomFactory;
            this.firstSeed = firstSeed;
            this.seedCount = seedCount;
            // A maxResults of zero or less acts as one.
            this.maxResults = Math.Max(1, maxResults);
            // Ceiling division: 20000 seeds give (20000 + 8191) / 8192 = 3 chunks, and the last
            // chunk holds 3616 seeds.
            chunkCount = (seedCount + CHUNK_SIZE - 1) / CHUNK_SIZE;
        }

        internal long Scanned
        {
            // Counts finished chunks, which need not form a contiguous prefix, and caps the total
            // at seedCount so the short last chunk does not overshoot.
            get { return Math.Min(seedCount, Interlocked.Read(ref chunksFinished) * CHUNK_SIZE); }
        }

        internal long SeedCount
        {
            get { return seedCount; }
        }

        internal bool WasCancelled
        {
            get { return wasCancelled; }
        }

        internal bool IsDone
        {
            get
            {
                // Workers are counted before this flag is set, so once the flag is seen the count
                // cannot read zero before any worker has run.
                if (areWorkersStarted)
                {
                    return Volatile.Read(ref activeWorkers) == 0;
                }

                // Without threads, the job is done once a stop is requested or Step has claimed
                // every chunk.
                return isStopRequested || Interlocked.Read(ref nextChunk) >= chunkCount;
            }
        }

        /// <summary>
        /// More than maxResults matches can be recorded while claimed chunks finish. Sorting by
        /// offset and taking maxResults keeps the recorded ones nearest firstSeed.
        /// </summary>
        internal List<uint> GetResults()
        {
            lock (resultsLock)
            {
                return matchOffsets
                    .OrderBy(offset => offset)
                    .Take(maxResults)
                    .Select(offset => firstSeed + (uint)offset)
                    .ToList();
            }
        }

        /// <summary>
        /// Only blocks new claims; chunks already being scanned run to their end.
        /// </summary>
        internal void Cancel()
        {
            wasCancelled = true;
            isStopRequested = true;
        }

        internal void StartThreads(int threadCount)
        {
            int count = Math.Max(1, threadCount);
            // Each worker decrements this once in finally, even if its scan throws.
            Interlocked.Add(ref activeWorkers, count);
            areWorkersStarted = true;

            for (int index = 0; index < count; index++)
            {
                var thread = new Thread(RunWorker)
                {
                    IsBackground = true,
                    Name = "MatchSeed search"
                };
                thread.Start();
            }
        }

        internal void Step(int budgetMilliseconds)
        {
            steppedRandom = steppedRandom ?? randomFactory();
            Stopwatch watch = Stopwatch.StartNew();
            long chunk;

            // The budget is checked after each chunk, so a step scans at least one chunk when any
            // is left and can overrun by up to one chunk. The random source carries over between
            // steps.
            while (TryClaimChunk(out chunk))
            {
                ScanChunk(chunk, steppedRandom);

                if (watch.ElapsedMilliseconds >= budgetMilliseconds)
                {
                    break;
                }
            }
        }

        internal List<uint> RunToCompletion()
        {
            IRandomSource random = randomFactory();
            long chunk;

            while (TryClaimChunk(out chunk))
            {
                ScanChunk(chunk, random);
            }

            return GetResults();
        }

        private void RunWorker()
        {
            try
            {
                IRandomSource random = randomFactory();
                long chunk;

                while (TryClaimChunk(out chunk))
                {
                    ScanChunk(chunk, random);
                }
            }
            finally
            {
                Interlocked.Decrement(ref activeWorkers);
            }
        }

        private bool TryClaimChunk(out long chunk)
        {
            chunk = -1;

            if (isStopRequested)
            {
                return false;
            }

            // Increment hands each caller a distinct index. After the last chunk the counter keeps
            // rising past chunkCount, and every later claim fails.
            long claimed = Interlocked.Increment(ref nextChunk) - 1;

            if (claimed >= chunkCount)
            {
                return false;
            }

            chunk = claimed;
            return true;
        }

        private void ScanChunk(long chunk, IRandomSource random)
        {
            long start = chunk * CHUNK_SIZE;
            long end = Math.Min(seedCount, start + CHUNK_SIZE);

            for (long offset = start; offset < end; offset++)
            {
                // Adding the offset wraps past 0xFFFFFFFF, so firstSeed 0xFFFFFFF0 with offset
                // 0x20 gives seed 0x10.
                uint seed = firstSeed + (uint)offset;

                if (SatisfiesAll(seed, random))
                {
                    RecordMatch(offset);
                }
            }

            // Counted only once the whole chunk is done, which is what Scanned reports.
            Interlocked.Increment(ref chunksFinished);
        }

        private bool SatisfiesAll(uint seed, IRandomSource random)
        {
            foreach (HoleWish hole in holes)
            {
                if (!model.Satisfies(seed, hole, random))
                {
                    return false;
                }
            }

            return true;
        }

        private void RecordMatch(long offset)
        {
            lock (resultsLock)
            {
                matchOffsets.Add(offset);

                // Other threads can still add matches from chunks they already hold after this
                // flag is set.
                if (matchOffsets.Count >= maxResults)
                {
                    isStopRequested = true;
                }
            }
        }

        /// <summary>
        /// The side and each named item score 1, a Left or Right spin scores 1 and a Zero spin
        /// scores 8. So 2RCoBo/Z scores 1 + 2 + 8 = 11.
        /// </summary>
        private static int Difficulty(HoleWish hole)
        {
            int difficulty = hole.Side == null ? 0 : 1;
            difficulty += hole.Items.Count(item => item != null);
            difficulty += hole.Spins.Sum(spin => spin == SpinWish.Zero ? 8 : (spin == SpinWish.Any ? 0 : 1));
            return difficulty;
        }
    }
}
