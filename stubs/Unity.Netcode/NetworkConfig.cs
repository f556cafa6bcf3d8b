// Stand-in for Unity.Netcode.NetworkConfig: the settings a NetworkManager starts with. The transport, the
// approval switch and the connection payload are used; scene management and the tick rate are held only.
namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public bool EnableSceneManagement = true;
        public bool ConnectionApproval;
        public uint TickRate = 50;
        public byte[] ConnectionData = new byte[0];
    }
}
