/*
 * Turns one match seed into separate seeds for each stream, hole and sub-key, and combines three
 * grid coordinates into one hash. Derive feeds each input through the same 64-bit mixer in turn,
 * so a change to any one input changes the whole result.
 */
namespace MatchSeed
{
    internal static class StreamKey
    {
        private const ulong GOLDEN_GAMMA = 0x9E3779B97F4A7C15UL;
        private const ulong MIX_MULTIPLIER_A = 0xBF58476D1CE4E5B9UL;
        private const ulong MIX_MULTIPLIER_B = 0x94D049BB133111EBUL;
        private const int HASH_PRIME_X = 73856093;
        private const int HASH_PRIME_Y = 19349663;
        private const int HASH_PRIME_Z = 83492791;

        internal static int Derive(uint seed, StreamId stream, int holeIndex, int subKey)
        {
            var state = Mix(seed);
            state = Mix(state ^ unchecked((uint)stream));
            state = Mix(state ^ unchecked((uint)holeIndex));
            state = Mix(state ^ unchecked((uint)subKey));
            // Only the upper 32 bits of the final state become the seed.
            return unchecked((int)(state >> 32));
        }

        internal static uint DeriveNonZero(uint seed, StreamId stream, int holeIndex, int subKey)
        {
            var derived = unchecked((uint)Derive(seed, stream, holeIndex, subKey));
            // A derived 0 is replaced by 1, so this result is never 0.
            return derived == 0 ? 1u : derived;
        }

        internal static int CombineHash(int x, int y, int z)
        {
            unchecked
            {
                return (x * HASH_PRIME_X) ^ (y * HASH_PRIME_Y) ^ (z * HASH_PRIME_Z);
            }
        }

        private static ulong Mix(ulong value)
        {
            unchecked
            {
                var state = value + GOLDEN_GAMMA;
                state = (state ^ (state >> 30)) * MIX_MULTIPLIER_A;
                state = (state ^ (state >> 27)) * MIX_MULTIPLIER_B;
                return state ^ (state >> 31);
            }
        }
    }
}
