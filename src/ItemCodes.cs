/*
 * Maps the item names used by the pool to the two-letter codes of route text and back again, with
 * ? standing for any item. Both lookups are built once from Table, so a new item needs only a new
 * row there.
 */
using System.Collections.Generic;

namespace MatchSeed
{
    // Two-letter codes for the items in route text.
    internal static class ItemCodes
    {
        internal const string ANY_SYMBOL = "?";

        /// <summary>
        /// Each code must be one upper-case letter, optionally followed by one lower-case letter,
        /// for TryParseItems to read it back.
        /// </summary>
        private static readonly (string Item, string Code)[] Table =
        {
            ("Coffee", "Co"),
            ("SpringBoots", "Bo"),
            ("DuelingPistol", "Dp"),
            ("ElephantGun", "Eg"),
            ("Airhorn", "Ai"),
            ("GolfCart", "Gc"),
            ("RocketLauncher", "Rl"),
            ("Landmine", "La"),
            ("Electromagnet", "El"),
            ("OrbitalLaser", "Ol"),
            ("RocketDriver", "Rd"),
            ("FreezeBomb", "Fb"),
            ("SmokeBomb", "Sb"),
            ("FlashCamera", "Fc"),
            ("Thunderstorm", "Th"),
            ("Railgun", "Ra"),
            ("JumboBurger", "Jb"),
        };

        /// <summary>
        /// Declared after Table because static initializers run in textual order. If these lines
        /// moved above Table, BuildLookup would find Table still null.
        /// </summary>
        private static readonly Dictionary<string, string> ItemByCode = BuildLookup(true);

        private static readonly Dictionary<string, string> CodeByItem = BuildLookup(false);

        internal static IEnumerable<(string Item, string Code)> All
        {
            get { return Table; }
        }

        // Unknown items are shown by their own name.
        internal static string CodeFor(string itemName)
        {
            string code;
            return itemName != null && CodeByItem.TryGetValue(itemName, out code) ? code : itemName;
        }

        internal static bool TryGetItem(string code, out string itemName)
        {
            return ItemByCode.TryGetValue(code, out itemName);
        }

        private static Dictionary<string, string> BuildLookup(bool byCode)
        {
            var lookup = new Dictionary<string, string>();

            foreach ((string item, string code) in Table)
            {
                // A repeated key overwrites the earlier row instead of throwing.
                lookup[byCode ? code : item] = byCode ? item : code;
            }

            return lookup;
        }
    }
}
