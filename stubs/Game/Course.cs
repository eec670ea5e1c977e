/*
 * Stand-in for the game's course, match setup and per-hole managers. Match Setup counts down three
 * seconds before it starts the match. When a hole loads, the tee manager marks the platforms the
 * player count opens, the course manager reserves each player a spot (the first draw picks one of
 * the active platforms), the wind is rolled and the layout seed is set. The methods the plugin
 * patches are kept from inlining so that the patches see every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CourseManager : SingletonNetworkBehaviour<CourseManager>
{
    public static int CurrentHoleCourseIndex { get; internal set; } = -1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReserveTeeingSpotsForAllAwaitingPlayers()
    {
        foreach (PlayerInfo player in StandInGame.Players)
        {
            TeeingSpot spot = GolfTeeManager.Instance.GetAvailableTeeingSpotInternal();
            spot.occupant = player;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RedistributeTeamsInternal() => Random.Range(0, StandInGame.Players.Count);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDefaultTeam() => Random.Range(0, 2);
}

public sealed class CourseData
{
    public HoleData[] Holes;
}

public class HoleData : ScriptableObject
{
    public SceneReference Scene { get; internal set; }
}

public sealed class SceneReference
{
    public string Name { get; internal set; }
}

public class MatchSetupMenu : SingletonNetworkBehaviour<MatchSetupMenu>
{
    private const float COUNTDOWN_SECONDS = 3f;

    public bool randomEnabled;
    private float? matchStartsAt;

    public CourseData GetCurrentCourseData() => StandInGame.Course;

    // In the driving range, starts the countdown to the match, or cancels a running one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartOrCancelMatch()
    {
        if (!DrivingRangeManager.HasInstance)
        {
            Debug.Log("The match can only be started from the driving range.");
        }
        else if (matchStartsAt.HasValue)
        {
            matchStartsAt = null;
            Debug.Log("Match start cancelled.");
        }
        else
        {
            matchStartsAt = Time.unscaledTime + COUNTDOWN_SECONDS;
            Debug.Log($"The match starts in {COUNTDOWN_SECONDS} seconds.");
        }
    }

    private void Update()
    {
        if (matchStartsAt.HasValue && Time.unscaledTime >= matchStartsAt.Value)
        {
            matchStartsAt = null;
            StandInGame.LoadHole(0);
        }
    }
}

public class GolfTeeManager : SingletonBehaviour<GolfTeeManager>
{
    public List<GolfTeeingPlatform> allTeeingPlaforms = new List<GolfTeeingPlatform>();

    // The first draw picks one of the active platforms; the player gets its first free spot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TeeingSpot GetAvailableTeeingSpotInternal()
    {
        List<GolfTeeingPlatform> active = allTeeingPlaforms.Where(platform => platform.IsActive).ToList();
        GolfTeeingPlatform picked = active[Random.Range(0, active.Count)];
        return picked.teeingSpots.FirstOrDefault(spot => spot.occupant == null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateActivePlatformsInternal()
    {
        foreach (GolfTeeingPlatform platform in allTeeingPlaforms)
        {
            platform.IsActive = platform.MinPlayerCount <= StandInGame.Players.Count;
        }
    }
}

public class GolfTeeingPlatform : MonoBehaviour
{
    public int MinPlayerCount { get; internal set; }

    public bool IsActive { get; internal set; }

    public TeeingSpot[] teeingSpots;
}

public sealed class TeeingSpot
{
    public GolfTeeingPlatform teeingPlatform;
    public PlayerInfo occupant;
}

public class WindManager : SingletonNetworkBehaviour<WindManager>
{
    public int currentWindSpeed;
    public float currentWindAngle;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RandomizeWind()
    {
        currentWindSpeed = Random.Range(0, 11);
        currentWindAngle = Random.Range(0f, 360f);
    }
}

public class ObjectRandomizationManager : SingletonNetworkBehaviour<ObjectRandomizationManager>
{
    // Seeds where the hole's item boxes and ponds go.
    public uint seed;

    public uint Networkseed
    {
        get { return seed; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set { seed = value; }
    }
}
