// Stand-in for Unity.Networking.Transport.Relay.RelayServerData: the relay endpoint an allocation gives to
// UnityTransport. Here that is a loopback address and a port.
using System;

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        internal readonly string Address;
        internal readonly ushort Port;
        /// <summary>For the host's own allocation: frees it when the host stops, as Relay does when its host leaves.</summary>
        internal readonly Action Release;

        internal RelayServerData(string address, ushort port, Action release)
        {
            Address = address;
            Port = port;
            Release = release;
        }
    }
}
