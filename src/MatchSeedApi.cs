/*
 * Gives other mods plain static calls into the seed session and the seed search. Each call is
 * handed to SeedSession, SeedConsoleCommand or SeedSearch, and seeds are converted to hex with
 * SeedCodec. The setters return the same text a player sees from the console, so callers can show
 * it as is. A caller starts a search, polls IsSearchRunning or GetSearchStatus, then reads the two
 * result arrays.
 */
using System;

namespace MatchSeed
{
    /// <summary>
    /// The seed mod's integration surface for other mods. Seeds are passed
    /// and returned as hex strings.
    /// </summary>
    public static class MatchSeedApi
    {
        /// <summary>
        /// The version of this surface.
        /// </summary>
        public const int API_VERSION = 1;

        /// <summary>Smallest result limit a search is started with.</summary>
        private const int MIN_RESULTS = 1;

        /// <summary>
        /// The seed the running match was set up with, as hex, or null when
        /// there is none.
        /// </summary>
        public static string GetActiveSeed()
        {
            // A seed of 0 still formats as hex; null comes back only when no value is set.
            return SeedSession.ActiveSeed.HasValue
                ? SeedCodec.Format(SeedSession.ActiveSeed.Value)
                : null;
        }

        /// <summary>
        /// The seed the next match will be set up with, as hex, or null
        /// when each match gets a fresh random seed.
        /// </summary>
        public static string GetNextSeed()
        {
            // The next seed is read once into a local, so the check and the value come from the
            // same call.
            var nextSeed = SeedSession.GetNextSeed();
            return nextSeed.HasValue ? SeedCodec.Format(nextSeed.Value) : null;
        }

        /// <summary>
        /// Fixes the seed for upcoming matches, as the console command's
        /// set form does, and returns the same messages.
        /// </summary>
        public static string SetNextSeed(string text)
        {
            return SeedConsoleCommand.SetValue(text);
        }

        /// <summary>
        /// Returns to drawing a fresh random seed for each match (the
        /// console command's random form), with the same messages.
        /// </summary>
        public static string ClearNextSeed()
        {
            return SeedConsoleCommand.SetRandom();
        }

        /// <summary>
        /// Starts a background search for seeds matching route. Result
        /// limits below one are lifted to one. Returns a status message.
        /// </summary>
        public static string StartSearch(string route, int maxResults, long seedCount)
        {
            // The limit is clamped, so 0 or -5 becomes 1 while 20 stays 20. seedCount is passed
            // through unchanged, and the last argument is always an empty string.
            return SeedSearch.TryStart(route, Math.Max(MIN_RESULTS, maxResults), seedCount, string.Empty);
        }

        /// <summary>
        /// Cancels a running search.
        /// </summary>
        public static void CancelSearch()
        {
            // This returns nothing, so callers check IsSearchRunning afterwards to learn the
            // outcome.
            SeedSearch.TryCancel();
        }

        /// <summary>
        /// Whether a search is running right now.
        /// </summary>
        public static bool IsSearchRunning()
        {
            return SeedSearch.IsRunning;
        }

        /// <summary>
        /// The one-line search status.
        /// </summary>
        public static string GetSearchStatus()
        {
            return SeedSearch.GetStatusLine();
        }

        /// <summary>
        /// Matching seeds from the latest search, as hex.
        /// </summary>
        public static string[] GetLastResultSeeds()
        {
            return SeedSearch.GetLastResultSeeds();
        }

        /// <summary>
        /// Descriptions of the latest search's results, one per
        /// GetLastResultSeeds entry.
        /// </summary>
        public static string[] GetLastResultDescriptions()
        {
            return SeedSearch.GetLastResultDescriptions();
        }
    }
}
