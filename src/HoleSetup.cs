/*
 * Immutable holders for a hole's name and its tee platforms, each with a ground position, a
 * sideways axis and the player count at which it comes into use.
 */
using System.Collections.Generic;

namespace MatchSeed
{
    internal sealed class TeePlatformInfo
    {
        internal TeePlatformInfo(
            string name,
            float x,
            float z,
            float rightX,
            float rightZ,
            int minPlayerCount)
        {
            Name = name;
            X = x;
            Z = z;
            RightX = rightX;
            RightZ = rightZ;
            MinPlayerCount = minPlayerCount;
        }

        internal string Name { get; }

        internal float X { get; }

        internal float Z { get; }

        /// <summary>
        /// SpawnPredictor projects offsets onto the first active platform's RightX and RightZ to
        /// order platforms left to right.
        /// </summary>
        internal float RightX { get; }

        internal float RightZ { get; }

        internal int MinPlayerCount { get; }
    }

    internal sealed class HoleSetup
    {
        internal HoleSetup(string name, IReadOnlyList<TeePlatformInfo> platforms)
        {
            Name = name;
            Platforms = platforms;
        }

        internal string Name { get; }

        internal IReadOnlyList<TeePlatformInfo> Platforms { get; }
    }
}
