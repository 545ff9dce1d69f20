// Unity.Netcode::: stand-in for Unity's Netcode for GameObjects: one process plays the host or a client.
// Named messages travel as real bytes: one for the local client is handled at once, one for any other client waits in the
// outbox with its bytes, and a run hands bytes to a handler as if they came from a given client.
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkManager
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; } = new NetworkManager();

        public bool IsHost { get; private set; }
        public ulong LocalClientId { get; private set; }
        /// <summary>the clients the host knows of, itself included; a run adds others</summary>
        public List<ulong> ConnectedClientsIds { get; } = new List<ulong>();
        public CustomMessagingManager CustomMessagingManager { get; private set; }

        public bool StartHost() => Start(true, ServerClientId);
        /// <summary>joins as the first client after the host</summary>
        public bool StartClient() => Start(false, 1);
        bool Start(bool host, ulong id)
        {
            IsHost = host; LocalClientId = id;
            ConnectedClientsIds.Clear(); ConnectedClientsIds.Add(id);
            CustomMessagingManager = new CustomMessagingManager(this);
            return true;
        }
    }

    public sealed class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);
        readonly NetworkManager _net;
        readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        /// <summary>what was sent to other clients: the message's name, who it's for and its bytes</summary>
        public readonly List<(string name, ulong to, byte[] bytes)> Outbox = new List<(string name, ulong to, byte[] bytes)>();

        internal CustomMessagingManager(NetworkManager net) => _net = net;
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => _handlers[name] = callback;
        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter messageStream)
        {
            if (clientId == _net.LocalClientId) Receive(name, clientId, messageStream.ToArray());
            else Outbox.Add((name, clientId, messageStream.ToArray()));
        }
        public void SendNamedMessage(string name, IReadOnlyList<ulong> clientIds, FastBufferWriter messageStream)
        {
            foreach (var id in clientIds) SendNamedMessage(name, id, messageStream);
        }
        /// <summary>the bytes arrive from that client, for the handler of that name</summary>
        public void Receive(string name, ulong senderClientId, byte[] bytes)
        {
            if (_handlers.TryGetValue(name, out var h)) h(senderClientId, new FastBufferReader(bytes));
        }
    }

    public sealed class FastBufferWriter : IDisposable
    {
        readonly MemoryStream _bytes = new MemoryStream();
        readonly BinaryWriter _w;
        public FastBufferWriter(int size, Allocator allocator) => _w = new BinaryWriter(_bytes);
        public void WriteValueSafe(int value) => _w.Write(value);
        public void WriteValueSafe(float value) => _w.Write(value);
        public void WriteValueSafe(bool value) => _w.Write(value);
        public void WriteValueSafe(string s) => _w.Write(s ?? "");
        public byte[] ToArray() { _w.Flush(); return _bytes.ToArray(); }
        public void Dispose() => _w.Dispose();
    }

    public sealed class FastBufferReader
    {
        readonly BinaryReader _r;
        internal FastBufferReader(byte[] bytes) => _r = new BinaryReader(new MemoryStream(bytes));
        public void ReadValueSafe(out int value) => value = _r.ReadInt32();
        public void ReadValueSafe(out float value) => value = _r.ReadSingle();
        public void ReadValueSafe(out bool value) => value = _r.ReadBoolean();
        public void ReadValueSafe(out string s) => s = _r.ReadString();
    }

    public class NetworkBehaviour : MonoBehaviour { }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        /// <summary>marks it spawned: in the game this is what makes it exist on every client</summary>
        public void Spawn() => IsSpawned = true;
    }
}
