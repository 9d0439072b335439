// Stand-in for the game's network objects (global namespace): ZDOs kept in memory, a local host, RPCs delivered in-process.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>FNV-1a over the UTF-16 units: the same number for the same text in every run.</summary>
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
        {
            hash = (hash ^ c) * 16777619;
        }
        return (int)hash;
    }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default(ZDOID);
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() => UserID == 0 && ID == 0;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object o) => o is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

public struct SimulationDistance { }

public struct ZDOConnection { }

/// <summary>An ordered key/value view, as the typed sections of a ZDO are handed out.</summary>
public struct FastIterableKeyValues<K, V>
{
    private readonly List<KeyValuePair<K, V>> _pairs;
    public FastIterableKeyValues(List<KeyValuePair<K, V>> pairs) { _pairs = pairs; }
    public int Count => _pairs == null ? 0 : _pairs.Count;
    public KeyValuePair<K, V> this[int index] => _pairs[index];
}

public class ZDO
{
    public enum ObjectType { Default, Prioritized, Solid, Terrain }

    public ZDOID m_uid;
    public bool Persistent;
    public bool Distant;
    public ObjectType Type;
    public uint DataRevision;
    private int _prefab;
    private Vector3 _position;
    private Quaternion _rotation = Quaternion.identity;
    private long _owner;
    internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
    internal readonly Dictionary<int, Vector3> Vectors = new Dictionary<int, Vector3>();
    internal readonly Dictionary<int, Quaternion> Quaternions = new Dictionary<int, Quaternion>();
    internal readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
    internal readonly Dictionary<int, long> Longs = new Dictionary<int, long>();
    internal readonly Dictionary<int, string> Strings = new Dictionary<int, string>();
    internal readonly Dictionary<int, byte[]> Bytes = new Dictionary<int, byte[]>();

    private void Put<T>(Dictionary<int, T> into, int hash, T value)
    {
        into[hash] = value;
        DataRevision++;
    }

    private static T Get<T>(Dictionary<int, T> from, int hash, T fallback) => from.TryGetValue(hash, out T v) ? v : fallback;

    public void Set(int hash, float value) => Put(Floats, hash, value);
    public void Set(int hash, Vector3 value) => Put(Vectors, hash, value);
    public void Set(int hash, Quaternion value) => Put(Quaternions, hash, value);
    public void Set(int hash, int value, bool okForNotOwner = false) => Put(Ints, hash, value);
    public void Set(int hash, long value) => Put(Longs, hash, value);
    public void Set(int hash, string value) => Put(Strings, hash, value);
    public void Set(int hash, byte[] value) => Put(Bytes, hash, value);
    public void Set(int hash, bool value) => Set(hash, value ? 1 : 0);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);

    public float GetFloat(int hash, float fallback = 0f) => Get(Floats, hash, fallback);
    public float GetFloat(string name, float fallback = 0f) => GetFloat(name.GetStableHashCode(), fallback);
    public Vector3 GetVec3(int hash, Vector3 fallback) => Get(Vectors, hash, fallback);
    public Quaternion GetQuaternion(int hash, Quaternion fallback) => Get(Quaternions, hash, fallback);
    public int GetInt(int hash, int fallback = 0) => Get(Ints, hash, fallback);
    public int GetInt(string name, int fallback = 0) => GetInt(name.GetStableHashCode(), fallback);
    public bool GetBool(int hash, bool fallback = false) => Ints.TryGetValue(hash, out int v) ? v != 0 : fallback;
    public long GetLong(int hash, long fallback = 0) => Get(Longs, hash, fallback);
    public string GetString(int hash, string fallback = "") => Get(Strings, hash, fallback);
    public string GetString(string name, string fallback = "") => GetString(name.GetStableHashCode(), fallback);
    public byte[] GetByteArray(int hash, byte[] fallback = null) => Get(Bytes, hash, fallback);
    public byte[] GetByteArray(string name, byte[] fallback = null) => GetByteArray(name.GetStableHashCode(), fallback);

    public int GetPrefab() => _prefab;
    public void SetPrefab(int prefab) { _prefab = prefab; DataRevision++; }
    public Vector3 GetPosition() => _position;
    public void SetPosition(Vector3 position) => _position = position;
    public Quaternion GetRotation() => _rotation;
    public void SetRotation(Quaternion rotation) { _rotation = rotation; DataRevision++; }
    public long GetOwner() => _owner;
    public void SetOwner(long owner) => _owner = owner;
    public bool HasOwner() => _owner != 0;
    public bool IsOwner() => _owner == ZDOMan.GetSessionID();

    internal static FastIterableKeyValues<int, T> View<T>(Dictionary<int, T> from) => new FastIterableKeyValues<int, T>(new List<KeyValuePair<int, T>>(from));
}

/// <summary>The game keeps ZDO fields beside the ZDO; here they live on the ZDO and are handed out by id.</summary>
public static class ZDOExtraData
{
    public static void GetData(ZDOID id, ref FastIterableKeyValues<int, float> floats, ref FastIterableKeyValues<int, Vector3> vectors,
        ref FastIterableKeyValues<int, Quaternion> quaternions, ref FastIterableKeyValues<int, int> ints, ref FastIterableKeyValues<int, long> longs,
        ref FastIterableKeyValues<int, string> strings, ref FastIterableKeyValues<int, byte[]> bytes, ref ZDOConnection connection)
    {
        ZDO zdo = ZDOMan.instance?.GetZDO(id);
        if (zdo == null) return;
        floats = ZDO.View(zdo.Floats);
        vectors = ZDO.View(zdo.Vectors);
        quaternions = ZDO.View(zdo.Quaternions);
        ints = ZDO.View(zdo.Ints);
        longs = ZDO.View(zdo.Longs);
        strings = ZDO.View(zdo.Strings);
        bytes = ZDO.View(zdo.Bytes);
    }
}

public class ZDOMan
{
    public static ZDOMan instance;
    private static long s_sessionID;
    public uint m_nextUid = 1;
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public ZDOMan(long sessionID)
    {
        s_sessionID = sessionID;
        instance = this;
    }

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefab)
    {
        ZDO zdo = new ZDO { m_uid = new ZDOID(s_sessionID, m_nextUid++) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefab);
        zdo.SetOwner(s_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => id.IsNone() ? null : m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo != null) m_objectsByID.Remove(zdo.m_uid);
    }

    public void FindSectorObjects(Vector2s sector, SimulationDistance distance, List<ZDO> sectorObjects, List<ZDO> distantSectorObjects)
    {
        foreach (ZDO zdo in m_objectsByID.Values)
        {
            if (ZoneSystem.GetZone(zdo.GetPosition()) == sector) sectorObjects.Add(zdo);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream _stream = new MemoryStream();
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage()
    {
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        _writer.Write(data);
        _stream.Position = 0;
    }

    public ZPackage(string base64) : this(Convert.FromBase64String(base64)) { }

    public void Write(int v) => _writer.Write(v);
    public void Write(uint v) => _writer.Write(v);
    public void Write(ushort v) => _writer.Write(v);
    public void Write(byte v) => _writer.Write(v);
    public void Write(float v) => _writer.Write(v);
    public void Write(long v) => _writer.Write(v);
    public void Write(bool v) => _writer.Write(v);
    public void Write(string v) => _writer.Write(v ?? "");
    public void Write(Vector3 v) { _writer.Write(v.x); _writer.Write(v.y); _writer.Write(v.z); }
    public void Write(Quaternion v) { _writer.Write(v.x); _writer.Write(v.y); _writer.Write(v.z); _writer.Write(v.w); }
    public void Write(ZDOID v) { _writer.Write(v.UserID); _writer.Write(v.ID); }
    public void Write(byte[] v) { _writer.Write(v.Length); _writer.Write(v); }
    public void Write(ZPackage v) => Write(v.GetArray());

    public int ReadInt() => _reader.ReadInt32();
    public ushort ReadUShort() => _reader.ReadUInt16();
    public byte ReadByte() => _reader.ReadByte();
    public uint ReadUInt() => _reader.ReadUInt32();
    public float ReadSingle() => _reader.ReadSingle();
    public long ReadLong() => _reader.ReadInt64();
    public bool ReadBool() => _reader.ReadBoolean();
    public string ReadString() => _reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
    public Quaternion ReadQuaternion() => new Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
    public ZDOID ReadZDOID() => new ZDOID(_reader.ReadInt64(), _reader.ReadUInt32());

    public byte[] ReadByteArray()
    {
        int length = _reader.ReadInt32();
        if (length < 0 || length > _stream.Length - _stream.Position) throw new EndOfStreamException();
        return _reader.ReadBytes(length);
    }

    public ZPackage ReadPackage() => new ZPackage(ReadByteArray());
    public byte[] GetArray() => _stream.ToArray();
    public string GetBase64() => Convert.ToBase64String(GetArray());
    public int GetPos() => (int)_stream.Position;
    public void SetPos(int pos) => _stream.Position = pos;
    public int Size() => (int)_stream.Length;
}

public interface ISocket
{
    string GetHostName();
}

/// <summary>A peer's connection; here it holds only the host id it answers with.</summary>
public class ZSocket : ISocket
{
    private readonly string m_hostName;
    public ZSocket(string hostName) { m_hostName = hostName; }
    public string GetHostName() => m_hostName;
}

public class ZNetPeer
{
    public long m_uid;
    public ISocket m_socket;
    public string m_playerName = "";
    public ZDOID m_characterID;
    public Vector3 m_refPos;
    public bool m_publicRefPos = true;
    public bool m_ready = true;

    public bool IsReady() => m_ready;
}

public class World
{
    public string m_name = "";
    public string m_seedName = "";
    public int m_seed;
}

/// <summary>The local host: this process is the server and the only client.</summary>
public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
        public bool m_publicPosition;
        public Vector3 m_position;
    }

    public static ZNet instance;
    public static World World;
    public bool m_dedicated;
    /// <summary>False makes this peer a client of another host.</summary>
    public bool m_server = true;
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public readonly List<string> m_adminList = new List<string>();
    public double m_netTime;

    private void Awake() => instance = this;

    private void Update() => m_netTime += Time.deltaTime;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsServer() => m_server;
    public bool IsDedicated() => m_dedicated;
    public List<ZNetPeer> GetPeers() => new List<ZNetPeer>(m_peers);
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);
    public bool IsAdmin(string hostName) => m_adminList.Contains(hostName);
    public bool LocalPlayerIsAdminOrHost() => IsServer();
    public double GetTimeSeconds() => m_netTime;

    public List<PlayerInfo> GetPlayerList()
    {
        List<PlayerInfo> list = new List<PlayerInfo>();
        Player local = Player.m_localPlayer;
        if (local != null)
        {
            list.Add(new PlayerInfo { m_name = local.GetPlayerName(), m_characterID = local.GetZDOID(), m_publicPosition = true, m_position = local.transform.position });
        }
        foreach (ZNetPeer peer in m_peers)
        {
            list.Add(new PlayerInfo { m_name = peer.m_playerName, m_characterID = peer.m_characterID, m_publicPosition = peer.m_publicRefPos, m_position = peer.m_refPos });
        }
        return list;
    }
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    public static bool m_useInitZDO;
    public static ZDO m_initZDO;
    private static readonly List<ZNetView> s_ghostInit = new List<ZNetView>();
    public bool m_persistent = true;
    public bool m_distant;
    public ZDO.ObjectType m_type;
    public bool m_syncInitialScale;
    private ZDO m_zdo;
    private Dictionary<string, Delegate> _rpcs = new Dictionary<string, Delegate>();

    private void Awake()
    {
        _rpcs = new Dictionary<string, Delegate>();
        m_zdo = null;
        if (m_forceDisableInit || ZDOMan.instance == null)
        {
            s_ghostInit.Add(this);
            return;
        }
        if (m_useInitZDO && m_initZDO != null)
        {
            m_zdo = m_initZDO;
            transform.position = m_zdo.GetPosition();
            transform.rotation = m_zdo.GetRotation();
            if (m_syncInitialScale) transform.localScale = m_zdo.GetVec3(ZDOVars.s_scaleHash, transform.localScale);
        }
        else
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
            m_zdo.Persistent = m_persistent;
            m_zdo.Distant = m_distant;
            m_zdo.Type = m_type;
            m_zdo.SetRotation(transform.rotation);
            if (m_syncInitialScale) m_zdo.Set(ZDOVars.s_scaleHash, transform.localScale);
        }
        ZNetScene.instance?.AddInstance(m_zdo, this);
    }

    /// <summary>The owner writes the object's moved position into its saved data each frame.</summary>
    private void Update()
    {
        if (m_zdo != null && m_zdo.IsOwner() && m_zdo.GetPosition() != transform.position) m_zdo.SetPosition(transform.position);
    }

    private void OnDestroy()
    {
        if (m_zdo != null) ZNetScene.instance?.RemoveInstance(m_zdo);
    }

    /// <summary>Ghosts made while init was off stay without a ZDO; their list is dropped.</summary>
    public static void FinishGhostInit() => s_ghostInit.Clear();

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (m_zdo != null) m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
        if (m_zdo != null) m_zdo.Set(ZDOVars.s_scaleHash, scale);
    }

    public void Register(string name, Action<long> handler) => _rpcs[name] = handler;
    public void Register<T>(string name, Action<long, T> handler) => _rpcs[name] = handler;
    public void Register<T, U>(string name, Action<long, T, U> handler) => _rpcs[name] = handler;

    public void InvokeRPC(string name, params object[] args) => Invoke(ZDOMan.GetSessionID(), name, args);

    internal bool Invoke(long sender, string name, object[] args)
    {
        if (!_rpcs.TryGetValue(name, out Delegate handler)) return false;
        object[] all = new object[args.Length + 1];
        all[0] = sender;
        args.CopyTo(all, 1);
        handler.DynamicInvoke(all);
        return true;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    public readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name)
    {
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null && prefab.name == name) return prefab;
        }
        foreach (GameObject prefab in m_nonNetViewPrefabs)
        {
            if (prefab != null && prefab.name == name) return prefab;
        }
        return null;
    }

    public GameObject GetPrefab(int hash)
    {
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null && prefab.name.GetStableHashCode() == hash) return prefab;
        }
        return null;
    }

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    internal void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo);

    public ZNetView FindInstance(ZDO zdo) => zdo != null && m_instances.TryGetValue(zdo, out ZNetView view) ? view : null;

    public GameObject FindInstance(ZDOID id)
    {
        ZNetView view = FindInstance(ZDOMan.instance?.GetZDO(id));
        return view != null ? view.gameObject : null;
    }

    /// <summary>Destroys the object and its ZDO.</summary>
    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        ZDO zdo = view != null ? view.GetZDO() : null;
        UnityEngine.Object.Destroy(go);
        if (zdo != null)
        {
            m_instances.Remove(zdo);
            ZDOMan.instance?.DestroyZDO(zdo);
        }
    }
}

/// <summary>Routed calls; with one process every target is here, so a call runs its handler at once.</summary>
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

    public ZRoutedRpc() { instance = this; }

    public long GetServerPeerID() => ZDOMan.GetSessionID();

    public void Register(string name, Action<long> handler) => _handlers[name] = handler;
    public void Register<T>(string name, Action<long, T> handler) => _handlers[name] = handler;
    public void Register<T, U>(string name, Action<long, T, U> handler) => _handlers[name] = handler;
    public void Register<T, U, V>(string name, Action<long, T, U, V> handler) => _handlers[name] = handler;

    public void InvokeRoutedRPC(string method, params object[] args) => InvokeRoutedRPC(GetServerPeerID(), method, args);

    public void InvokeRoutedRPC(long target, string method, params object[] args) => InvokeRoutedRPC(target, ZDOID.None, method, args);

    public void InvokeRoutedRPC(long target, ZDOID targetZDO, string method, params object[] args)
    {
        long self = ZDOMan.GetSessionID();
        if (target != self && target != Everybody) return;
        // A package arrives as the bytes that were sent, read from the start.
        args = Array.ConvertAll(args, arg => arg is ZPackage package ? new ZPackage(package.GetArray()) : arg);
        if (!targetZDO.IsNone())
        {
            ZNetView view = ZNetScene.instance?.FindInstance(ZDOMan.instance?.GetZDO(targetZDO));
            if (view != null) view.Invoke(self, method, args);
            return;
        }
        if (!_handlers.TryGetValue(method, out Delegate handler)) return;
        object[] all = new object[args.Length + 1];
        all[0] = self;
        args.CopyTo(all, 1);
        handler.DynamicInvoke(all);
    }
}

public static class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_stamina = "stamina".GetStableHashCode();
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_item = "item".GetStableHashCode();
    public static readonly int s_itemData = "itemData".GetStableHashCode();
    public static readonly int s_scaleHash = "scale".GetStableHashCode();
    public static readonly int s_roomData = "roomData".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_cheated = "cheated".GetStableHashCode();
    public static readonly int s_cheatedQueued = "cheatedQueued".GetStableHashCode();
    public static readonly int s_ammo = "ammo".GetStableHashCode();
    public static readonly int s_ammoType = "ammoType".GetStableHashCode();
    public static readonly int s_variant = "variant".GetStableHashCode();
    public static readonly int s_quality = "quality".GetStableHashCode();
    public static readonly int s_spawnTime = "spawntime".GetStableHashCode();
    public static readonly int s_sleeping = "sleeping".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_aliveTime = "alive_time".GetStableHashCode();
    public static readonly int s_addedDefaultItems = "addedDefaultItems".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_maxHealth = "max_health".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_durability = "durability".GetStableHashCode();
    public static readonly int s_stack = "stack".GetStableHashCode();
    public static readonly int s_crafterName = "crafterName".GetStableHashCode();
}
