/*
 * Classifies the seed console command's argument: blank or whitespace shows the seed, the word
 * random in any letter case picks random, and anything else sets it.
 */
using System;

namespace MatchSeed
{
    internal static class SeedCommandParser
    {
        internal const string RANDOM_KEYWORD = "random";

        internal static SeedCommandKind ParseArgument(string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                return SeedCommandKind.Show;
            }

            return argument.Trim().Equals(RANDOM_KEYWORD, StringComparison.OrdinalIgnoreCase)
                ? SeedCommandKind.SetRandom
                : SeedCommandKind.SetValue;
        }
    }
}
