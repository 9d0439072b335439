// Stand-in for the game's world types (global namespace): zones, environment, map; only the members the mod calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector2s : IEquatable<Vector2s>
{
    public short x;
    public short y;
    public bool Equals(Vector2s other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2s other && Equals(other);
    public override int GetHashCode() => x * 65536 + y;
    public static bool operator ==(Vector2s a, Vector2s b) => a.Equals(b);
    public static bool operator !=(Vector2s a, Vector2s b) => !a.Equals(b);
}

public class ZoneSystem : MonoBehaviour
{
    public const float c_ZoneSize = 64f;
    public class ClearArea { }
    public static Vector2s GetZone(Vector3 point) => new Vector2s { x = (short)Mathf.FloorToInt((point.x + c_ZoneSize / 2f) / c_ZoneSize), y = (short)Mathf.FloorToInt((point.z + c_ZoneSize / 2f) / c_ZoneSize) };
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }
}

// Placeholders still to fill:
public class EnvMan{ public void CalculateCanSleep(){} public void FixedUpdate(){} public void GetCurrentEnvironment(){} public void GetEnvironmentOverride(){} public void SkipToMorning(){} }
public class EnvSetup{}
public class Game{ public void UpdateNoMap(){} public void UpdateSleeping(){} }
public class Hud{}
public class Minimap{ public void OnDestroy(){} public void Start(){} }
public class RandomEvent{}
public class TerrainComp{}
