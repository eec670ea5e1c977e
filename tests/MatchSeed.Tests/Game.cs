/*
 * Runs the plugin as the host loads it: the first use boots the stand-in game and the plugin once
 * for the whole test run (Harmony patches are process-wide), from a clean BepInEx folder, and Run
 * feeds typed lines through the host and returns what they printed. Tests that share the game run
 * one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MatchSeed;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MatchSeed.Tests
{
    internal static class Game
    {
        internal static readonly string ConfigFolder = BepInEx.Paths.ConfigPath;
        private static bool holesRecorded;

        static Game()
        {
            string bepInEx = Path.GetDirectoryName(ConfigFolder);
            if (Directory.Exists(bepInEx))
            {
                Directory.Delete(bepInEx, true);
            }

            BootOutput = Capture(Program.Boot);
        }

        internal static string BootOutput { get; }

        internal static string HolesFolder => Path.Combine(ConfigFolder, "MatchSeed", "holes");

        internal static string Run(params string[] lines)
        {
            return Capture(() =>
            {
                foreach (string line in lines)
                {
                    Program.Execute(line);
                }
            });
        }

        // Hosting again in the driving range releases any seed lock and drops what earlier tests set.
        internal static void Fresh()
        {
            Run("stop", "host", "matchSeed random", "seedVerify off");
            Plugin.Settings.Seed.Value = string.Empty;
            Plugin.Settings.LogRolls.Value = false;
        }

        // Starts a match with the seed (empty for none) and waits out the countdown.
        internal static string Play(string seed, params string[] lines)
        {
            Fresh();
            string[] chosen = seed.Length > 0 ? new[] { "matchSeed " + seed } : new string[0];
            return Run(chosen.Concat(new[] { "start", "wait 3.1" }).Concat(lines).ToArray());
        }

        // Saves holes 1 to 3 once, so their spawn sides can be predicted.
        internal static void RecordHoles()
        {
            if (!holesRecorded)
            {
                Play(string.Empty, "seedDumpHole", "next", "seedDumpHole", "next", "seedDumpHole", "lobby");
                holesRecorded = true;
            }
        }

        // Pumps frames until the running search has finished or been cancelled.
        internal static string AwaitSearch()
        {
            string output = string.Empty;
            for (int tries = 0; tries < 120 && !Regex.IsMatch(output, "(Finished|Cancelled) after"); tries++)
            {
                output += Run("wait 0.25");
            }

            return output;
        }

        internal static string[] Lines(string output, string marker)
        {
            return output.Split('\n').Where(line => line.Contains(marker)).Select(line => line.Trim()).ToArray();
        }

        private static string Capture(Action action)
        {
            var writer = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }

            return writer.ToString();
        }
    }
}
