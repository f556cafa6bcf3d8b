// Stand-in for Unity.Netcode.CustomMessagingManager: named messages, sent to one client id and handed on the
// receiving side, on the main thread, to the handler registered under that name.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        private readonly NetworkManager manager;
        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager manager)
        {
            this.manager = manager;
        }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
        {
            handlers[name] = callback;
        }

        /// <summary>
        /// A client reaches only the server; the server reaches its connected clients. Nothing is delivered to
        /// the sender itself, the host's own client included.
        /// </summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery)
        {
            if (!manager.IsServer && clientId != NetworkManager.ServerClientId)
            {
                Debug.LogError("[Netcode] Clients may only send messages to the server.");
                return;
            }
            manager.SendNamed(clientId, messageName, messageStream.ToArray());
        }

        /// <summary>Hands a received message to its handler; a name with no handler is dropped.</summary>
        internal void Receive(ulong sender, string name, byte[] buffer, int offset, int length)
        {
            if (!handlers.TryGetValue(name, out HandleNamedMessageDelegate handler)) return;
            var reader = new FastBufferReader(buffer, offset, length);
            try
            {
                handler(sender, reader);
            }
            finally
            {
                reader.Dispose();
            }
        }
    }
}
