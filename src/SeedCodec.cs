/*
 * Converts between seeds and the text players type. Exactly eight hex digits parse as the seed
 * itself, and any other text is hashed so that a word can name a seed.
 */
using System;
using System.Globalization;
using System.Text;

namespace MatchSeed
{
    // Seeds as 8-digit hex; any other text is hashed into a seed (FNV-1a).
    internal static class SeedCodec
    {
        private const int HEX_SEED_LENGTH = 8;
        private const string HEX_FORMAT = "X8";
        private const uint FNV_OFFSET_BASIS = 2166136261u;
        private const uint FNV_PRIME = 16777619u;

        internal static string Format(uint seed)
        {
            // Always writes eight upper-case digits with leading zeros, which TryParse reads back
            // as the same seed.
            return seed.ToString(HEX_FORMAT, CultureInfo.InvariantCulture);
        }

        internal static bool TryParse(string input, out uint seed)
        {
            seed = 0;

            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            string text = input.Trim();
            // Only an eight-character hex string is read as a number; 1A, or any eight-letter word
            // that is not hex, is hashed instead. As a result TryParse fails only on empty or
            // blank input.
            bool isHex = text.Length == HEX_SEED_LENGTH
                && uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out seed);

            if (!isHex)
            {
                seed = HashWord(text);
            }

            return true;
        }

        internal static uint HashWord(string word)
        {
            // Lower-casing first makes the hash ignore case, so Apple and APPLE give the same
            // seed.
            byte[] bytes = Encoding.UTF8.GetBytes(word.ToLowerInvariant());
            uint hash = FNV_OFFSET_BASIS;

            foreach (byte value in bytes)
            {
                hash ^= value;
                hash *= FNV_PRIME;
            }

            return hash;
        }

        internal static uint CreateRandom()
        {
            // Takes the first four bytes of a new GUID as the seed.
            return BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
        }
    }
}
