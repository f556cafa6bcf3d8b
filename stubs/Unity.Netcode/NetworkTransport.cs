// Stand-in for Unity.Netcode.NetworkTransport: the component that carries NetworkManager's bytes. Its
// methods here are internal: NetworkManager alone drives it, from the main thread.
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>What a transport reports to NetworkManager.</summary>
    internal enum NetworkEvent
    {
        Data,
        Connect,
        Disconnect,
        Nothing,
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
        /// <summary>Listens for clients; false if the endpoint can't be bound.</summary>
        internal abstract bool StartServer();

        /// <summary>Begins connecting to the server; false if the endpoint is not valid.</summary>
        internal abstract bool StartClient();

        /// <summary>The next event the connections have raised, or Nothing. On a client the server's id is 0.</summary>
        internal abstract NetworkEvent PollEvent(out ulong clientId, out byte[] payload);

        internal abstract void Send(ulong clientId, byte[] payload);

        /// <summary>Closes one client's connection once what was sent to it has gone.</summary>
        internal abstract void DisconnectRemoteClient(ulong clientId);

        internal abstract void Shutdown();
    }
}
