/*
 * Turns route text into per-hole wishes and formats predictions back into the same notation.
 * Entries are split on commas, semicolons or spaces. Each entry starts with a one-based hole
 * number, then an optional side, a run of item codes or ?, and optionally / followed by spin
 * letters. Each entry becomes a HoleWish with a zero-based index, whose draw counts tell HoleModel
 * how many draws to check. Parsing stops at the first bad entry, with a message that quotes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MatchSeed
{
    // One hole of a route: the wanted side, items and spins; null items and Any spins are free.
    internal sealed class HoleWish
    {
        /// <summary>
        /// Example: items Bo, ?, Co, ? give an ItemDrawCount of 3, so the trailing free pickup is
        /// never rolled. Spins ?, Z give a SpinDrawCount of 2.
        /// </summary>
        internal HoleWish(int holeIndex, string side, IReadOnlyList<string> items, IReadOnlyList<SpinWish> spins)
        {
            HoleIndex = holeIndex;
            Side = side;
            Items = items;
            Spins = spins;
            ItemDrawCount = CountThroughLast(items.Select(item => item != null));
            SpinDrawCount = CountThroughLast(spins.Select(spin => spin != SpinWish.Any));
        }

        internal int HoleIndex { get; }

        internal string Side { get; }

        internal IReadOnlyList<string> Items { get; }

        internal IReadOnlyList<SpinWish> Spins { get; }

        // Draws up to and including the last constrained one.
        internal int ItemDrawCount { get; }

        internal int SpinDrawCount { get; }

        /// <summary>
        /// SearchJob drops a hole that is not constrained, since every seed satisfies it.
        /// </summary>
        internal bool IsConstrained
        {
            get { return Side != null || ItemDrawCount > 0 || SpinDrawCount > 0; }
        }

        /// <summary>
        /// Returns the 1-based position of the last true value, or 0 when no value is true or the
        /// sequence is empty.
        /// </summary>
        private static int CountThroughLast(IEnumerable<bool> constrained)
        {
            int throughLast = 0;
            int count = 0;

            foreach (bool isConstrained in constrained)
            {
                count++;

                if (isConstrained)
                {
                    throughLast = count;
                }
            }

            return throughLast;
        }
    }

    // A route in text form, e.g. 1LBoCoCoBo,2RCoBo/Z.
    internal sealed class RouteSpec
    {
        private const char SPIN_MARKER = '/';
        private const char ANY_SYMBOL = '?';
        private const char SPIN_ZERO = 'Z';
        private const char SPIN_LEFT = 'L';
        private const char SPIN_RIGHT = 'R';
        private const int MAX_HOLE_NUMBER = 81;
        private const int MAX_ITEMS_PER_HOLE = 32;
        private const int MAX_SPINS_PER_HOLE = 8;

        /// <summary>
        /// Repeated separators leave empty pieces, which are dropped.
        /// </summary>
        private static readonly char[] EntrySeparators = { ',', ';', ' ' };

        private RouteSpec(IReadOnlyList<HoleWish> holes)
        {
            Holes = holes;
        }

        internal IReadOnlyList<HoleWish> Holes { get; }

        /// <summary>
        /// Each hole index may appear only once. Text made only of separators, such as ",;", passes
        /// the blank check and yields a route with no holes.
        /// </summary>
        internal static bool TryParse(string text, out RouteSpec spec, out string error)
        {
            spec = null;
            error = null;

            if (string.IsNullOrWhiteSpace(text))
            {
                error = "Route is empty. Example: 1LBoCoCoBo,2RCoBo/Z (hole 1: spawn left, boots coffee coffee boots; hole 2: spawn right, coffee boots, first overcharge without sidespin).";
                return false;
            }

            var holes = new List<HoleWish>();
            var seen = new HashSet<int>();

            foreach (string entry in text.Split(EntrySeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                HoleWish hole;

                if (!TryParseEntry(entry, out hole, out error))
                {
                    return false;
                }

                // HashSet.Add returns false on a repeat, so 1L,1R fails on its second entry.
                if (!seen.Add(hole.HoleIndex))
                {
                    error = string.Format("Hole {0} appears twice. Put everything for one hole in one entry.", hole.HoleIndex + 1);
                    return false;
                }

                holes.Add(hole);
            }

            spec = new RouteSpec(holes);
            return true;
        }

        /// <summary>
        /// A null side appends nothing, a null item becomes ? and an Any spin becomes ?. The / part
        /// is written only when there are spins, so the output reads back through TryParse whenever
        /// every item has a code.
        /// </summary>
        internal static string FormatHole(int holeIndex, string side, IEnumerable<string> items, IEnumerable<SpinWish> spins)
        {
            var text = new StringBuilder();
            text.Append(holeIndex + 1);
            text.Append(side);

            foreach (string item in items)
            {
                text.Append(item == null ? ItemCodes.ANY_SYMBOL : ItemCodes.CodeFor(item));
            }

            string spinText = string.Concat(spins.Select(FormatSpin));

            if (spinText.Length > 0)
            {
                text.Append(SPIN_MARKER).Append(spinText);
            }

            return text.ToString();
        }

        private static string FormatSpin(SpinWish spin)
        {
            switch (spin)
            {
                case SpinWish.Zero:
                    return SPIN_ZERO.ToString();
                case SpinWish.Left:
                    return SPIN_LEFT.ToString();
                case SpinWish.Right:
                    return SPIN_RIGHT.ToString();
                default:
                    return ANY_SYMBOL.ToString();
            }
        }

        private static bool TryParseEntry(string entry, out HoleWish hole, out string error)
        {
            hole = null;
            // NumberStyles.None accepts digits only. A number too long for int fails TryParse and
            // gets the same message as 0 or a number above MAX_HOLE_NUMBER.
            int digits = entry.TakeWhile(char.IsDigit).Count();
            int holeNumber = 0;

            if (digits == 0
                || !int.TryParse(entry.Substring(0, digits), NumberStyles.None, CultureInfo.InvariantCulture, out holeNumber)
                || holeNumber < 1
                || holeNumber > MAX_HOLE_NUMBER)
            {
                error = string.Format("Bad entry '{0}'. Start with the hole number 1-{1}, e.g. 1LBoCoCoBo.", entry, MAX_HOLE_NUMBER);
                return false;
            }

            string rest = entry.Substring(digits);
            string spinText = null;
            // Only the first / splits the entry. Anything after it, including another /, goes to
            // the spin parser, which rejects it.
            int marker = rest.IndexOf(SPIN_MARKER);

            if (marker >= 0)
            {
                spinText = rest.Substring(marker + 1);
                rest = rest.Substring(0, marker);
            }

            int sideLength;
            string side = ReadSide(rest, out sideLength);
            List<string> items;
            List<SpinWish> spins;

            // Whichever parser fails first has its message prefixed with the whole entry.
            if (!TryParseItems(rest.Substring(sideLength), out items, out error) || !TryParseSpins(spinText, out spins, out error))
            {
                error = "Entry '" + entry + "': " + error;
                return false;
            }

            hole = new HoleWish(holeNumber - 1, side, items, spins);
            return true;
        }

        // L, R, LL or RR; an upper-case letter followed by a lower-case one is an item code instead.
        private static string ReadSide(string text, out int length)
        {
            length = 0;

            if (text.Length == 0 || (text[0] != SPIN_LEFT && text[0] != SPIN_RIGHT))
            {
                return null;
            }

            char letter = text[0];
            // Traces: LLa reads side L and item La; LLBo reads side LL and item Bo; La alone reads
            // no side and item La.
            bool secondStartsItem = text.Length > 2 && text[1] == letter && char.IsLower(text[2]);
            bool isDoubled = text.Length > 1 && text[1] == letter && !secondStartsItem;
            bool firstStartsItem = text.Length > 1 && char.IsLower(text[1]);

            if (firstStartsItem)
            {
                return null;
            }

            length = isDoubled ? 2 : 1;
            return new string(letter, length);
        }

        private static bool TryParseItems(string text, out List<string> items, out string error)
        {
            items = new List<string>();
            error = null;
            int position = 0;

            while (position < text.Length)
            {
                if (text[position] == ANY_SYMBOL)
                {
                    items.Add(null);
                    position++;
                    continue;
                }

                // A code is the upper-case letter plus the next character if that is lower-case,
                // so Bo reads as one code and BoCo as two.
                int length = position + 1 < text.Length && char.IsLower(text[position + 1]) ? 2 : 1;
                string code = text.Substring(position, length);
                string item;

                // A first character that is not upper-case also fails here, and the message
                // reports the one or two characters that were read.
                if (!char.IsUpper(text[position]) || !ItemCodes.TryGetItem(code, out item))
                {
                    error = "'" + code + "' is not an item code. Codes: "
                        + string.Join(" ", ItemCodes.All.Select(entry => entry.Code))
                        + ", or ? for any item.";
                    return false;
                }

                items.Add(item);
                position += length;
            }

            // The limit is checked only after the whole run is read, so an over-long list that
            // also holds a bad code reports the code.
            if (items.Count > MAX_ITEMS_PER_HOLE)
            {
                error = string.Format("give at most {0} pickups.", MAX_ITEMS_PER_HOLE);
                return false;
            }

            return true;
        }

        private static bool TryParseSpins(string text, out List<SpinWish> spins, out string error)
        {
            spins = new List<SpinWish>();
            error = null;

            if (text == null)
            {
                return true;
            }

            // Upper-casing lets spins be typed as /z or /lr.
            string upper = text.ToUpperInvariant();

            for (int index = 0; index < upper.Length; index++)
            {
                char token = upper[index];
                SpinWish spin;

                if (!TryParseSpinToken(token, out spin))
                {
                    error = string.Format("'{0}' after / is not Z (no sidespin), L (curves left), R (curves right) or ? (any).", token);
                    return false;
                }

                spins.Add(spin);
            }

            // A / with nothing after it is rejected, while having no / at all means no spin
            // wishes.
            if (spins.Count == 0 || spins.Count > MAX_SPINS_PER_HOLE)
            {
                error = string.Format("after / give 1 to {0} overcharged swings (e.g. /Z or /ZR).", MAX_SPINS_PER_HOLE);
                return false;
            }

            return true;
        }

        private static bool TryParseSpinToken(char token, out SpinWish spin)
        {
            spin = SpinWish.Any;

            switch (token)
            {
                case SPIN_ZERO:
                    spin = SpinWish.Zero;
                    return true;
                case SPIN_LEFT:
                    spin = SpinWish.Left;
                    return true;
                case SPIN_RIGHT:
                    spin = SpinWish.Right;
                    return true;
                case ANY_SYMBOL:
                    return true;
            }

            return false;
        }
    }
}
