/*
 * Each frame, advances or retires the seed search first, then runs the seed session tick.
 */
using UnityEngine;

namespace MatchSeed
{
    // Per-frame driver: pumps the running seed search and ticks the seed session.
    internal sealed class SearchPump : MonoBehaviour
    {
        private void Update()
        {
            SeedSearch.Pump();
            SeedSession.Tick();
        }
    }
}
