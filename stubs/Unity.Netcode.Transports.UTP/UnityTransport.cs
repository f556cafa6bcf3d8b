// Stand-in for Unity.Netcode.Transports.UTP.UnityTransport, Netcode's Unity Transport adapter. Here each
// connection is a TCP socket to the address and port set by SetConnectionData or SetRelayServerData,
// carrying length-prefixed frames. Sockets are read on background threads; NetworkManager polls the events
// on the main thread. Heartbeats keep an idle link alive, and a link silent for DisconnectTimeoutMS drops.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        // Unity Transport's defaults: a client tries once a second, 60 times, before it gives up.
        private const int ConnectTimeoutMS = 1000;
        private const int MaxConnectAttempts = 60;
        private const int HeartbeatMS = 500;

        [SerializeField] private int m_DisconnectTimeoutMS = 30000;
        [SerializeField] private string address = "127.0.0.1";
        [SerializeField] private ushort port = 7777;
        [SerializeField] private string listenAddress;

        private Action releaseAllocation;
        private Link link;

        public int DisconnectTimeoutMS
        {
            get => m_DisconnectTimeoutMS;
            set => m_DisconnectTimeoutMS = value;
        }

        /// <summary>The server's address and port; the server listens on listenAddress if given, else on the address.</summary>
        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            address = ipv4Address;
            this.port = port;
            this.listenAddress = listenAddress;
            releaseAllocation = null;
        }

        /// <summary>The allocation's endpoint: the host listens on it, and a joining client connects to it.</summary>
        public void SetRelayServerData(RelayServerData serverData)
        {
            address = serverData.Address;
            port = serverData.Port;
            listenAddress = null;
            // Unlike Relay, where the host and its clients all connect out to a relay server that
            // forwards their traffic, here the host listens on the allocation's endpoint and
            // clients connect to it directly.
            releaseAllocation = serverData.Release;
        }

        internal override bool StartServer()
        {
            string at = string.IsNullOrEmpty(listenAddress) ? address : listenAddress;
            if (!IPAddress.TryParse(at, out IPAddress ip))
            {
                Debug.LogError($"[UnityTransport] Invalid listen address: {at}");
                return false;
            }
            var started = new Link(DisconnectTimeoutMS);
            try
            {
                started.Listener = new TcpListener(ip, port);
                started.Listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"[UnityTransport] Server failed to bind to {at}:{port}: {e.Message}");
                started.Stop();
                return false;
            }
            link = started;
            started.Release = releaseAllocation;
            Run(started.Accept, "accept");
            return true;
        }

        internal override bool StartClient()
        {
            if (!IPAddress.TryParse(address, out IPAddress ip))
            {
                Debug.LogError($"[UnityTransport] Invalid server address: {address}");
                return false;
            }
            var started = new Link(DisconnectTimeoutMS);
            link = started;
            Run(() => started.Connect(new IPEndPoint(ip, port)), "connect");
            return true;
        }

        internal override NetworkEvent PollEvent(out ulong clientId, out byte[] payload)
        {
            if (link != null && link.Events.TryDequeue(out var e))
            {
                clientId = e.Id;
                payload = e.Payload;
                return e.Type;
            }
            clientId = 0;
            payload = null;
            return NetworkEvent.Nothing;
        }

        /// <summary>
        /// Every payload goes down one ordered TCP stream, so Unity Transport's choice of
        /// unreliable or unordered delivery has no counterpart here.
        /// </summary>
        internal override void Send(ulong clientId, byte[] payload) => link?.Send(clientId, payload);

        internal override void DisconnectRemoteClient(ulong clientId) => link?.Close(clientId);

        internal override void Shutdown()
        {
            link?.Stop();
            link = null;
        }

        private void OnDestroy() => Shutdown();

        private static void Run(Action work, string name)
        {
            new Thread(() => work()) { IsBackground = true, Name = "UnityTransport " + name }.Start();
        }

        private sealed class Connection
        {
            public readonly ulong Id;
            public readonly Socket Socket;
            public readonly object WriteLock = new object();
            public bool Closing;

            public Connection(ulong id, Socket socket)
            {
                Id = id;
                Socket = socket;
            }
        }

        /// <summary>The sockets of one start, until Shutdown: what they raise goes to this start's queue alone.</summary>
        private sealed class Link
        {
            public readonly ConcurrentQueue<(NetworkEvent Type, ulong Id, byte[] Payload)> Events =
                new ConcurrentQueue<(NetworkEvent, ulong, byte[])>();
            public TcpListener Listener;
            public Action Release;
            private readonly ConcurrentDictionary<ulong, Connection> connections = new ConcurrentDictionary<ulong, Connection>();
            private readonly int timeout;
            private readonly Timer heartbeat;
            private volatile bool stopped;

            public Link(int timeout)
            {
                this.timeout = timeout;
                heartbeat = new Timer(_ => Beat(), null, HeartbeatMS, HeartbeatMS);
            }

            /// <summary>Server: each accepted socket is a client, numbered from 1 (0 is the host).</summary>
            public void Accept()
            {
                ulong next = 1;
                try
                {
                    while (!stopped) Open(next++, Listener.AcceptSocket());
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }

            /// <summary>Client: the server is connection 0. A refused attempt is tried again until the attempts run out.</summary>
            public void Connect(IPEndPoint server)
            {
                for (int attempt = 0; attempt < MaxConnectAttempts && !stopped; attempt++)
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    var began = DateTime.UtcNow;
                    try
                    {
                        Task connecting = socket.ConnectAsync(server);
                        if (connecting.Wait(ConnectTimeoutMS))
                        {
                            Open(NetworkManager.ServerClientId, socket);
                            return;
                        }
                    }
                    catch (AggregateException) { }
                    socket.Dispose();
                    int left = ConnectTimeoutMS - (int)(DateTime.UtcNow - began).TotalMilliseconds;
                    if (left > 0) Thread.Sleep(left);
                }
                if (!stopped) Events.Enqueue((NetworkEvent.Disconnect, NetworkManager.ServerClientId, null));
            }

            private void Open(ulong id, Socket socket)
            {
                socket.NoDelay = true;
                socket.ReceiveTimeout = timeout;
                socket.SendTimeout = timeout;
                var connection = new Connection(id, socket);
                connections[id] = connection;
                if (stopped)
                {
                    socket.Dispose();
                    return;
                }
                Events.Enqueue((NetworkEvent.Connect, id, null));
                Run(() => Read(connection), "read " + id);
            }

            private void Read(Connection connection)
            {
                var header = new byte[4];
                try
                {
                    while (Fill(connection.Socket, header))
                    {
                        int length = BitConverter.ToInt32(header, 0);
                        if (length == 0) continue;  // a heartbeat
                        var data = new byte[length];
                        if (!Fill(connection.Socket, data)) break;
                        Events.Enqueue((NetworkEvent.Data, connection.Id, data));
                    }
                }
                catch (SocketException) { }      // reset, or silent past the timeout
                catch (ObjectDisposedException) { }
                connections.TryRemove(connection.Id, out _);
                connection.Socket.Dispose();
                if (!stopped) Events.Enqueue((NetworkEvent.Disconnect, connection.Id, null));
            }

            private static bool Fill(Socket socket, byte[] buffer)
            {
                for (int got = 0; got < buffer.Length;)
                {
                    int n = socket.Receive(buffer, got, buffer.Length - got, SocketFlags.None);
                    if (n == 0) return false;
                    got += n;
                }
                return true;
            }

            public void Send(ulong id, byte[] payload)
            {
                if (!connections.TryGetValue(id, out Connection connection)) return;
                // No payload size limit applies here, unlike Unity Transport, which rejects a send
                // larger than its MaxPayloadSize.
                var frame = new byte[4 + payload.Length];
                BitConverter.TryWriteBytes(frame.AsSpan(0, 4), payload.Length);
                Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
                Write(connection, frame);
            }

            private void Beat()
            {
                foreach (Connection connection in connections.Values) Write(connection, new byte[4]);
            }

            private static void Write(Connection connection, byte[] frame)
            {
                lock (connection.WriteLock)
                {
                    if (connection.Closing) return;
                    try
                    {
                        for (int sent = 0; sent < frame.Length;)
                            sent += connection.Socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                    }
                    catch (SocketException)
                    {
                        // A link that can't take more is dropped; its reader reports the disconnect.
                        connection.Closing = true;
                        try { connection.Socket.Shutdown(SocketShutdown.Both); }
                        catch (SocketException) { }
                        catch (ObjectDisposedException) { }
                    }
                    catch (ObjectDisposedException) { }
                }
            }

            /// <summary>
            /// Ends what this side sends, after what is already sent; the reader closes the socket when the
            /// peer closes its side.
            /// </summary>
            public void Close(ulong id)
            {
                if (!connections.TryGetValue(id, out Connection connection)) return;
                lock (connection.WriteLock)
                {
                    if (connection.Closing) return;
                    connection.Closing = true;
                    try { connection.Socket.Shutdown(SocketShutdown.Send); }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }
            }

            public void Stop()
            {
                stopped = true;
                heartbeat.Dispose();
                Listener?.Stop();
                Release?.Invoke();
                foreach (Connection connection in connections.Values) connection.Socket.Dispose();
                connections.Clear();
            }
        }
    }
}
