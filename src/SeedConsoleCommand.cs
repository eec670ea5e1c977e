/*
 * Parses the console argument with SeedCommandParser and routes it to one of three handlers, each
 * of which returns the reply text that gets logged with a "[MatchSeed]" prefix. The handlers only
 * read or change SeedSession's pending seed, so a seed that is set or cleared takes effect at the
 * next match start.
 */
using UnityEngine;

namespace MatchSeed
{
    // Console command: reports the active and next seeds, or queues a seed for the next match.
    internal static class SeedConsoleCommand
    {
        [CCommand("matchSeed", "Show or set the next match's seed: matchSeed [value|random]", false, false)]
        private static void MatchSeed(string value = "")
        {
            switch (SeedCommandParser.ParseArgument(value))
            {
                case SeedCommandKind.SetRandom: Debug.Log(Plugin.CONSOLE_PREFIX + SetRandom()); break;
                case SeedCommandKind.SetValue: Debug.Log(Plugin.CONSOLE_PREFIX + SetValue(value)); break;
                // Any other kind, including an empty argument, falls back to reporting the seeds.
                default: Debug.Log(Plugin.CONSOLE_PREFIX + Describe()); break;
            }
        }

        // Reporting with no argument: what is active now and what the next match will use.
        internal static string Describe()
        {
            string active = SeedSession.ActiveSeed.HasValue
                ? SeedCodec.Format(SeedSession.ActiveSeed.Value)
                : "none";
            uint? next = SeedSession.GetNextSeed();
            string nextText = next.HasValue ? SeedCodec.Format(next.Value) : "random";
            return $"Active: {active} | Next match: {nextText}";
        }

        // "matchSeed random": drops any queued seed. The config seed still applies, so the reply
        // says so when Seed is configured.
        internal static string SetRandom()
        {
            SeedSession.ClearPending();
            // A configured seed that does not parse is treated like no config seed, so the plain
            // random reply is given.
            if (SeedCodec.TryParse(Plugin.Settings.Seed.Value, out uint configured))
            {
                return $"Command seed cleared, but the config Seed ({SeedCodec.Format(configured)})"
                    + " still applies. Clear it in the config for random seeds.";
            }

            return "Next match will use a random seed.";
        }

        // Queues an explicit seed for the next match start.
        internal static string SetValue(string argument)
        {
            // Every parse failure gets this same reply, whatever the argument held.
            if (!SeedCodec.TryParse(argument, out uint seed))
            {
                return "Seed was empty. Use 'matchSeed <value>' or 'matchSeed random'.";
            }

            SeedSession.SetPending(seed);
            return $"Next match seed set to {SeedCodec.Format(seed)}. It applies when the next match starts.";
        }
    }
}
