/*
 * Stand-in for the Mirror networking library: whether this game is the server, and the behaviour
 * base class that knows which client connection owns it (the host's own connection is 0). No
 * network traffic is made; the stand-in game is always its own host.
 */
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkConnectionToClient connectionToClient { get; internal set; }
    }

    public sealed class NetworkConnectionToClient
    {
        public NetworkConnectionToClient(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public int connectionId { get; }
    }
}
