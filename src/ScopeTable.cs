/*
 * Lists every game method that runs inside a seeded scope, with the stream that seeds it and how
 * its sub-key is found. Each entry is applied on its own, so a method that is missing drops only
 * its own row. Only the match setup entry is allowed in the lobby, and through that flag it begins
 * the next match before its scope opens.
 */
using System.Collections.Generic;

namespace MatchSeed
{
    internal static class ScopeTable
    {
        /// <summary>
        /// Sub-keys split a shared stream. Item rolls are keyed by player slot. Item contests,
        /// checkpoints, ice, freeze bomb platforms and traffic spawners are keyed by rounded
        /// position. Every other entry uses 0, so within one hole these share their stream's seed.
        /// Several streams, such as Tees, Teams, Hazards, Traffic and ItemContest, serve more than
        /// one method.
        /// </summary>
        internal static IReadOnlyList<ScopeSpec> Specs
        {
            get;
        } = new List<ScopeSpec>
        {
            new ScopeSpec(typeof(MatchSetupMenu), "StartOrCancelMatch", StreamId.MatchHoles, SubKeyKind.None, allowInLobby: true),
            new ScopeSpec(typeof(WindManager), "RandomizeWind", StreamId.Wind),
            new ScopeSpec(typeof(ItemSpawnerSettings), "GetRandomItemFor", StreamId.ItemRolls, SubKeyKind.PlayerArgument),
            new ScopeSpec(typeof(ItemSpawner), "ServerTryGiveItemToRandomPlayer", StreamId.ItemContest, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(ItemSpawner), "ServerTryGiveItemToRandomGolfCart", StreamId.ItemContest, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(CourseManager), "ReserveTeeingSpotsForAllAwaitingPlayers", StreamId.Tees),
            new ScopeSpec(typeof(GolfTeeManager), "GetAvailableTeeingSpotInternal", StreamId.Tees, skipIfNested: true),
            new ScopeSpec(typeof(CourseManager), "RedistributeTeamsInternal", StreamId.Teams),
            new ScopeSpec(typeof(CourseManager), "GetDefaultTeam", StreamId.Teams),
            new ScopeSpec(typeof(Checkpoint), "GetRespawnPosition", StreamId.Respawn, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(BreakableIce), "ServerRegisterHit", StreamId.Hazards, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(FreezeBomb), "ServerExplode", StreamId.Hazards),
            new ScopeSpec(typeof(FreezeBombPlatform), "OnStartServer", StreamId.Hazards, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(Thunderstorm), "RandomizeTimeUntilNextLightningStrike", StreamId.Hazards),
            new ScopeSpec(typeof(Thunderstorm), "LightningStrike", StreamId.Hazards),
            new ScopeSpec(typeof(ThunderstormLightningStrike), "Strike", StreamId.Hazards),
            new ScopeSpec(typeof(TrafficSpawner), "OnStartServer", StreamId.Traffic, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(TrafficSpawner), "OnBUpdate", StreamId.Traffic, SubKeyKind.InstancePosition),
            new ScopeSpec(typeof(TrafficSettings), "GetWeightedRandomVehicleType", StreamId.Traffic, skipIfNested: true),
            new ScopeSpec(typeof(TrafficVehicle), "ServerInitialize", StreamId.Traffic, skipIfNested: true),
        };
    }
}
