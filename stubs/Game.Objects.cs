// Stand-in for the game's world objects and items (global namespace): only the members the mod calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Small in-memory versions of the game's items, inventories, chests, resource nodes, building
/// pieces, wards and ships, which keep their state in fields and read or write it through ZNetView
/// and ZDO. Each class holds only the fields and methods the mod calls; several members are empty,
/// ignore arguments or skip checks that the game's classes make.
/// </summary>
public interface Hoverable
{
    string GetHoverName();
    float GetHoverOffset();
}

/// <summary>What the use key acts on: the player's frame hands the aimed object's one to the player.</summary>
public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public class ItemDrop : MonoBehaviour, Interactable
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { None, Material, Customization, Trophy, TwoHandedWeapon, Bow, Ammo }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.None;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_questItem;
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public HitData.DamageTypes m_damages;
            public int m_toolTier;
            public float m_weight = 1f;
            public Attack m_attack;
            public string m_ammoType = "";
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public bool m_cheated;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsEquipable() => m_shared.m_itemType is ItemType.TwoHandedWeapon or ItemType.Bow;

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        /// <summary>Reads a saved item: prefab hash, stack, durability, quality, variant, crafter, then a flags byte whose bit 0 is the cheat mark.</summary>
        public static ValueTuple<int, ItemData> Load(ZPackage pkg, Version.Item version)
        {
            int prefab = pkg.ReadInt();
            GameObject source = ObjectDB.instance?.GetItemPrefab(prefab);
            ItemData item = source != null ? source.GetComponent<ItemDrop>().m_itemData.Clone() : new ItemData();
            item.m_dropPrefab = source;
            item.m_stack = pkg.ReadInt();
            item.m_durability = pkg.ReadSingle();
            item.m_quality = pkg.ReadInt();
            item.m_variant = pkg.ReadInt();
            item.m_crafterName = pkg.ReadString();
            item.m_cheated = (pkg.ReadByte() & 1) != 0;
            return new ValueTuple<int, ItemData>(prefab, item);
        }

        public void Save(ZPackage pkg)
        {
            pkg.Write(m_dropPrefab != null ? m_dropPrefab.name.GetStableHashCode() : 0);
            pkg.Write(m_stack);
            pkg.Write(m_durability);
            pkg.Write(m_quality);
            pkg.Write(m_variant);
            pkg.Write(m_crafterName);
            pkg.Write((byte)(m_cheated ? 1 : 0));
        }
    }

    protected virtual void Awake()
    {
        s_instances.Add(this);
        m_itemData = m_itemData.Clone();
        if (m_itemData.m_dropPrefab == null) m_itemData.m_dropPrefab = ObjectDB.instance?.GetItemPrefab(Utils.GetPrefabName(gameObject));
        Load();
    }
    protected virtual void OnDestroy() => s_instances.Remove(this);

    public bool IsPiece() => false;

    /// <summary>The use key picks the item up.</summary>
    public bool Interact(Humanoid character, bool repeat, bool alt) => !repeat && character.Pickup(gameObject);

    public void Save()
    {
        ZDO zdo = GetComponent<ZNetView>()?.GetZDO();
        if (zdo == null) return;
        zdo.Set(ZDOVars.s_durability, m_itemData.m_durability);
        zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
        zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
        zdo.Set(ZDOVars.s_variant, m_itemData.m_variant);
        zdo.Set(ZDOVars.s_crafterName, m_itemData.m_crafterName);
    }

    public void Load()
    {
        ZDO zdo = GetComponent<ZNetView>()?.GetZDO();
        if (zdo == null) return;
        m_itemData.m_durability = zdo.GetFloat(ZDOVars.s_durability, m_itemData.m_durability);
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
        m_itemData.m_variant = zdo.GetInt(ZDOVars.s_variant, m_itemData.m_variant);
        m_itemData.m_crafterName = zdo.GetString(ZDOVars.s_crafterName, m_itemData.m_crafterName);
    }

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item.m_dropPrefab == null) return null;
        ItemDrop drop = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        return drop;
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public int m_width = 8;
    public int m_height = 4;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    /// <summary>Whether stack units fit: the room left on stacks of the same item, plus a full stack for each empty slot.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null) return false;
        int max = Math.Max(1, item.m_shared.m_maxStackSize), room = (m_width * m_height - m_inventory.Count) * max;
        foreach (ItemDrop.ItemData held in m_inventory)
            if (Stacks(held, item)) room += Math.Max(0, max - held.m_stack);
        return room >= (stack < 0 ? item.m_stack : stack);
    }

    public bool CanAddItem(GameObject prefab, int stack = -1) => prefab != null && prefab.GetComponent<ItemDrop>() is ItemDrop drop && CanAddItem(drop.m_itemData, stack);

    /// <summary>Tops up the stacks of the same item, then takes the rest into an empty slot; all or nothing.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        foreach (ItemDrop.ItemData held in m_inventory)
        {
            int moved = Stacks(held, item) ? Math.Min(item.m_stack, max - held.m_stack) : 0;
            if (moved <= 0) continue;
            held.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack > 0) m_inventory.Add(item);
        Changed(false, false);
        return true;
    }

    /// <summary>Stacks of one item and quality, both cheat-marked or both not, share a slot.</summary>
    private static bool Stacks(ItemDrop.ItemData held, ItemDrop.ItemData item)
        => held != item && held.m_shared.m_name == item.m_shared.m_name && held.m_quality == item.m_quality && held.m_cheated == item.m_cheated && !held.m_equipped;

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return false;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        if (removed) Changed(false, false);
        return removed;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed(false, false);
        return true;
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality)) continue;
            int take = Math.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed(false, false);
    }

    public ItemDrop.ItemData GetAmmoItem(string ammoName) => m_inventory.Find(item => item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && item.m_shared.m_ammoType == ammoName);

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.m_shared.m_weight * item.m_stack;
        return weight;
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        return count;
    }

    /// <summary>
    /// Empty in this stub, unlike the game, where it recomputes the total weight and notifies the
    /// inventory's listeners, so nothing reacts to changes here.
    /// </summary>
    public void Changed(bool updateWeight, bool updateCraft) { }

    /// <summary>A saved inventory: a version, the item count, then each item as ItemData.Load reads it.</summary>
    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        int count = pkg.ReadUShort();
        m_inventory.Clear();
        for (int i = 0; i < count; i++) m_inventory.Add(ItemDrop.ItemData.Load(pkg, (Version.Item)version).Item2);
        Changed(false, false);
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(110);
        pkg.Write((ushort)m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory) item.Save(pkg);
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public Container m_currentContainer;
    private bool m_visible;

    protected virtual void Awake() => instance = this;
    protected virtual void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsVisible() => instance != null && instance.m_visible;

    /// <summary>The inventory key (Tab) shows the player's inventory, or hides the window.</summary>
    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Tab)) return;
        if (m_visible) Hide();
        else Show(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        m_currentContainer = container;
        m_visible = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_currentContainer = null;
        m_visible = false;
    }
}

public enum DestructibleType { None, Default, Tree, Character, Everything }

public class DropTable
{
    public class DropData
    {
        public GameObject m_item;
    }

    public List<DropData> m_drops = new List<DropData>();

    public List<GameObject> GetDropList() => m_drops.ConvertAll(drop => drop.m_item);
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class Destructible : MonoBehaviour
{
    public ZNetView m_nview;
    public float m_health = 1f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
    public GameObject m_spawnWhenDestroyed;
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public bool m_firstFrame = true;
    public bool m_destroyed;

    protected virtual void Awake() => m_nview = GetComponent<ZNetView>();

    // Hits count from the object's second frame on.
    private void Update() => m_firstFrame = false;

    public DestructibleType GetDestructibleType() => m_destructibleType;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // The raw total damage is subtracted here, with no check against m_minToolTier and no use
        // of m_damages; the game checks the tool tier, applies the damage modifiers, and on death
        // spawns drops and removes the object.
        if (m_firstFrame || m_destroyed || m_nview == null || !m_nview.IsValid()) return;
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f) m_destroyed = true;
    }
}

public class MineRock : MonoBehaviour
{
    public ZNetView m_nview;
    public float m_health = 2f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public DropTable m_dropItems = new DropTable();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public Collider[] m_hitAreas;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = GetComponentsInChildren<Collider>();
    }

    public float GetHealth() => m_health;
    public Collider GetHitArea(int index) => m_hitAreas != null && index >= 0 && index < m_hitAreas.Length ? m_hitAreas[index] : null;
    public int GetAreaIndex(Collider area) => m_hitAreas == null ? -1 : Array.IndexOf(m_hitAreas, area);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        int index = GetAreaIndex(hit.m_hitCollider);
        if (index >= 0) RPC_Hit(0L, hit, index);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Hit(long sender, HitData hit, int hitAreaIndex)
    {
        // No tool-tier check or damage modifiers here, unlike the game's handler, which also runs
        // only on the owner.
        if (m_nview == null || !m_nview.IsValid()) return;
        string key = "Health" + hitAreaIndex.ToString();
        float health = m_nview.GetZDO().GetFloat(key, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(key, health);
        m_hitEffect.Create(hit.m_point, Quaternion.identity);
        if (health > 0f) return;
        m_destroyedEffect.Create(hit.m_point, Quaternion.identity);
        Collider area = GetHitArea(hitAreaIndex);
        area.enabled = false;
        foreach (GameObject item in m_dropItems.GetDropList()) Instantiate(item, area.bounds.center, Quaternion.identity);
    }
}

public class MineRock5 : MonoBehaviour
{
    public class HitArea
    {
        public Collider m_collider;
        public float m_health;
    }

    public ZNetView m_nview;
    public float m_health = 80f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public DropTable m_dropItems = new DropTable();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public List<HitArea> m_hitAreas;
    public uint m_lastDataRevision;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = new List<HitArea>();
        foreach (Collider collider in GetComponentsInChildren<Collider>()) m_hitAreas.Add(new HitArea { m_collider = collider, m_health = m_health });
    }

    public HitArea GetHitArea(int index) => m_hitAreas != null && index >= 0 && index < m_hitAreas.Count ? m_hitAreas[index] : null;
    public int GetAreaIndex(Collider area) => m_hitAreas == null ? -1 : m_hitAreas.FindIndex(a => a.m_collider == area);
    /// <summary>
    /// Empty in this stub, unlike the game, which reads each area's health from the ZDO; area
    /// health here lives only in memory.
    /// </summary>
    public void LoadHealth() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        int index = GetAreaIndex(hit.m_hitCollider);
        if (index >= 0) DamageArea(index, hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DamageArea(int hitAreaIndex, HitData hit)
    {
        HitArea area = GetHitArea(hitAreaIndex);
        if (area == null || area.m_health <= 0f) return false;
        // Health is lowered on the in-memory HitArea only and never written to the ZDO, so it is
        // lost when the object reloads.
        area.m_health -= hit.GetTotalDamage();
        m_hitEffect.Create(hit.m_point, Quaternion.identity);
        if (area.m_health > 0f) return true;
        m_destroyedEffect.Create(hit.m_point, Quaternion.identity);
        area.m_collider.enabled = false;
        foreach (GameObject item in m_dropItems.GetDropList()) Instantiate(item, area.m_collider.bounds.center, Quaternion.identity);
        return true;
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public string m_name = "";
    public Requirement[] m_resources = new Requirement[0];
    public long m_creator;
    public ZNetView m_nview;

    protected virtual void Awake() => m_nview = GetComponent<ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }
}

public class WearNTear : MonoBehaviour
{
    private static readonly List<WearNTear> s_allInstances = new List<WearNTear>();
    public float m_health = 100f;
    private ZNetView m_nview;

    protected virtual void Awake()
    {
        s_allInstances.Add(this);
        m_nview = GetComponent<ZNetView>();
    }

    protected virtual void OnDestroy() => s_allInstances.Remove(this);

    public static List<WearNTear> GetAllInstances() => s_allInstances;

    public bool Repair()
    {
        if (m_nview == null || !m_nview.IsValid()) return false;
        if (m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) >= m_health) return false;
        m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        return true;
    }

    /// <summary>
    /// The blockDrop argument is ignored and no resources are dropped; the game's version drops the
    /// piece's resources unless blockDrop is set.
    /// </summary>
    public void Remove(bool blockDrop = false)
    {
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
    }
}

public class Container : MonoBehaviour, Interactable
{
    private readonly Inventory m_inventory = new Inventory();
    public uint m_lastRevision;
    private ZNetView m_nview;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Load();
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Reads the saved items again once the saved data has changed since the last load or save.</summary>
    public void Load()
    {
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        if (zdo == null || zdo.DataRevision == m_lastRevision) return;
        byte[] items = zdo.GetByteArray(ZDOVars.s_items);
        if (items != null) m_inventory.Load(new ZPackage(items));
        m_lastRevision = zdo.DataRevision;
    }

    public void Save()
    {
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        if (zdo == null) return;
        ZPackage pkg = new ZPackage();
        m_inventory.Save(pkg);
        zdo.Set(ZDOVars.s_items, pkg.GetArray());
        m_lastRevision = zdo.DataRevision;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckAccess(long playerID) => GetComponent<Piece>() is not Piece piece || piece.m_creator == playerID;

    /// <summary>The use key opens the chest in the inventory window, past the wards around it and the chest's own access.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || character is not Player player) return false;
        if (!PrivateArea.CheckAccess(transform.position)) return true;
        if (!CheckAccess(player.GetPlayerID()))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_cantopen");
            return true;
        }
        Load();
        InventoryGui.instance?.Show(this);
        return true;
    }
}

/// <summary>A bed: the use key puts the player to sleep while sleeping is allowed.</summary>
public class Bed : MonoBehaviour, Interactable
{
    public bool Interact(Humanoid human, bool repeat, bool alt)
    {
        if (repeat || human is not Player player) return false;
        if (EnvMan.instance == null || !EnvMan.instance.CalculateCanSleep())
        {
            player.Message(MessageHud.MessageType.Center, "$msg_cantsleep");
            return false;
        }
        player.m_sleeping = true;
        player.Message(MessageHud.MessageType.Center, "$msg_sleeping");
        return true;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    protected virtual void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item != null && item.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.Find(item => item != null && item.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(status => status.m_nameHash == nameHash);
}

public class ShipControlls : MonoBehaviour, Interactable
{
    private long m_user;
    public long GetUser() => m_user;

    /// <summary>The use key takes the helm of the ship, or gives it up when this player holds it.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user is not Player player) return false;
        Ship ship = GetComponentInParent<Ship>();
        bool release = player.m_controlledShip == ship;
        m_user = release ? 0L : player.GetPlayerID();
        player.m_controlledShip = release ? null : ship;
        return true;
    }
}

public class Ship : MonoBehaviour
{
    public ShipControlls m_shipControlls;
    public ZNetView m_nview;
    public float m_sailForce;
    public float m_windAngle;
    public float m_sailSize = 10f;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_shipControlls = GetComponentInChildren<ShipControlls>();
    }

    public bool IsOwner() => m_nview != null && m_nview.IsValid() && m_nview.IsOwner();

    // The owner's frame while someone steers: the sail fills, the wind indicator turns, and the sail's force moves
    // the ship, with the local player along when they steer it.
    private void FixedUpdate()
    {
        if (m_shipControlls == null || m_shipControlls.GetUser() == 0L || !IsOwner()) return;
        UpdateSail();
        GetWindAngle();
        Vector3 move = GetSailForce(m_sailSize, Time.deltaTime) * Time.deltaTime;
        transform.position += move;
        if (Player.m_localPlayer != null && Player.m_localPlayer.GetControlledShip() == this) Player.m_localPlayer.transform.position += move;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetSailForce(float sailSize, float dt)
    {
        Vector3 windDir = EnvMan.instance.GetWindDir();
        return windDir * sailSize * GetWindAngleFactor();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWindAngleFactor()
    {
        Vector3 windDir = EnvMan.instance.GetWindDir();
        Vector3 forward = transform.forward;
        return Mathf.Clamp01((windDir.x * forward.x + windDir.y * forward.y + windDir.z * forward.z) * 0.5f + 0.5f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSail()
    {
        Vector3 windDir = EnvMan.instance.GetWindDir();
        m_sailForce = windDir.magnitude;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWindAngle()
    {
        Vector3 windDir = EnvMan.instance.GetWindDir();
        Vector3 forward = transform.forward;
        return m_windAngle = (float)(Math.Atan2(windDir.x, windDir.z) - Math.Atan2(forward.x, forward.z)) * Mathf.Rad2Deg;
    }
}

public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;

    protected virtual void Awake() => m_allAreas.Add(this);
    protected virtual void OnDestroy() => m_allAreas.Remove(this);

    /// <summary>Whether the local player may act at the point: every ward whose area reaches it must grant access.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        // Every ward in the list counts here, whether or not it is switched on; the game skips
        // wards that are disabled.
        foreach (PrivateArea area in m_allAreas)
            if (Vector3.Distance(area.transform.position, point) < area.m_radius + radius && !area.HaveLocalAccess())
            {
                if (flash) Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$piece_noaccess");
                return false;
            }
        return true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveLocalAccess() => Player.m_localPlayer != null && GetComponent<Piece>()?.m_creator == Player.m_localPlayer.GetPlayerID();
}

public class Pickable : MonoBehaviour
{
    public bool m_picked;
    public void SetPicked(bool picked) => m_picked = picked;
}

public class ItemStand : MonoBehaviour
{
    public StatusEffect m_guardianPower;
}

public class OfferingBowl : MonoBehaviour { }
public class BossStone : MonoBehaviour { }
public class TombStone : MonoBehaviour { }
public class TreeBase : MonoBehaviour { }
public class Growup : MonoBehaviour { }
public class CreatureSpawner : MonoBehaviour { }
public class SpawnArea : MonoBehaviour { }
public class TriggerPersistentEventOnDestroy : MonoBehaviour { }
public class Turret : MonoBehaviour { }
public class Valkyrie : MonoBehaviour { }
public class Vegvisir : MonoBehaviour { }
public class ConditionalObject : MonoBehaviour { }

public class Fish : MonoBehaviour
{
    public bool m_outOfWater;
    public bool IsOutOfWater() => m_outOfWater;
}

public class VisEquipment : MonoBehaviour
{
    private int m_chestItem, m_helmetItem, m_legItem, m_shoulderItem, m_shoulderVariant, m_utilityItem;
    private int m_leftItem, m_leftVariant, m_leftQuality, m_rightItem, m_rightQuality;

    public void SetChestItem(int hash) => Save("ChestItem", m_chestItem = hash);
    public void SetHelmetItem(int hash) => Save("HelmetItem", m_helmetItem = hash);
    public void SetLegItem(int hash) => Save("LegItem", m_legItem = hash);
    public void SetShoulderItem(int hash, int variant) { Save("ShoulderItem", m_shoulderItem = hash); Save("ShoulderItemVariant", m_shoulderVariant = variant); }
    public void SetUtilityItem(int hash) => Save("UtilityItem", m_utilityItem = hash);
    public void SetLeftItem(int hash, int variant, int quality) { Save("LeftItem", m_leftItem = hash); Save("LeftItemVariant", m_leftVariant = variant); m_leftQuality = quality; }
    public void SetRightItem(int hash, int quality) { Save("RightItem", m_rightItem = hash); m_rightQuality = quality; }

    private void Save(string key, int value) => GetComponent<ZNetView>()?.GetZDO()?.Set(key, value);
}
