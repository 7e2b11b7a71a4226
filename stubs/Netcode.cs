// Stand-in for Netcode for GameObjects (Unity.Netcode, Unity.Netcode.Transports.UTP) and
// Unity.Collections, in one process and one world: the NetworkManager, spawning and ownership,
// NetworkVariable and NetworkList, serialization over a byte buffer, and RPC attributes as markers
// (an RPC is a plain call that runs here). Other machines are outside: host side, a remote player
// can ask to join with a connection payload and leave again; a client connect finds no host here
// and fails after a short wait, as a real attempt would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        readonly string value;
        public FixedString64Bytes(string s)
        {
            s ??= "";
            while (Encoding.UTF8.GetByteCount(s) > 61) s = s[..^1];
            value = s;
        }
        public static implicit operator FixedString64Bytes(string s) => new(s);
        public override string ToString() => value ?? "";
        public bool Equals(FixedString64Bytes o) => ToString() == o.ToString();
        public override bool Equals(object o) => o is FixedString64Bytes f && Equals(f);
        public override int GetHashCode() => ToString().GetHashCode();
    }
}

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)] public class RpcAttribute : Attribute { public bool RequireOwnership; public RpcAttribute(SendTo target) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    public enum SendTo { Owner, Server, Everyone, SpecifiedInParams }
    public enum RpcTargetUse { Temp }
    public class BaseRpcTarget { }
    public static class RpcTarget { public static BaseRpcTarget Single(ulong id, RpcTargetUse use) => new(); }
    public struct RpcSendParams { public BaseRpcTarget Target; }
    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }
    public struct ClientRpcParams { public ClientRpcSendParams Send; }
    public struct RpcParams
    {
        public RpcSendParams Send;
        public static implicit operator RpcParams(BaseRpcTarget t) => new() { Send = new RpcSendParams { Target = t } };
    }

    public interface INetworkSerializeByMemcpy { }
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server, Owner }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        void Value(ref object v, Type t);
    }
    public interface INetworkSerializable { void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter; }

    /// <summary>Reads or writes values in order over a byte buffer.</summary>
    public sealed class BufferSerializer<T> where T : IReaderWriter
    {
        readonly T rw;
        public BufferSerializer(T rw) { this.rw = rw; }
        public bool IsReader => rw.IsReader;
        void V<TV>(ref TV v) { object o = v; rw.Value(ref o, typeof(TV)); v = (TV)o; }
        public void SerializeValue(ref int v) => V(ref v);
        public void SerializeValue(ref ushort v) => V(ref v);
        public void SerializeValue(ref float v) => V(ref v);
        public void SerializeValue(ref bool v) => V(ref v);
        public void SerializeValue(ref string v) => V(ref v);
        public void SerializeValue(ref Color v) => V(ref v);
        public void SerializeValue<TS>(ref TS v) where TS : INetworkSerializable, new()
        {
            if (IsReader) v = new TS();
            v.NetworkSerialize(this);
        }
    }

    public sealed class ByteReaderWriter : IReaderWriter
    {
        readonly BinaryReader r; readonly BinaryWriter w;
        public ByteReaderWriter(BinaryReader r) { this.r = r; }
        public ByteReaderWriter(BinaryWriter w) { this.w = w; }
        public bool IsReader => r != null;
        public void Value(ref object v, Type t)
        {
            if (w != null)
            {
                switch (v)
                {
                    case int i: w.Write(i); break;
                    case ushort s: w.Write(s); break;
                    case float f: w.Write(f); break;
                    case bool b: w.Write(b); break;
                    case Color c: w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a); break;
                    default: w.Write((string)v ?? ""); break;
                }
                return;
            }
            if (t == typeof(int)) v = r.ReadInt32();
            else if (t == typeof(ushort)) v = r.ReadUInt16();
            else if (t == typeof(float)) v = r.ReadSingle();
            else if (t == typeof(bool)) v = r.ReadBoolean();
            else if (t == typeof(Color)) v = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            else v = r.ReadString();
        }
    }

    public struct FastBufferWriter : IDisposable
    {
        readonly MemoryStream ms;
        public FastBufferWriter(int size, Unity.Collections.Allocator a, int maxSize = -1) { ms = new MemoryStream(); }
        /// <summary>
        /// The size, allocator and maxSize arguments are ignored in this stub, so the stream grows
        /// without limit; Netcode's writer has a fixed capacity and throws when a write would go
        /// past it.
        /// </summary>
        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable
        {
            var w = new BinaryWriter(ms, Encoding.UTF8, true);
            value.NetworkSerialize(new BufferSerializer<ByteReaderWriter>(new ByteReaderWriter(w)));
            w.Flush();
        }
        public byte[] ToArray() => ms.ToArray();
        /// <summary>
        /// Dispose does nothing here, while Netcode's writer frees its native buffer on Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public struct FastBufferReader : IDisposable
    {
        readonly MemoryStream ms;
        public FastBufferReader(byte[] data, Unity.Collections.Allocator a) { ms = new MemoryStream(data ?? new byte[0]); }
        public void ReadNetworkSerializable<T>(out T value) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<ByteReaderWriter>(new ByteReaderWriter(new BinaryReader(ms, Encoding.UTF8, true))));
        }
        public void Dispose() { }
    }

    public abstract class NetworkVariableBase { }

    [Serializable]
    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T value;
        /// <summary>
        /// The read and write permission arguments are ignored in this stub, so any caller can set
        /// Value and fire OnValueChanged; Netcode checks the write permission and refuses a write
        /// from a peer that lacks it.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        => this.value = value;
        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                var old = this.value; this.value = value;
                OnValueChanged?.Invoke(old, value);
            }
        }
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType { Add, RemoveAt, Value, Clear }
        public EventType Type;
        public T Value;
        public int Index;
    }

    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T> where T : IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);
        public event OnListChangedDelegate OnListChanged;
        readonly List<T> list = new();
        /// <summary>
        /// The permission arguments are ignored here as well, so any caller can add, remove, set or
        /// clear entries, unlike Netcode, which only lets the permitted writer change the list.
        /// </summary>
        public NetworkList(IEnumerable<T> values = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        { if (values != null) list.AddRange(values); }
        public int Count => list.Count;
        public T this[int i]
        {
            get => list[i];
            set { list[i] = value; Raise(NetworkListEvent<T>.EventType.Value, value, i); }
        }
        void Raise(NetworkListEvent<T>.EventType t, T v, int i) => OnListChanged?.Invoke(new NetworkListEvent<T> { Type = t, Value = v, Index = i });
        public void Add(T v) { list.Add(v); Raise(NetworkListEvent<T>.EventType.Add, v, list.Count - 1); }
        public void RemoveAt(int i) { var v = list[i]; list.RemoveAt(i); Raise(NetworkListEvent<T>.EventType.RemoveAt, v, i); }
        public void Clear() { list.Clear(); Raise(NetworkListEvent<T>.EventType.Clear, default, -1); }
        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    public struct NetworkTime
    {
        public double Time { get; }
        public float TimeAsFloat => (float)Time;
        public NetworkTime(double time) { Time = time; }
    }

    public class NetworkTickSystem { public uint TickRate { get; internal set; } = 30; }

    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
        public NetworkObject PlayerObject { get; internal set; }
    }

    public class NetworkConfig
    {
        public byte[] ConnectionData = new byte[0];
        public bool ConnectionApproval;
        public uint TickRate = 30;
    }

    public enum SceneEventProgressStatus { Started, ServerOnlyAction }

    public class NetworkSceneManager
    {
        internal readonly NetworkManager nm;
        internal NetworkSceneManager(NetworkManager nm) { this.nm = nm; }
        public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut);
        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;
        public delegate void OnLoadDelegateHandler(ulong clientId, string sceneName, LoadSceneMode loadSceneMode, AsyncOperation asyncOperation);
        /// <summary>Raised when a scene load starts, before the current scene goes away.</summary>
        public event OnLoadDelegateHandler OnLoad;
        string loading;

        /// <summary>Server only: every peer goes to the scene; its in-scene network objects spawn once loaded.</summary>
        public SceneEventProgressStatus LoadScene(string name, LoadSceneMode mode)
        {
            if (!nm.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
            loading = name;
            SceneManager.LoadScene(name);
            foreach (var id in nm.ConnectedClients.Keys.ToList()) OnLoad?.Invoke(id, name, mode, new AsyncOperation());
            return SceneEventProgressStatus.Started;
        }

        internal void SceneBuilt(string name)
        {
            if (loading != name || !nm.IsListening) return;
            loading = null;
            nm.SpawnInSceneObjects();
            OnLoadEventCompleted?.Invoke(name, LoadSceneMode.Single, nm.ConnectedClients.Keys.ToList(), new List<ulong>());
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public const ulong ServerClientId = 0;
        public NetworkConfig NetworkConfig = new();
        public NetworkSceneManager SceneManager { get; private set; }
        public NetworkTickSystem NetworkTickSystem { get; } = new();
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; } = "";
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new();
        public NetworkClient LocalClient => ConnectedClients.TryGetValue(LocalClientId, out var c) ? c : localPending;
        NetworkClient localPending = new();

        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        public NetworkTime ServerTime => new(IsListening || IsClient ? Time.timeAsDouble - startedAt : 0);
        double startedAt;
        ulong nextClientId = 1;
        float clientFailAt = -1;
        static ulong nextObjectId = 1;
        internal static readonly Dictionary<ulong, NetworkObject> spawned = new();
        readonly List<(ulong id, ConnectionApprovalRequest req, ConnectionApprovalResponse res)> pending = new();

        public struct ConnectionApprovalRequest { public byte[] Payload; public ulong ClientNetworkId; }
        public class ConnectionApprovalResponse
        {
            public bool Approved, CreatePlayerObject, Pending;
            public string Reason;
        }

        /// <summary>How long a client waits for a host before it gives up (seconds).</summary>
        public static float ClientConnectTimeout = 1f;

        internal static void ResetHost() { Singleton = null; spawned.Clear(); nextObjectId = 1; }

        void Awake()
        {
            if (Singleton != null && Singleton != this) { Destroy(gameObject); return; }
            Singleton = this;
            SceneManager = new NetworkSceneManager(this);
            UnityEngine.SceneManagement.SceneManager.hostSceneBuilt += OnSceneBuilt;
            Engine.ParentChangedHook = NetworkObject.TransformParentChanged;
            DontDestroyOnLoad(gameObject);
        }

        void OnSceneBuilt(string name) { if (Singleton == this) SceneManager.SceneBuilt(name); }

        void OnDestroy()
        {
            UnityEngine.SceneManagement.SceneManager.hostSceneBuilt -= OnSceneBuilt;
            if (Singleton == this) { if (IsListening || IsClient) Shutdown(); Singleton = null; }
        }

        public bool StartHost()
        {
            if (IsListening || IsClient) { Debug.LogWarning("Cannot start Host while an instance is already running"); return false; }
            IsServer = IsHost = IsClient = IsListening = true;
            startedAt = Time.timeAsDouble;
            LocalClientId = 0; DisconnectReason = "";
            NetworkTickSystem.TickRate = NetworkConfig.TickRate;
            SpawnInSceneObjects();
            RequestApproval(0, NetworkConfig.ConnectionData);
            return true;
        }

        public bool StartClient()
        {
            if (IsListening || IsClient) { Debug.LogWarning("Cannot start Client while an instance is already running"); return false; }
            IsClient = true; IsServer = IsHost = false;
            startedAt = Time.timeAsDouble;
            LocalClientId = 0; DisconnectReason = "";
            // Nothing in this process hosts at the transport's address; the attempt times out.
            clientFailAt = Time.time + ClientConnectTimeout;
            return true;
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening && !IsClient) return;
            foreach (var no in spawned.Values.ToList())
            {
                bool dynamic = no.IsSceneObject != true;
                no.DespawnInternal(dynamic);
            }
            ConnectedClients.Clear(); pending.Clear();
            IsServer = IsHost = IsClient = IsListening = IsConnectedClient = false;
            clientFailAt = -1; localPending = new NetworkClient();
        }

        public void DisconnectClient(ulong clientId) => DisconnectClient(clientId, "Disconnected by the server.");
        public void DisconnectClient(ulong clientId, string reason)
        {
            if (!IsServer) throw new NotServerException("Only the server can disconnect clients.");
            if (clientId == 0) throw new NotServerException("The host cannot disconnect itself.");
            if (!ConnectedClients.TryGetValue(clientId, out var c)) return;
            ConnectedClients.Remove(clientId);
            foreach (var no in spawned.Values.Where(o => o.OwnerClientId == clientId).ToList()) no.DespawnInternal(true);
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        void RequestApproval(ulong id, byte[] payload)
        {
            var req = new ConnectionApprovalRequest { ClientNetworkId = id, Payload = payload };
            var res = new ConnectionApprovalResponse();
            if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null) ConnectionApprovalCallback(req, res);
            else res.Approved = true;
            pending.Add((id, req, res));
            ProcessApprovals();
        }

        void ProcessApprovals()
        {
            foreach (var p in pending.Where(p => !p.res.Pending).ToList())
            {
                pending.Remove(p);
                if (!IsListening) return;
                if (!p.res.Approved)
                {
                    Debug.Log("Client " + p.id + " refused: " + p.res.Reason);
                    if (p.id == 0) { DisconnectReason = p.res.Reason ?? ""; Shutdown(); OnClientDisconnectCallback?.Invoke(0); }
                    else RemotePlayerRefused?.Invoke(p.id, p.res.Reason);
                    continue;
                }
                ConnectedClients[p.id] = new NetworkClient { ClientId = p.id };
                if (p.id == LocalClientId) IsConnectedClient = true;
                OnClientConnectedCallback?.Invoke(p.id);
            }
        }

        /// <summary>Host side: raised when a remote player's request was refused (with the reason).</summary>
        public event Action<ulong, string> RemotePlayerRefused;

        /// <summary>Host side: a remote player asks to join with this connection payload; returns its client id.</summary>
        public ulong RemotePlayerJoin(byte[] payload)
        {
            if (!IsServer) throw new InvalidOperationException("No server is listening.");
            ulong id = nextClientId++;
            RequestApproval(id, payload);
            return id;
        }

        /// <summary>Host side: the remote player leaves.</summary>
        public void RemotePlayerLeave(ulong id)
        {
            pending.RemoveAll(p => p.id == id);
            if (!ConnectedClients.ContainsKey(id)) return;
            ConnectedClients.Remove(id);
            foreach (var no in spawned.Values.Where(o => o.OwnerClientId == id).ToList()) no.DespawnInternal(true);
            OnClientDisconnectCallback?.Invoke(id);
        }

        void Update()
        {
            if (pending.Count > 0) ProcessApprovals();
            if (clientFailAt >= 0 && Time.time >= clientFailAt)
            {
                var t = GetComponent<Transports.UTP.UnityTransport>();
                clientFailAt = -1;
                DisconnectReason = "Failed to connect to server at " + t?.ConnectionData.Address + ":" + t?.ConnectionData.Port + ".";
                IsClient = false;
                OnClientDisconnectCallback?.Invoke(LocalClientId);
            }
        }

        internal void SpawnInSceneObjects()
        {
            foreach (var no in FindObjectsByType<NetworkObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (!no.IsSpawned && no.transform.parent?.GetComponentInParent<NetworkObject>() == null && no.IsSceneObject != false)
                { no.IsSceneObject = true; no.SpawnInternal(0, false, no.gameObject.sceneName != UnityEngine.SceneManagement.SceneManager.DontDestroyScene); }
        }

        internal static ulong NextObjectId() => nextObjectId++;
    }

    public class NotServerException : Exception { public NotServerException(string m) : base(m) { } }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }
        public bool? IsSceneObject { get; internal set; }
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(0, false, destroyWithScene);
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, false, destroyWithScene);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, true, destroyWithScene);

        internal void SpawnInternal(ulong owner, bool player, bool destroyWithScene)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer) throw new NotServerException("Only the server can spawn network objects.");
            if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
            IsSceneObject ??= false;
            NetworkObjectId = NetworkManager.NextObjectId();
            OwnerClientId = owner; IsSpawned = true; IsPlayerObject = player;
            NetworkManager.spawned[NetworkObjectId] = this;
            if (player && nm.ConnectedClients.TryGetValue(owner, out var c)) c.PlayerObject = this;
            if (!destroyWithScene && transform.parent == null) DontDestroyOnLoad(gameObject);
            foreach (var b in Behaviours()) b.InvokeSpawn();
        }

        IEnumerable<NetworkBehaviour> Behaviours() => GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this).ToList();

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            if (!NetworkManager.Singleton.IsServer) throw new NotServerException("Only the server can despawn network objects.");
            DespawnInternal(destroy);
        }

        internal void DespawnInternal(bool destroy)
        {
            if (IsSpawned)
            {
                IsSpawned = false;
                NetworkManager.spawned.Remove(NetworkObjectId);
                foreach (var b in Behaviours()) b.InvokeDespawn();
                if (IsPlayerObject && NetworkManager.Singleton != null && NetworkManager.Singleton.ConnectedClients.TryGetValue(OwnerClientId, out var c) && c.PlayerObject == this) c.PlayerObject = null;
            }
            if (destroy) Destroy(gameObject);
        }

        void OnDestroy() { if (IsSpawned) DespawnInternal(false); }

        /// <summary>
        /// This stub reparents without any checks and always returns true; Netcode's TrySetParent
        /// can refuse, for example when called off the server or on an object that is not spawned,
        /// and then returns false.
        /// </summary>
        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            transform.SetParent(parent, worldPositionStays);
            return true;
        }

        internal static void TransformParentChanged(Transform t)
        {
            var no = t.gameObject.GetComponent<NetworkObject>();
            if (no == null || !no.IsSpawned) return;
            var parent = t.parent ? t.parent.GetComponentInParent<NetworkObject>() : null;
            foreach (var b in no.Behaviours()) b.OnNetworkObjectParentChanged(parent);
        }
    }

    public struct NetworkObjectReference
    {
        readonly ulong id;
        /// <summary>
        /// An object that is not spawned gives a reference with id 0 in this stub; Netcode throws
        /// when a reference is made from a NetworkObject that is not spawned.
        /// </summary>
        public NetworkObjectReference(NetworkObject o) { id = o.NetworkObjectId; }
        public static implicit operator NetworkObjectReference(NetworkObject o) => new(o);
        /// <summary>
        /// The nm argument is ignored in this stub, and the lookup always uses the single shared
        /// spawned table; Netcode looks the object up in the given manager's spawn manager.
        /// </summary>
        public bool TryGet(out NetworkObject o, NetworkManager nm = null) => NetworkManager.spawned.TryGetValue(id, out o);
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject netObj;
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => netObj ? netObj : netObj = GetComponentInParent<NetworkObject>();
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId => NetworkObject ? NetworkObject.OwnerClientId : 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnNetworkObjectParentChanged(NetworkObject parentNetworkObject) { }
        internal void InvokeSpawn() { IsSpawned = true; try { OnNetworkSpawn(); } catch (Exception e) { Engine.onScriptException(e); } }
        internal void InvokeDespawn() { IsSpawned = false; try { OnNetworkDespawn(); } catch (Exception e) { Engine.onScriptException(e); } }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public struct ConnectionAddressData { public string Address; public ushort Port; }
        public ConnectionAddressData ConnectionData = new() { Address = "127.0.0.1", Port = 7777 };
        public void SetConnectionData(string ipv4Address, ushort port)
            => ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port };
    }
}
