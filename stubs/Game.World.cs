// Stand-in for the game's world types (global namespace): zones, environment, map; only the members the mod calls.
using System;
using System.Collections.Generic;
using TMPro;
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

public struct AssetReference<T> where T : UnityEngine.Object
{
    public T m_asset;
    public AssetReference(T asset) { m_asset = asset; }
    public bool IsValid => m_asset != null;
    public string name => m_asset != null ? m_asset.name : "";
}

public enum GlobalKeys { NoRandomEvents, NoMap }

public enum PlayerStatType { CreatureTamed }

public class ZoneSystem : MonoBehaviour
{
    public const float c_ZoneSize = 64f;
    public static ZoneSystem instance;

    public enum SpawnMode { Full, Client, Ghost }

    public class ClearArea
    {
        public Vector3 m_center;
        public float m_radius;
        public ClearArea(Vector3 p, float r) { m_center = p; m_radius = r; }
    }

    public class ZoneData
    {
        public GameObject m_root;
    }

    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName = "";
        public AssetReference<GameObject> m_prefab;
        public float m_exteriorRadius = 10f;
        public float m_interiorRadius = 10f;
    }

    public class ZoneVegetation
    {
        public string m_name = "";
        public bool m_enable = true;
        public GameObject m_prefab;
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();
    public Dictionary<Vector2s, LocationInstance> m_locationInstances = new Dictionary<Vector2s, LocationInstance>();
    public Dictionary<Vector2s, ZoneData> m_zones = new Dictionary<Vector2s, ZoneData>();
    public HashSet<Vector2s> m_generatedZones = new HashSet<Vector2s>();
    private readonly Dictionary<string, string> m_globalKeys = new Dictionary<string, string>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static Vector2s GetZone(Vector3 point) => new Vector2s { x = (short)Mathf.FloorToInt((point.x + c_ZoneSize / 2f) / c_ZoneSize), y = (short)Mathf.FloorToInt((point.z + c_ZoneSize / 2f) / c_ZoneSize) };

    public static Vector3 GetZonePos(Vector2s id) => new Vector3(id.x * c_ZoneSize, 0f, id.y * c_ZoneSize);

    public bool IsZoneLoaded(Vector3 point) => m_zones.ContainsKey(GetZone(point));

    public bool IsZoneGenerated(Vector2s zoneID) => m_generatedZones.Contains(zoneID);

    /// <summary>Whether a piece stands in the column over or under the point.</summary>
    public bool IsBlocked(Vector3 p)
    {
        RaycastHit[] hits = new RaycastHit[64];
        int count = Physics.RaycastNonAlloc(new Vector3(p.x, p.y + 2000f, p.z), new Vector3(0f, -1f, 0f), hits, 4000f, ~0);
        for (int i = 0; i < count; i++)
            if (hits[i].collider.GetComponentInParent<Piece>() != null) return true;
        return false;
    }

    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = p.y;
        if (!m_zones.TryGetValue(GetZone(p), out ZoneData zone) || zone.m_root == null) return false;
        Heightmap map = zone.m_root.GetComponentInChildren<Heightmap>();
        if (map == null) return false;
        height = map.GetHeight(p);
        return true;
    }

    /// <summary>Makes each networked part of the location's prefab at its place around pos.</summary>
    public void SpawnLocation(ZoneLocation location, int seed, Vector3 pos, Quaternion rot, SpawnMode mode, List<GameObject> spawnedGhostObjects, bool cheated)
    {
        if (location.m_prefab.m_asset == null) return;
        foreach (ZNetView part in location.m_prefab.m_asset.GetComponentsInChildren<ZNetView>(true))
            UnityEngine.Object.Instantiate(part.gameObject, pos + rot * part.transform.localPosition, rot * part.transform.rotation);
    }

    /// <summary>Ten of each vegetation entry at spots in the zone rolled from the zone id, on the ground, outside the clear areas.</summary>
    public void PlaceVegetation(Vector2s zoneID, Vector3 zoneCenterPos, Transform parent, Heightmap hmap, List<ClearArea> clearAreas, SpawnMode mode, List<GameObject> spawnedObjects)
    {
        System.Random roll = new System.Random(zoneID.GetHashCode());
        foreach (ZoneVegetation entry in m_vegetation)
            for (int i = 0; i < 10; i++)
            {
                Vector3 spot = zoneCenterPos + new Vector3((float)roll.NextDouble() * c_ZoneSize - c_ZoneSize / 2f, 0f, (float)roll.NextDouble() * c_ZoneSize - c_ZoneSize / 2f);
                spot.y = hmap.GetHeight(spot);
                if (!entry.m_enable || entry.m_prefab == null || clearAreas.Exists(area => Utils.DistanceXZ(area.m_center, spot) < area.m_radius)) continue;
                GameObject made = UnityEngine.Object.Instantiate(entry.m_prefab, spot, Quaternion.identity);
                made.transform.SetParent(parent);
                spawnedObjects.Add(made);
            }
    }

    /// <summary>
    /// Sends nothing in this stub, whereas the game's version sends the location icons to the given
    /// peer.
    /// </summary>
    public void SendLocationIcons(long peer) { }

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.ContainsKey(key.ToString().ToLowerInvariant());

    public void SetGlobalKey(GlobalKeys key) => RPC_SetGlobalKey(0L, key.ToString().ToLowerInvariant());

    public void SetGlobalKey(GlobalKeys key, float value)
    {
        RPC_SetGlobalKey(0L, key.ToString().ToLowerInvariant() + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (key == GlobalKeys.NoRandomEvents) Game.m_eventRate = value;
    }

    public void RemoveGlobalKey(GlobalKeys key)
    {
        m_globalKeys.Remove(key.ToString().ToLowerInvariant());
        if (key == GlobalKeys.NoRandomEvents) Game.m_eventRate = 1f;
        Game.instance?.UpdateNoMap();
    }

    private void RPC_SetGlobalKey(long sender, string name)
    {
        int split = name.IndexOf(' ');
        if (split < 0) m_globalKeys[name] = "";
        else m_globalKeys[name.Substring(0, split)] = name.Substring(split + 1);
        Game.instance?.UpdateNoMap();
    }
}

public class Heightmap : MonoBehaviour
{
    public static List<Heightmap> s_heightmaps = new List<Heightmap>();

    public class BuildData
    {
        public float[] m_baseHeights;
    }

    public int m_width = 32;
    public float m_scale = 1f;
    public bool m_isDistantLod;
    public BuildData m_buildData;
    private TerrainComp m_terrainCompiler;

    public bool IsDistantLod => m_isDistantLod;

    private void Awake() => s_heightmaps.Add(this);

    private void OnDestroy() => s_heightmaps.Remove(this);

    public float GetHeight(Vector3 p)
    {
        if (m_buildData == null || m_buildData.m_baseHeights == null) return transform.position.y;
        int side = m_width + 1;
        int ix = Mathf.Clamp(Mathf.RoundToInt((p.x - transform.position.x) / m_scale + m_width * 0.5f), 0, m_width);
        int iz = Mathf.Clamp(Mathf.RoundToInt((p.z - transform.position.z) / m_scale + m_width * 0.5f), 0, m_width);
        int index = iz * side + ix;
        float height = m_buildData.m_baseHeights[index] + transform.position.y;
        if (m_terrainCompiler != null && m_terrainCompiler.m_initialized) height += m_terrainCompiler.m_levelDelta[index] + m_terrainCompiler.m_smoothDelta[index];
        return height;
    }

    public TerrainComp GetAndCreateTerrainCompiler()
    {
        if (m_terrainCompiler != null) return m_terrainCompiler;
        GameObject holder = new GameObject("_TerrainCompiler");
        holder.transform.position = transform.position;
        holder.AddComponent<ZNetView>();
        TerrainComp compiler = holder.AddComponent<TerrainComp>();
        int count = (m_width + 1) * (m_width + 1);
        compiler.m_hmap = this;
        compiler.m_size = m_width * m_scale;
        compiler.m_modifiedHeight = new bool[count];
        compiler.m_modifiedPaint = new bool[count];
        compiler.m_levelDelta = new float[count];
        compiler.m_smoothDelta = new float[count];
        compiler.m_paintMask = new Color[count];
        compiler.m_initialized = true;
        m_terrainCompiler = compiler;
        return compiler;
    }

    /// <summary>
    /// Does nothing in this stub, whereas the game's heightmap schedules a rebuild when poked.
    /// </summary>
    public void Poke(int priority, bool delayed) { }
}

public class TerrainComp : MonoBehaviour
{
    public ZNetView m_nview;
    public Heightmap m_hmap;
    public bool m_initialized;
    public float m_size = 32f;
    public int m_operations;
    public Vector3 m_lastOpPoint;
    public float m_lastOpRadius;
    public bool[] m_modifiedHeight = new bool[0];
    public bool[] m_modifiedPaint = new bool[0];
    public float[] m_levelDelta = new float[0];
    public float[] m_smoothDelta = new float[0];
    public Color[] m_paintMask = new Color[0];

    private void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>
    /// Saves nothing in this stub, whereas the game's terrain compiler writes its edits to its
    /// network object.
    /// </summary>
    public void Save(bool delayed) { }
}

public class ClutterSystem : MonoBehaviour
{
    public static ClutterSystem instance;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Leaves the grass as it is in this stub, whereas the game rebuilds the grass in the given
    /// area.
    /// </summary>
    public void ResetGrass(Vector3 center, float radius) { }
}

public class EnvSetup
{
    public string m_name = "";
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public EnvSetup m_currentEnv;
    public string m_forceEnv = "";
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    public long m_environmentPeriod;
    public long m_dayLengthSec = 1200L;
    public Vector3 m_windDir = Vector3.forward;
    public float m_windIntensity = 0.5f;
    /// <summary>Degrees a second the wind turns, and the change of its strength a second (it turns back at 0.1 and 1).</summary>
    public float m_windTurn = 6f;
    public float m_windGust = 0.1f;
    private bool m_skipTime;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public float m_smoothDayFraction;

    public void FixedUpdate()
    {
        m_skipTime = false;
        m_smoothDayFraction = GetDayFraction();
        SwitchEnvironment();
        float dt = Time.deltaTime;
        m_windDir = Quaternion.Euler(0f, m_windTurn * dt, 0f) * m_windDir;
        if (m_windIntensity + m_windGust * dt is > 1f or < 0.1f) m_windGust = -m_windGust;
        m_windIntensity += m_windGust * dt;
    }

    /// <summary>The forced environment, else the natural one: here the first of the list.</summary>
    private void SwitchEnvironment()
    {
        string name = GetEnvironmentOverride();
        m_currentEnv = string.IsNullOrEmpty(name) ? m_environments.Find(env => env != null) ?? m_currentEnv : GetEnv(name) ?? m_currentEnv;
    }

    public EnvSetup GetEnv(string name) => m_environments.Find(env => env != null && env.m_name == name);

    public EnvSetup GetCurrentEnvironment() => string.IsNullOrEmpty(m_forceEnv) ? m_currentEnv : GetEnv(m_forceEnv) ?? m_currentEnv;

    public string GetEnvironmentOverride() => string.IsNullOrEmpty(m_forceEnv) ? null : m_forceEnv;

    public void ForceInstantEnvironmentSwitch() => SwitchEnvironment();

    /// <summary>
    /// Returns the fraction unchanged in this stub, whereas the game remaps it so that day and
    /// night do not take equal shares of the cycle.
    /// </summary>
    public float RescaleDayFraction(float fraction) => fraction;

    public float GetDayFraction()
    {
        if (m_debugTimeOfDay) return m_debugTime;
        if (ZNet.instance == null || m_dayLengthSec <= 0) return 0.5f;
        return RescaleDayFraction((float)(ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec));
    }

    public static bool IsAfternoon()
    {
        if (instance == null) return false;
        float fraction = instance.GetDayFraction();
        return fraction >= 0.5f && fraction < 0.75f;
    }

    public static bool IsNight()
    {
        if (instance == null) return false;
        float fraction = instance.GetDayFraction();
        return fraction < 0.25f || fraction >= 0.75f;
    }

    public bool CalculateCanSleep() => IsAfternoon() || IsNight();

    public bool IsTimeSkipping() => m_skipTime;

    /// <summary>
    /// Only raises a flag in this stub, and the next FixedUpdate clears it again; no time passes,
    /// whereas in the game skipping moves the clock on to morning.
    /// </summary>
    public void SkipToMorning() => m_skipTime = true;

    public Vector3 GetWindDir() => m_windDir;

    public float GetWindIntensity() => m_windIntensity;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static bool m_noMap;
    public static int m_worldLevel;
    public static float m_eventRate = 1f;
    public static float m_staminaRegenRate = 1f;
    public string m_StartLocation = "";
    public float m_worldLevelMineHPMultiplier = 1f;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (ZNet.instance != null && ZNet.instance.IsServer()) UpdateSleeping();
    }

    public void UpdateNoMap() => m_noMap = ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap);

    /// <summary>On the host: once every player sleeps and sleeping is allowed, the night is skipped and the sleepers wake.</summary>
    public void UpdateSleeping()
    {
        EnvMan env = EnvMan.instance;
        if (env == null || env.IsTimeSkipping() || !(EnvMan.IsAfternoon() || EnvMan.IsNight())) return;
        if (Player.s_players.Count == 0 || Player.s_players.Exists(player => !player.m_sleeping)) return;
        env.SkipToMorning();
        foreach (Player player in Player.s_players) player.m_sleeping = false;
    }

    /// <summary>
    /// Counts nothing in this stub, whereas the game adds the amount to the player's stat.
    /// </summary>
    public void IncrementPlayerStat(PlayerStatType stat, float amount = 1f) { }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public bool m_userHidden;
    public GameObject m_rootObject;
    private TMP_Text m_stats;

    private void Awake()
    {
        instance = this;
        if (m_rootObject == null) m_rootObject = gameObject;
        m_stats = new GameObject("Stats", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        m_stats.transform.SetParent(m_rootObject.transform);
    }

    // The local player's health, stamina and eitr as the frame left them.
    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        m_stats.text = player == null ? "" : string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "Health {0:0.#}  Stamina {1:0.#}  Eitr {2:0.#}", player.GetHealth(), player.m_stamina, player.m_eitr);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class HotkeyBar : MonoBehaviour
{
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Only writes the text to the console and ignores type, amount and icon, whereas the game
    /// shows the message on the HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) => Console.WriteLine(text);
}

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3 }
    public enum MapMode { None, Small, Large }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
        public Splatform.PlatformUserID m_author;
    }

    public static Minimap instance;
    public Material m_mapSmallShader = new Material();
    public Material m_mapLargeShader = new Material();
    public GameObject m_smallRoot;
    public Texture2D m_fogTexture;
    public MapMode m_mode = MapMode.Small;
    public int m_textureSize = 256;
    public float m_pixelSize = 64f;
    public bool[] m_explored;
    public bool[] m_exploredOthers;
    public List<PinData> m_pins = new List<PinData>();

    private void Awake()
    {
        instance = this;
        m_explored = new bool[m_textureSize * m_textureSize];
        m_exploredOthers = new bool[m_textureSize * m_textureSize];
        m_fogTexture = new Texture2D(m_textureSize, m_textureSize);
    }

    public void Start()
    {
        m_mapSmallShader.SetTexture(Shader.PropertyToID("_FogTex"), m_fogTexture);
        m_mapLargeShader.SetTexture(Shader.PropertyToID("_FogTex"), m_fogTexture);
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>The map key (M) opens and closes the large map; while the world has no map, neither map shows.</summary>
    private void Update()
    {
        if (Game.m_noMap) m_mode = MapMode.None;
        else if (Input.GetKeyDown(KeyCode.M)) m_mode = m_mode == MapMode.Large ? MapMode.Small : MapMode.Large;
        else if (m_mode == MapMode.None) m_mode = MapMode.Small;
        if (m_smallRoot != null) m_smallRoot.SetActive(m_mode == MapMode.Small);
    }

    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    public void WorldToPixel(Vector3 p, out int px, out int py)
    {
        px = Mathf.RoundToInt(p.x / m_pixelSize + m_textureSize / 2);
        py = Mathf.RoundToInt(p.z / m_pixelSize + m_textureSize / 2);
    }

    public void Explore(Vector3 p, float radius)
    {
        int half = (int)Mathf.Ceil(radius / m_pixelSize);
        WorldToPixel(p, out int x, out int y);
        for (int v = y - half; v <= y + half; v++)
            for (int u = x - half; u <= x + half; u++)
                if (u >= 0 && v >= 0 && u < m_textureSize && v < m_textureSize && new Vector2(u - x, v - y).magnitude <= half)
                {
                    m_explored[v * m_textureSize + u] = true;
                    m_fogTexture.SetPixel(u, v, new Color32(0, 255, 255, 255));
                }
        m_fogTexture.Apply();
    }

    public void ExploreAll()
    {
        for (int v = 0; v < m_textureSize; v++)
            for (int u = 0; u < m_textureSize; u++)
            {
                m_explored[v * m_textureSize + u] = true;
                m_fogTexture.SetPixel(u, v, new Color32(0, 255, 255, 255));
            }
        m_fogTexture.Apply();
    }

    public void Reset()
    {
        for (int v = 0; v < m_textureSize; v++)
            for (int u = 0; u < m_textureSize; u++)
            {
                m_explored[v * m_textureSize + u] = false;
                m_fogTexture.SetPixel(u, v, new Color32(255, 255, 255, 255));
            }
        m_fogTexture.Apply();
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID, Splatform.PlatformUserID author)
    {
        PinData pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_save = save, m_checked = isChecked, m_ownerID = ownerID, m_author = author };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}

public class RandomEvent
{
    public string m_name = "";
    public bool m_enabled = true;
    public bool m_devDisabled;
    public string m_startMessage = "";
    public Vector3 m_pos;
}

public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;
    public List<RandomEvent> m_events = new List<RandomEvent>();
    public RandomEvent m_forcedEvent;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ResetRandomEvent() => m_forcedEvent = null;

    public void SetRandomEventByName(string name, Vector3 pos)
    {
        RandomEvent ev = m_events.Find(e => e != null && e.m_name == name);
        if (ev == null) return;
        ev.m_pos = pos;
        m_forcedEvent = ev;
    }
}

public class Room : MonoBehaviour
{
}

public class DungeonDB : MonoBehaviour
{
    public class RoomData
    {
        public AssetReference<Room> m_prefab;
        public int Hash => m_prefab.name.GetStableHashCode();
    }

    public static DungeonDB instance;
    public List<RoomData> m_rooms = new List<RoomData>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static List<RoomData> GetRooms() => instance != null ? instance.m_rooms : new List<RoomData>();
}

public class DungeonGenerator : MonoBehaviour
{
    public static int m_forceSeed = int.MinValue;
    public static List<Room> m_placedRooms = new List<Room>();
    public static List<Transform> m_openConnections = new List<Transform>();
    public static List<Transform> m_doorConnections = new List<Transform>();
    public ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>Makes each networked part of the room's prefab at its place around pos.</summary>
    public void PlaceRoom(DungeonDB.RoomData room, Vector3 pos, Quaternion rot, Transform fromConnection, ZoneSystem.SpawnMode mode)
    {
        if (room.m_prefab.m_asset == null) return;
        foreach (ZNetView part in room.m_prefab.m_asset.GetComponentsInChildren<ZNetView>(true))
            UnityEngine.Object.Instantiate(part.gameObject, pos + rot * part.transform.localPosition, rot * part.transform.rotation);
    }
}

public class Location : MonoBehaviour
{
    public static List<Location> s_allLocations = new List<Location>();
    public bool m_clearArea = true;
    public float m_exteriorRadius = 20f;

    private void Awake() => s_allLocations.Add(this);

    private void OnDestroy() => s_allLocations.Remove(this);
}

public class LocationProxy : MonoBehaviour
{
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    /// <summary>
    /// Gives 0 for every point in this stub, whereas the game's generator computes the terrain
    /// height at the world position.
    /// </summary>
    public float GetHeight(float wx, float wy) => 0f;
}

public class Localization
{
    public static Localization instance = new Localization();
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>
    /// Looks up the whole text as one key and otherwise returns it unchanged, whereas the game
    /// replaces each $ token inside the text.
    /// </summary>
    public string Localize(string text) => text != null && m_words.TryGetValue(text, out string word) ? word : text;
}

public static class PlayerProfile
{
    public static bool s_bypassCheatChecks;
}

public static class Version
{
    public enum Item { }
}

public static class ZInput
{
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }

    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float dx = v1.x - v0.x;
        float dz = v1.z - v0.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    public static string GetPath(Transform t)
    {
        string path = t.name;
        for (Transform parent = t.parent; parent != null; parent = parent.parent) path = parent.name + "/" + path;
        return path;
    }
}

namespace Splatform
{
    public struct PlatformUserID
    {
    }
}
