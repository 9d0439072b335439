/*
 * Captures a networked object's prefab, transform and every typed key/value field of its data
 * record, so the object can be rebuilt later. Of reads the live record, and Pack and Unpack
 * convert the seven typed sections to and from base64 text in one fixed order. The Drop and
 * SetVector helpers edit fields before rebuilding. Create makes a fresh record, fills it, and
 * instantiates the prefab with that record attached. The prefab and transform are not part of the
 * packed text, so an unpacked snapshot holds prefab 0 and a default position and rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CyriBex.Cheats;

/// <summary>Every persisted field of a lost fixed object, so its replacement is complete.</summary>
internal sealed class ObjectSnap
{
    internal int Prefab;
    /// <summary>
    /// Each type is kept as an ordered list of hash/value pairs, and Pack, Unpack and Create all
    /// walk them in order.
    /// </summary>
    internal readonly List<KeyValuePair<int, float>> Floats = new();
    internal readonly List<KeyValuePair<int, Vector3>> Vectors = new();
    internal readonly List<KeyValuePair<int, Quaternion>> Quaternions = new();
    internal readonly List<KeyValuePair<int, int>> Ints = new();
    internal readonly List<KeyValuePair<int, long>> Longs = new();
    internal readonly List<KeyValuePair<int, string>> Strings = new();
    internal readonly List<KeyValuePair<int, byte[]>> Bytes = new();
    internal Vector3 Position;
    internal Quaternion Rotation;

    internal static ObjectSnap Of(ZDO zdo)
    {
        // The prefab and transform are read straight from the record, and the typed fields come
        // from the extra-data store below.
        var snap = new ObjectSnap { Prefab = zdo.GetPrefab(), Position = zdo.GetPosition(),
            Rotation = zdo.GetRotation() };
        FastIterableKeyValues<int, float> floats = default;
        FastIterableKeyValues<int, Vector3> vectors = default;
        FastIterableKeyValues<int, Quaternion> quaternions = default;
        FastIterableKeyValues<int, int> ints = default;
        FastIterableKeyValues<int, long> longs = default;
        FastIterableKeyValues<int, string> strings = default;
        FastIterableKeyValues<int, byte[]> bytes = default;
        ZDOConnection connection = default;
        // One call fills all seven typed views for this id. The connection output is read but not
        // stored.
        ZDOExtraData.GetData(zdo.m_uid, ref floats, ref vectors, ref quaternions,
            ref ints, ref longs, ref strings, ref bytes, ref connection);
        Fill(floats, snap.Floats);
        Fill(vectors, snap.Vectors);
        Fill(quaternions, snap.Quaternions);
        Fill(ints, snap.Ints);
        Fill(longs, snap.Longs);
        Fill(strings, snap.Strings);
        // Byte arrays are cloned, so later changes to the live record's arrays cannot alter the
        // snapshot. The other types are value types or immutable strings.
        for (var i = 0; i < bytes.Count; i++)
            snap.Bytes.Add(new KeyValuePair<int, byte[]>(bytes[i].Key, (byte[])bytes[i].Value.Clone()));
        return snap;
    }

    private static void Fill<T>(FastIterableKeyValues<int, T> from, List<KeyValuePair<int, T>> into)
    {
        for (var i = 0; i < from.Count; i++) into.Add(from[i]);
    }

    /// <summary>
    /// The copy gets new lists, but AddRange copies only the pairs, so both snapshots share the
    /// same byte arrays.
    /// </summary>
    internal ObjectSnap Copy()
    {
        var snap = new ObjectSnap { Prefab = Prefab, Position = Position, Rotation = Rotation };
        snap.Floats.AddRange(Floats);
        snap.Vectors.AddRange(Vectors);
        snap.Quaternions.AddRange(Quaternions);
        snap.Ints.AddRange(Ints);
        snap.Longs.AddRange(Longs);
        snap.Strings.AddRange(Strings);
        snap.Bytes.AddRange(Bytes);
        return snap;
    }

    internal string Pack()
    {
        // Each section is a count followed by key/value pairs, ordered floats, vectors,
        // quaternions, ints, longs, strings, bytes. Unpack reads the same order, so the two must
        // change together.
        var pkg = new ZPackage();
        pkg.Write(Floats.Count);
        foreach (var kv in Floats) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(Vectors.Count);
        foreach (var kv in Vectors) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(Quaternions.Count);
        foreach (var kv in Quaternions) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(Ints.Count);
        foreach (var kv in Ints) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(Longs.Count);
        foreach (var kv in Longs) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(Strings.Count);
        foreach (var kv in Strings) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(Bytes.Count);
        foreach (var kv in Bytes) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        return pkg.GetBase64();
    }

    // Upper bound on an accepted packed snapshot.
    private const int MaxPacked = 256 * 1024;

    internal static ObjectSnap Unpack(string text)
    {
        // Null, empty, or longer than 262,144 characters returns null before any parsing.
        if (string.IsNullOrEmpty(text) || text.Length > MaxPacked) return null;
        var snap = new ObjectSnap();
        try
        {
            var pkg = new ZPackage(text);
            // A zero or negative count skips its section. A truncated or malformed package throws,
            // and the catch then returns null instead of a partial snapshot.
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Floats.Add(new KeyValuePair<int, float>(pkg.ReadInt(), pkg.ReadSingle()));
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Vectors.Add(new KeyValuePair<int, Vector3>(pkg.ReadInt(), pkg.ReadVector3()));
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Quaternions.Add(new KeyValuePair<int, Quaternion>(pkg.ReadInt(), pkg.ReadQuaternion()));
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Ints.Add(new KeyValuePair<int, int>(pkg.ReadInt(), pkg.ReadInt()));
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Longs.Add(new KeyValuePair<int, long>(pkg.ReadInt(), pkg.ReadLong()));
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Strings.Add(new KeyValuePair<int, string>(pkg.ReadInt(), pkg.ReadString()));
            for (var count = pkg.ReadInt(); count > 0; count--)
                snap.Bytes.Add(new KeyValuePair<int, byte[]>(pkg.ReadInt(), pkg.ReadByteArray()));
        }
        catch (Exception) { return null; }
        return snap;
    }

    /// <summary>
    /// RemoveAll drops every pair with the hash, duplicates included.
    /// </summary>
    internal void DropInt(int hash) { Ints.RemoveAll(pair => pair.Key == hash); }
    internal void DropString(int hash) { Strings.RemoveAll(pair => pair.Key == hash); }
    internal void DropLong(int hash) { Longs.RemoveAll(pair => pair.Key == hash); }

    internal void SetVector(int hash, Vector3 value)
    {
        // Removing first leaves the hash exactly once, holding the new value.
        Vectors.RemoveAll(pair => pair.Key == hash);
        Vectors.Add(new KeyValuePair<int, Vector3>(hash, value));
    }

    internal ZNetView Create()
    {
        // Returns null before creating any record if the scene, the prefab, its view or the record
        // manager is missing.
        var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(Prefab) : null;
        if (prefab == null || prefab.GetComponent<ZNetView>() == null || ZDOMan.instance == null) return null;
        var view = prefab.GetComponent<ZNetView>();
        var zdo = ZDOMan.instance.CreateNewZDO(Position, Prefab);
        // The persistence, distance and type flags come from the prefab's view, not from the
        // snapshot.
        zdo.Persistent = view.m_persistent;
        zdo.Distant = view.m_distant;
        zdo.Type = view.m_type;
        zdo.SetPrefab(Prefab);
        zdo.SetRotation(Rotation);
        // Fields are written in section order, after the prefab and rotation.
        foreach (var kv in Floats) zdo.Set(kv.Key, kv.Value);
        foreach (var kv in Vectors) zdo.Set(kv.Key, kv.Value);
        foreach (var kv in Quaternions) zdo.Set(kv.Key, kv.Value);
        foreach (var kv in Ints) zdo.Set(kv.Key, kv.Value);
        foreach (var kv in Longs) zdo.Set(kv.Key, kv.Value);
        foreach (var kv in Strings) zdo.Set(kv.Key, kv.Value);
        foreach (var kv in Bytes) zdo.Set(kv.Key, kv.Value);
        // Instantiate with the ZDO attached, so Awake sees the whole state.
        ZNetView.m_useInitZDO = true;
        ZNetView.m_initZDO = zdo;
        GameObject instance;
        // The finally block clears the static init fields even if Instantiate throws, so later
        // spawns do not pick up this record.
        try { instance = Object.Instantiate(prefab, Position, Rotation); }
        finally { ZNetView.m_initZDO = null; ZNetView.m_useInitZDO = false; }
        // Returns null when instantiation produced nothing.
        return instance != null ? instance.GetComponent<ZNetView>() : null;
    }
}
