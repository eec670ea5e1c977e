/*
 * Stand-in for the game's session flow and its one course, driven by the host's typed words. The
 * course has three holes with their own scenes: hole 1 has two tee platforms for one player and
 * two more that open at three players, hole 2 has four and hole 3 has three. One item pool, with
 * Coffee and Spring Boots the most common, serves every kind of item box. Hosting puts the server
 * in the driving range with Match Setup, its rules, the course manager, the chat and the host
 * player, who stay until hosting stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class StandInGame
{
    public const string DRIVING_RANGE_SCENE = "DrivingRange";
    public const string MAIN_MENU_SCENE = "MainMenu";
    private const int FRAMES_PER_SECOND = 60;

    private static readonly ItemPool Pool = CreatePool();
    private static GameObject session;
    private static ItemSpawner itemBox;

    public static CourseData Course { get; } = new CourseData
    {
        Holes = new[] { CreateHole("Meadow"), CreateHole("Canyon"), CreateHole("Harbour") },
    };

    public static List<PlayerInfo> Players { get; } = new List<PlayerInfo>();

    public static PlayerGolfer LocalGolfer { get; private set; }

    public static event Action HoleLoaded;

    // Starts hosting in the driving range.
    public static void Host()
    {
        if (NetworkServer.active)
        {
            Debug.Log("Already hosting.");
            return;
        }

        NetworkServer.active = true;
        LoadDrivingRange();
        session = new GameObject("Session");
        Object.DontDestroyOnLoad(session);
        session.AddComponent<MatchSetupMenu>();
        session.AddComponent<CourseManager>();
        session.AddComponent<TextChatManager>();
        MatchSetupRules rules = session.AddComponent<MatchSetupRules>();
        rules.itemSpawnerSettings = CreateSettings();
        rules.mobilityItemSpawnerSettings = CreateSettings();

        PlayerInfo player = session.AddComponent<PlayerInfo>();
        player.connectionToClient = new NetworkConnectionToClient(0);
        LocalGolfer = session.AddComponent<PlayerGolfer>();
        Players.Add(player);
        GameManager.LocalPlayerId = 1;
        GameManager.LocalPlayerInfo = player;
        Debug.Log("Hosting in the driving range.");
    }

    // Stops hosting and goes back to the main menu.
    public static void StopHosting()
    {
        NetworkServer.active = false;
        CourseManager.CurrentHoleCourseIndex = -1;
        if (session != null)
        {
            Object.Destroy(session);
        }

        session = null;
        LocalGolfer = null;
        Players.Clear();
        GameManager.LocalPlayerId = null;
        GameManager.LocalPlayerInfo = null;
        SceneManager.LoadScene(MAIN_MENU_SCENE);
        Debug.Log("Stopped hosting: main menu.");
    }

    // Ends or abandons the match: everyone is back in the driving range.
    public static void ReturnToDrivingRange()
    {
        if (!IsInMatch())
        {
            return;
        }

        CourseManager.CurrentHoleCourseIndex = -1;
        LoadDrivingRange();
        Debug.Log("Back in the driving range.");
    }

    public static void NextHole()
    {
        if (!IsInMatch())
        {
            return;
        }

        int next = CourseManager.CurrentHoleCourseIndex + 1;
        if (next < Course.Holes.Length)
        {
            LoadHole(next);
        }
        else
        {
            ReturnToDrivingRange();
        }
    }

    internal static void LoadHole(int holeIndex)
    {
        HoleData hole = Course.Holes[holeIndex];
        SceneManager.LoadScene(hole.Scene.Name);
        CourseManager.CurrentHoleCourseIndex = holeIndex;

        GolfTeeManager tees = new GameObject("Tees").AddComponent<GolfTeeManager>();
        foreach ((string name, Vector3 position, Vector3 right, int minPlayers) in PlatformsOf(holeIndex))
        {
            var platformObject = new GameObject(name);
            platformObject.transform.position = position;
            platformObject.transform.right = right;
            GolfTeeingPlatform platform = platformObject.AddComponent<GolfTeeingPlatform>();
            platform.MinPlayerCount = minPlayers;
            platform.teeingSpots = Enumerable.Range(0, 4).Select(_ => new TeeingSpot { teeingPlatform = platform }).ToArray();
            tees.allTeeingPlaforms.Add(platform);
        }

        tees.UpdateActivePlatformsInternal();
        CourseManager.Instance.ReserveTeeingSpotsForAllAwaitingPlayers();
        new GameObject("Wind").AddComponent<WindManager>().RandomizeWind();
        new GameObject("Object randomization").AddComponent<ObjectRandomizationManager>().Networkseed =
            (uint)Random.Range(1, int.MaxValue);
        var box = new GameObject("Item box");
        box.transform.position = new Vector3(0f, 0f, 40f + holeIndex);
        itemBox = box.AddComponent<ItemSpawner>();
        HoleLoaded?.Invoke();
    }

    // The host's ball breaks the hole's item box.
    public static ItemType? Pickup()
    {
        if (!IsInMatch())
        {
            return null;
        }

        itemBox.ServerTryGiveItemToRandomPlayer();
        List<ItemType> held = GameManager.LocalPlayerInfo.HeldItems;
        return held[held.Count - 1];
    }

    // The host takes an overcharged swing and gives back its sidespin roll.
    public static float? Swing()
    {
        if (LocalGolfer == null)
        {
            Debug.Log("Nobody is playing: host a game first.");
            return null;
        }

        LocalGolfer.OverchargedSwing();
        return LocalGolfer.LastSidespin;
    }

    // Runs frames, about sixty a second, for that many seconds.
    public static void Wait(float seconds)
    {
        float until = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < until)
        {
            StandInEngine.RunFrame();
            Thread.Sleep(1000 / FRAMES_PER_SECOND);
        }
    }

    private static void LoadDrivingRange()
    {
        SceneManager.LoadScene(DRIVING_RANGE_SCENE);
        new GameObject("Driving range").AddComponent<DrivingRangeManager>();
    }

    private static bool IsInMatch()
    {
        if (CourseManager.CurrentHoleCourseIndex >= 0)
        {
            return true;
        }

        Debug.Log("No match is running: start one from the driving range.");
        return false;
    }

    private static IEnumerable<(string, Vector3, Vector3, int)> PlatformsOf(int holeIndex)
    {
        var east = new Vector3(1f, 0f, 0f);
        var north = new Vector3(0f, 0f, 1f);
        switch (holeIndex)
        {
            case 0:
                return new[]
                {
                    ("Right tee", new Vector3(4f, 0f, 0f), east, 1),
                    ("Left tee", new Vector3(-4f, 0f, 0f), east, 1),
                    ("Group tee west", new Vector3(-12f, 0f, 2f), east, 3),
                    ("Group tee east", new Vector3(12f, 0f, 2f), east, 3),
                };
            case 1:
                return new[]
                {
                    ("Left tee", new Vector3(20f, 1f, -3f), north, 1),
                    ("Far right tee", new Vector3(20f, 1f, 9f), north, 1),
                    ("Far left tee", new Vector3(20f, 1f, -9f), north, 1),
                    ("Right tee", new Vector3(20f, 1f, 3f), north, 1),
                };
            default:
                return new[]
                {
                    ("North tee", new Vector3(0f, 2f, 10f), east, 1),
                    ("Middle tee", new Vector3(0f, 2f, 0f), east, 1),
                    ("South tee", new Vector3(0f, 2f, -10f), east, 1),
                };
        }
    }

    private static HoleData CreateHole(string sceneName)
    {
        return new HoleData { name = sceneName + " hole", Scene = new SceneReference { Name = sceneName } };
    }

    private static ItemSpawnerSettings CreateSettings()
    {
        return new ItemSpawnerSettings
        {
            ItemPools = { new ItemSpawnerSettings.ItemPoolData { pool = Pool } },
            AheadOfBallItemPool = Pool,
        };
    }

    private static ItemPool CreatePool()
    {
        float[] weights = { 20, 20, 8, 6, 8, 4, 5, 8, 6, 2, 5, 6, 8, 8, 3, 3, 10 };
        var pool = new ItemPool();
        pool.SpawnChances.AddRange(weights.Select((weight, index) =>
            new ItemPool.ItemSpawnChance { item = (ItemType)index, spawnChanceWeight = weight }));
        return pool;
    }
}
