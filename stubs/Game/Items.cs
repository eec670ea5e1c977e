/*
 * Stand-in for the game's items and rules. An item box's spawner gives one of the players who
 * reached it (picked with Random.Range) an item: one Random.value, turned into an item through the
 * close pool by cumulative weight over the pool's total weight.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum ItemType
{
    Coffee,
    SpringBoots,
    DuelingPistol,
    ElephantGun,
    Airhorn,
    GolfCart,
    RocketLauncher,
    Landmine,
    Electromagnet,
    OrbitalLaser,
    RocketDriver,
    FreezeBomb,
    SmokeBomb,
    FlashCamera,
    Thunderstorm,
    Railgun,
    JumboBurger,
}

public sealed class ItemPool
{
    public sealed class ItemSpawnChance
    {
        public ItemType item;
        public float spawnChanceWeight;
    }

    public List<ItemSpawnChance> SpawnChances = new List<ItemSpawnChance>();

    public float TotalSpawnChanceWeight => SpawnChances.Sum(chance => chance.spawnChanceWeight);
}

public sealed class ItemSpawnerSettings
{
    public sealed class ItemPoolData
    {
        public ItemPool pool;
    }

    // The first pool serves the boxes close to the leader.
    public List<ItemPoolData> ItemPools = new List<ItemPoolData>();
    public ItemPool AheadOfBallItemPool;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemType GetRandomItemFor(PlayerInfo player)
    {
        ItemPool pool = ItemPools[0].pool;
        float target = Random.value * pool.TotalSpawnChanceWeight;
        float cumulative = 0f;
        foreach (ItemPool.ItemSpawnChance chance in pool.SpawnChances)
        {
            cumulative += chance.spawnChanceWeight;
            if (target < cumulative)
            {
                return chance.item;
            }
        }

        return pool.SpawnChances.Last().item;
    }
}

public class MatchSetupRules : SingletonNetworkBehaviour<MatchSetupRules>
{
    public enum Preset
    {
        Default,
    }

    public ItemSpawnerSettings itemSpawnerSettings;
    public ItemSpawnerSettings mobilityItemSpawnerSettings;

    public Preset CurrentPreset { get; internal set; }
}

public class ItemSpawner : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerTryGiveItemToRandomPlayer()
    {
        List<PlayerInfo> reached = StandInGame.Players;
        PlayerInfo player = reached[Random.Range(0, reached.Count)];
        player.HeldItems.Add(MatchSetupRules.Instance.itemSpawnerSettings.GetRandomItemFor(player));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerTryGiveItemToRandomGolfCart() => Random.Range(0, 1);
}
