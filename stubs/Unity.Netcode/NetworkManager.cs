// Stand-in for Unity.Netcode.NetworkManager: starts a host or a client on its transport, approves
// connections with their ConnectionData payload, gives out client ids (the host is 0), carries named
// messages, and raises its callbacks and handlers on the main thread, at the start of each frame. As
// Netcode's send queue does, the named messages sent during a frame go out together, one batch to each
// peer, so a peer handles them all in the same frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        // The first byte of every frame this manager sends over its transport.
        private const byte ConnectionRequest = 1;   // client → server: the ConnectionData payload
        private const byte ConnectionApproved = 2;  // server → client: the client's id
        private const byte ConnectionRefused = 3;   // server → client: the refusal's reason
        private const byte NamedMessages = 4;       // either way: a batch of (name, payload length, payload)

        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public string Reason;
            public bool Pending;
        }

        private readonly List<ulong> connectedClients = new List<ulong>();
        private readonly HashSet<ulong> pendingClients = new HashSet<ulong>();
        /// <summary>Each peer's batch of the named messages sent since the last flush.</summary>
        private readonly Dictionary<ulong, BinaryWriter> outgoing = new Dictionary<ulong, BinaryWriter>();
        private NetworkTransport transport;

        public NetworkConfig NetworkConfig { get; set; }
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback { get; set; }
        /// <summary>Raised on the server for each approved client (the host's own included), and on a client for itself.</summary>
        public event Action<ulong> OnClientConnectedCallback;
        /// <summary>Raised on the server for each connected client that leaves, and on a client when it loses the server.</summary>
        public event Action<ulong> OnClientDisconnectCallback;
        public CustomMessagingManager CustomMessagingManager { get; private set; }

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        /// <summary>The reason the server gave when it refused or dropped this client; empty if none.</summary>
        public string DisconnectReason { get; private set; } = "";

        public IReadOnlyList<ulong> ConnectedClientsIds =>
            IsServer ? connectedClients : throw new NotServerException("ConnectedClientIds should only be accessed on server.");

        public bool StartHost()
        {
            if (!CanStart()) return false;
            if (!transport.StartServer()) return false;
            Begin(server: true);
            LocalClientId = ServerClientId;

            // The host's own connection goes through approval like any other.
            if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null)
            {
                var response = new ConnectionApprovalResponse();
                ConnectionApprovalCallback(new ConnectionApprovalRequest { Payload = NetworkConfig.ConnectionData }, response);
                if (!response.Approved)
                {
                    Debug.LogWarning("[Netcode] The host's own connection was not approved.");
                    Shutdown();
                    return false;
                }
            }
            connectedClients.Add(ServerClientId);
            IsConnectedClient = true;
            Raise(OnClientConnectedCallback, ServerClientId);
            return true;
        }

        /// <summary>Starts connecting; the client is connected once the server approves it, a later frame.</summary>
        public bool StartClient()
        {
            if (!CanStart()) return false;
            if (!transport.StartClient()) return false;
            Begin(server: false);
            return true;
        }

        /// <summary>Closes every connection at once; no callback is raised on this side.</summary>
        public void Shutdown()
        {
            if (!IsListening) return;
            Flush();
            IsListening = false;
            IsConnectedClient = false;
            IsServer = false;
            IsClient = false;
            connectedClients.Clear();
            pendingClients.Clear();
            outgoing.Clear();
            Engine.FrameStarted -= Pump;
            Engine.RealTime = false;
            transport.Shutdown();
        }

        private bool CanStart()
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start: an instance is already running.");
                return false;
            }
            transport = NetworkConfig?.NetworkTransport;
            if (transport == null)
            {
                Debug.LogError("[Netcode] No transport has been set in the NetworkConfig.");
                return false;
            }
            CustomMessagingManager = new CustomMessagingManager(this);
            return true;
        }

        private void Begin(bool server)
        {
            IsServer = server;
            IsClient = true;
            IsListening = true;
            IsConnectedClient = false;
            LocalClientId = 0;
            DisconnectReason = "";
            connectedClients.Clear();
            pendingClients.Clear();
            Engine.FrameStarted += Pump;
            // Frames keep to real time while a session is open, so the peers keep step.
            Engine.RealTime = true;
        }

        private void OnDestroy() => Shutdown();

        // ------------------------------------------------------------------ main thread

        /// <summary>Sends the last frame's messages, then handles what the transport has received since.</summary>
        private void Pump()
        {
            Flush();
            while (IsListening)
            {
                NetworkEvent type = transport.PollEvent(out ulong id, out byte[] payload);
                if (type == NetworkEvent.Nothing) return;
                try
                {
                    if (IsServer) ServerEvent(type, id, payload);
                    else ClientEvent(type, payload);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void ServerEvent(NetworkEvent type, ulong id, byte[] payload)
        {
            switch (type)
            {
                case NetworkEvent.Connect:
                    pendingClients.Add(id);
                    break;
                case NetworkEvent.Data when payload[0] == ConnectionRequest:
                    if (pendingClients.Remove(id)) Approve(id, payload);
                    break;
                case NetworkEvent.Data when payload[0] == NamedMessages:
                    if (connectedClients.Contains(id)) ReceiveNamed(id, payload);
                    break;
                case NetworkEvent.Disconnect:
                    pendingClients.Remove(id);
                    if (connectedClients.Remove(id)) Raise(OnClientDisconnectCallback, id);
                    break;
            }
        }

        private void Approve(ulong id, byte[] payload)
        {
            var response = new ConnectionApprovalResponse { Approved = true };
            if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null)
            {
                response.Approved = false;
                ConnectionApprovalCallback(new ConnectionApprovalRequest { Payload = payload[1..] }, response);
            }

            if (!response.Approved)
            {
                transport.Send(id, Frame(ConnectionRefused, w => w.Write(response.Reason ?? "")));
                transport.DisconnectRemoteClient(id);
                return;
            }
            connectedClients.Add(id);
            transport.Send(id, Frame(ConnectionApproved, w => w.Write(id)));
            Raise(OnClientConnectedCallback, id);
        }

        private void ClientEvent(NetworkEvent type, byte[] payload)
        {
            switch (type)
            {
                case NetworkEvent.Connect:
                    transport.Send(ServerClientId, Frame(ConnectionRequest, w => w.Write(NetworkConfig.ConnectionData ?? new byte[0])));
                    break;
                case NetworkEvent.Data when payload[0] == ConnectionApproved:
                    LocalClientId = BitConverter.ToUInt64(payload, 1);
                    IsConnectedClient = true;
                    Raise(OnClientConnectedCallback, LocalClientId);
                    break;
                case NetworkEvent.Data when payload[0] == ConnectionRefused:
                    DisconnectReason = new BinaryReader(new MemoryStream(payload, 1, payload.Length - 1)).ReadString();
                    break;
                case NetworkEvent.Data when payload[0] == NamedMessages:
                    if (IsConnectedClient) ReceiveNamed(ServerClientId, payload);
                    break;
                case NetworkEvent.Disconnect:
                    // Losing the server ends the client.
                    ulong self = LocalClientId;
                    Shutdown();
                    Raise(OnClientDisconnectCallback, self);
                    break;
            }
        }

        /// <summary>Hands on each message of a batch, in the order sent; a handler may end the session midway.</summary>
        private void ReceiveNamed(ulong sender, byte[] payload)
        {
            var reader = new BinaryReader(new MemoryStream(payload));
            reader.BaseStream.Position = 1;
            while (IsListening && reader.BaseStream.Position < payload.Length)
            {
                string name = reader.ReadString();
                int length = reader.ReadInt32();
                int offset = (int)reader.BaseStream.Position;
                reader.BaseStream.Position += length;
                try
                {
                    CustomMessagingManager.Receive(sender, name, payload, offset, length);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void SendNamed(ulong clientId, string name, byte[] data)
        {
            bool reachable = IsServer ? clientId != LocalClientId && connectedClients.Contains(clientId) : IsConnectedClient;
            if (!IsListening || !reachable) return;
            if (!outgoing.TryGetValue(clientId, out BinaryWriter batch))
            {
                outgoing[clientId] = batch = new BinaryWriter(new MemoryStream());
                batch.Write(NamedMessages);
            }
            batch.Write(name);
            batch.Write(data.Length);
            batch.Write(data);
        }

        private void Flush()
        {
            foreach (KeyValuePair<ulong, BinaryWriter> batch in outgoing)
                transport.Send(batch.Key, ((MemoryStream)batch.Value.BaseStream).ToArray());
            outgoing.Clear();
        }

        private static byte[] Frame(byte kind, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(kind);
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        private static void Raise(Action<ulong> callback, ulong id)
        {
            try
            {
                callback?.Invoke(id);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
