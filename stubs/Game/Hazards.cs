/*
 * Stand-in for the game's hazards, checkpoints and traffic. The plugin seeds these methods; how
 * they play is not part of the stand-in, so each only makes its random draw. Nothing calls them.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetRespawnPosition() => new Vector3(Random.Range(-1f, 1f), 0f, 0f);
}

public class BreakableIce : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerRegisterHit() => Random.Range(0, 3);
}

public class FreezeBomb : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerExplode() => Random.Range(0f, 1f);
}

public class FreezeBombPlatform : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStartServer() => Random.Range(0f, 1f);
}

public class Thunderstorm : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float RandomizeTimeUntilNextLightningStrike() => Random.Range(5f, 15f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LightningStrike() => Random.Range(0f, 1f);
}

public class ThunderstormLightningStrike : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Strike() => Random.Range(0f, 1f);
}

public class TrafficSpawner : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStartServer() => Random.Range(0f, 1f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnBUpdate() => Random.Range(0f, 1f);
}

public class TrafficSettings : ScriptableObject
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetWeightedRandomVehicleType() => Random.Range(0, 3);
}

public class TrafficVehicle : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerInitialize() => Random.Range(0f, 1f);
}
