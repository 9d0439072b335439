// Stand-in for the game's characters, their AI, skills, hits and status effects (global namespace): only the members the mod calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();
    public string m_name = "";
    public bool m_boss;
    public float m_health = 100f;
    public float m_jumpStaminaUsage = 10f;
    public ZNetView m_nview;
    public SEMan m_seman = new SEMan();
    protected bool m_dead;
    private float m_maxHealth = 100f;
    private int m_level = 1;
    private bool m_tamed;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_seman = new SEMan();
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null) return;
        ZDO zdo = m_nview.GetZDO();
        if (zdo != null)
        {
            m_maxHealth = zdo.GetFloat(ZDOVars.s_maxHealth, m_maxHealth);
            m_health = zdo.GetFloat(ZDOVars.s_health, m_health);
            m_level = zdo.GetInt(ZDOVars.s_level, m_level);
            m_tamed = zdo.GetBool(ZDOVars.s_tamed, m_tamed);
        }
        m_nview.Register<HitData>("RPC_Damage", (sender, hit) => { GetBaseAI()?.SetAggravated(true, BaseAI.AggravatedReason.Damage); SetHealth(m_health - hit.GetTotalDamage()); CheckDeath(); });
        m_nview.Register<float, bool>("RPC_Heal", (sender, amount, showText) => Heal(amount, showText));
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character character in s_characters)
            if (Vector3.Distance(character.transform.position, point) < radius) characters.Add(character);
    }

    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public BaseAI GetBaseAI() => GetComponent<BaseAI>();
    public SEMan GetSEMan() => m_seman;
    public virtual bool IsPlayer() => false;
    public bool IsBoss() => m_boss;
    public bool IsDead() => m_dead;
    public bool IsTamed() => m_tamed;
    public void SetTamed(bool tamed) { m_tamed = tamed; m_nview?.GetZDO()?.Set(ZDOVars.s_tamed, tamed); }
    public float GetHealth() => m_health;
    public void SetHealth(float health) { m_health = Mathf.Min(health, m_maxHealth); m_nview?.GetZDO()?.Set(ZDOVars.s_health, m_health); }
    public float GetMaxHealth() => m_maxHealth;
    public void SetMaxHealth(float health) { m_maxHealth = health; m_nview?.GetZDO()?.Set(ZDOVars.s_maxHealth, health); }
    public void SetLevel(int level) { m_level = level; m_nview?.GetZDO()?.Set(ZDOVars.s_level, level); }
    public void Heal(float hp, bool showText = true) => SetHealth(m_health + hp);
    public void Damage(HitData hit) => m_nview?.InvokeRPC("RPC_Damage", hit);
    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void UseStamina(float v) { }
    public virtual bool HaveEitr(float amount = 0f) => true;
    public virtual void UseEitr(float v) { }

    /// <summary>A jump takes place with the stamina for it (or forced), and OnJump pays for it.</summary>
    public void Jump(bool force = false)
    {
        if (force || HaveStamina(m_jumpStaminaUsage)) OnJump();
    }

    public virtual void OnJump() { }

    public void CheckDeath()
    {
        if (m_dead || m_health > 0f) return;
        m_dead = true;
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public Attack m_currentAttack;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public ItemDrop.ItemData GetLeftItem() => m_leftItem;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? m_leftItem;
    public bool InAttack() => m_currentAttack != null;

    /// <summary>Starts a copy of the current weapon's attack, unless one runs or the attack's Start refuses.</summary>
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (InAttack() || weapon?.m_shared.m_attack == null) return false;
        Attack attack = weapon.m_shared.m_attack.Clone();
        if (!attack.Start(this, weapon)) return false;
        m_currentAttack = attack;
        return true;
    }

    protected void UpdateAttack(float dt)
    {
        if (m_currentAttack == null) return;
        m_currentAttack.Update(dt);
        if (m_currentAttack.IsDone()) m_currentAttack = null;
    }

    /// <summary>
    /// Always equips into the right hand in this stub, whatever the item's type, and ignores
    /// triggerEquipEffects, unlike the game, which chooses the slot from the item's type.
    /// </summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (!item.IsEquipable()) return false;
        UnequipItem(m_rightItem);
        m_rightItem = item;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        item.m_equipped = false;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
    }

    /// <summary>Takes the whole stack into the inventory, or nothing while it does not fit.</summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null) return false;
        drop.Load();
        ItemDrop.ItemData item = drop.m_itemData;
        int stack = item.m_stack;
        if (!m_inventory.AddItem(item))
        {
            (this as Player)?.Message(MessageHud.MessageType.Center, "$inventory_full");
            return false;
        }
        ZNetScene.instance.Destroy(go);
        (this as Player)?.Message(MessageHud.MessageType.TopLeft, "$msg_added " + Localization.instance.Localize(item.m_shared.m_name) + " x" + stack);
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();
    public enum PlacementStatus { Valid, Invalid, BlockedByPlayer, NoBuildZone, PrivateZone, MoreSpace, NoTeleportArea, ExtensionMissingStation, WrongBiome, NeedCultivated, NeedDirt }
    public PlacementStatus m_placementStatus;
    public GameObject m_placementGhost;
    public Transform m_eye;
    public int m_interactMask = ~0;
    public int m_removeRayMask = ~0;
    public int m_placeRayMask = ~0;
    public float m_maxInteractDistance = 5f;
    public float m_maxPlaceDistance = 5f;
    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    public float m_eitr;
    public float m_maxEitr;
    public float m_runSpeed = 7f;
    public float m_runStaminaDrain = 10f;
    public float m_sneakStaminaDrain = 5f;
    public float m_staminaRegen = 5f;
    public float m_staminaRegenDelay = 1f;
    public float m_staminaRegenTimeMultiplier = 1f;
    public float m_staminaRegenTimer;
    public float m_eitrRegen = 2f;
    public float m_eitrRegenDelay = 1f;
    public float m_eitrRegenTimer;
    public float m_maxCarryWeight = 300f;
    public bool m_crouchToggled;
    public bool m_wallRunning;
    public bool m_godMode;
    public bool m_ghostMode;
    public bool m_debugFly;
    public bool m_noPlacementCost;
    public bool m_noCarryWeight;
    public bool m_noDurability;
    public bool m_swimming;
    public bool m_onGround = true;
    public bool m_inInterior;
    public bool m_teleporting;
    public bool m_sleeping;
    /// <summary>The piece placement mode builds (the host's `build NAME`); null outside placement mode.</summary>
    public Piece m_buildPiece;
    public float m_placeStamina = 5f;
    public long m_playerID = 1;
    public Ship m_controlledShip;
    private readonly Skills m_skills = new Skills();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_eye = transform;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
    }

    // The local player's frame, as the game's player controller drives it from the keys the host presses
    // (the README lists them): movement and attacks, then placement, then the use key, then the stats.
    private void Update()
    {
        if (this != m_localPlayer || !TakeInput()) return;
        float dt = Time.deltaTime;
        UpdateMotion(dt);
        UpdatePlacement(true, dt);
        if (Input.GetKeyDown(KeyCode.E) && GetHoverObject() is GameObject hover) hover.GetComponentInParent<Interactable>()?.Interact(this, false, false);
        UpdateStats(dt);
    }

    // Run (LeftShift), jump (Space), crouch (LeftControl), attack (Mouse0), the hotbar (Alpha1 to Alpha8).
    // In placement mode the attack key belongs to placement.
    private void UpdateMotion(float dt)
    {
        for (int slot = 1; slot <= 8; slot++)
            if (Input.GetKeyDown(KeyCode.Alpha0 + slot)) UseHotbarItem(slot);
        if (Input.GetKey(KeyCode.LeftShift))
        {
            transform.position += m_eye.forward * (m_runSpeed * GetRunSpeedFactor() * dt);
            CheckRun(m_eye.forward, dt);
        }
        if (Input.GetKeyDown(KeyCode.Space)) Jump();
        m_crouchToggled = Input.GetKey(KeyCode.LeftControl);
        UpdateCrouch(dt);
        if (Input.GetKeyDown(KeyCode.Mouse0) && m_placementGhost == null) StartAttack(null, false);
        UpdateAttack(dt);
    }

    /// <summary>The hotbar slot (1 to 8) is that inventory slot: its weapon or tool is equipped, or put away when it is.</summary>
    public void UseHotbarItem(int index)
    {
        List<ItemDrop.ItemData> items = GetInventory().GetAllItems();
        if (index > items.Count) return;
        ItemDrop.ItemData item = items[index - 1];
        if (item.m_equipped) UnequipItem(item);
        else EquipItem(item);
    }

    /// <summary>The nearest object the eye looks at within reach.</summary>
    public GameObject GetHoverObject() => EyeRay(m_maxInteractDistance, m_interactMask, out RaycastHit hit) ? hit.collider.gameObject : null;

    /// <summary>The nearest hit of the eye's ray within range, the player's own colliders left out.</summary>
    private bool EyeRay(float range, int mask, out RaycastHit nearest)
    {
        RaycastHit[] hits = new RaycastHit[16];
        int count = Physics.RaycastNonAlloc(m_eye.position, m_eye.forward, hits, range, mask);
        nearest = default;
        bool found = false;
        for (int i = 0; i < count; i++)
            if (hits[i].collider.GetComponentInParent<Player>() != this && (!found || hits[i].distance < nearest.distance))
            {
                nearest = hits[i];
                found = true;
            }
        return found;
    }

    public override bool IsPlayer() => true;
    public string GetPlayerName() => m_name;
    public long GetPlayerID() => m_playerID;
    public Skills GetSkills() => m_skills;
    public Ship GetControlledShip() => m_controlledShip;

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player closest = null;
        foreach (Player player in s_players)
        {
            float distance = Vector3.Distance(player.transform.position, point);
            if (distance < maxRange && (closest == null || distance < Vector3.Distance(closest.transform.position, point))) closest = player;
        }
        return closest;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.instance?.ShowMessage(type, msg, amount, icon);

    /// <summary>
    /// Moves the player at once and always returns true in this stub, unlike the game, where a
    /// teleport runs over time instead of setting the transform immediately.
    /// </summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    public float GetMaxStamina() => m_maxStamina;
    public float GetMaxEitr() => m_maxEitr;
    public void AddStamina(float v) => m_stamina = Mathf.Min(m_maxStamina, m_stamina + v);
    public void AddEitr(float v) => m_eitr = Mathf.Min(m_maxEitr, m_eitr + v);
    public override void UseEitr(float v)
    {
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }
    public override bool HaveEitr(float amount = 0f) => m_eitr > amount;
    public override void UseStamina(float v)
    {
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }
    public override bool HaveStamina(float amount = 0f) => m_stamina > amount;

    /// <summary>Stamina and eitr come back once their delay since the last use has run out; stamina not
    /// while swimming, attacking, dodging, wall running or encumbered.</summary>
    public void UpdateStats(float dt)
    {
        if (m_staminaRegenTimer > 0f) m_staminaRegenTimer -= dt;
        else if (!(IsSwimming() && !IsOnGround()) && !InAttack() && !InDodge() && !m_wallRunning && !IsEncumbered())
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + (m_staminaRegen + (1f - m_stamina / m_maxStamina) * m_staminaRegen * m_staminaRegenTimeMultiplier) * dt * Game.m_staminaRegenRate);
        m_nview.GetZDO()?.Set(ZDOVars.s_stamina, m_stamina);
        if (m_eitrRegenTimer > 0f) m_eitrRegenTimer -= dt;
        else m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_eitrRegen * dt);
    }
    /// <summary>
    /// InDodge, InIntro and IsBlocking are fixed at false in this stub, where the game reports the
    /// player's actual dodge, intro and block state.
    /// </summary>
    public bool InDodge() => false;
    public bool InIntro() => false;
    public bool IsBlocking() => false;
    public bool IsEncumbered() => GetInventory().GetTotalWeight() > m_maxCarryWeight;
    public bool IsSwimming() => m_swimming;
    public bool IsOnGround() => m_onGround;
    public bool InInterior() => m_inInterior;
    public bool IsTeleporting() => m_teleporting;
    /// <summary>
    /// Fixed at true in this stub, unlike the game, which returns false while menus, chat or other
    /// UI hold the input.
    /// </summary>
    public bool TakeInput() => true;
    public bool InGodMode() => m_godMode;
    public bool InGhostMode() => m_ghostMode;
    public bool IsDebugFlying() => m_debugFly;
    public bool NoCostCheat() => m_noPlacementCost;
    /// <summary>
    /// Fixed at 1 in this stub, unlike the game, where the factor depends on the player's run skill
    /// and equipment.
    /// </summary>
    public float GetRunSpeedFactor() => 1f;
    public bool NoCarryWeightCheat() => m_noCarryWeight;
    public bool NoDurabilityCheat() => m_noDurability;
    /// <summary>
    /// Empty in this stub, unlike the game, which recolours the ghost to show whether the spot is
    /// valid.
    /// </summary>
    public void SetPlacementGhostValid(bool valid) { }

    /// <summary>Puts the ghost at the aim and decides whether it may be placed there.</summary>
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null) return;
        bool aimed = PieceRayTest(out Vector3 point);
        m_placementGhost.SetActive(aimed);
        m_placementStatus = PlacementStatus.Valid;
        if (!aimed)
        {
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        m_placementGhost.transform.position = point;
        if (Location.s_allLocations.Exists(location => Vector3.Distance(location.transform.position, point) < location.m_exteriorRadius))
            m_placementStatus = PlacementStatus.NoBuildZone;
        if (m_placementStatus == PlacementStatus.Valid && !PrivateArea.CheckAccess(point, 0f, flashGuardStone))
            m_placementStatus = PlacementStatus.PrivateZone;
        if (m_placementStatus == PlacementStatus.Valid && Array.Exists(FindObjectsOfType<Piece>(), piece => piece.gameObject != m_placementGhost && Vector3.Distance(piece.transform.position, point) < 1f))
            m_placementStatus = PlacementStatus.MoreSpace;
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    /// <summary>The aim within reach: the nearest thing the eye looks at, else the ground at the end of reach where the zone is loaded.</summary>
    private bool PieceRayTest(out Vector3 point)
    {
        if (EyeRay(m_maxPlaceDistance, m_placeRayMask, out RaycastHit hit))
        {
            point = hit.point;
            return true;
        }
        point = m_eye.position + m_eye.forward * m_maxPlaceDistance;
        if (ZoneSystem.instance == null || !ZoneSystem.instance.GetGroundHeight(point, out float ground)) return false;
        point.y = ground;
        return true;
    }
    public void CheckRun(Vector3 moveDir, float dt) { if (moveDir.sqrMagnitude > 0f && HaveStamina()) UseStamina(m_runStaminaDrain * dt); }
    public override void OnJump() => UseStamina(m_jumpStaminaUsage);
    public void UpdateCrouch(float dt) { if (m_crouchToggled && HaveStamina()) OnSneaking(); }
    public void OnSneaking() => UseStamina(m_sneakStaminaDrain * Time.deltaTime);
    /// <summary>Placement mode: the ghost of the chosen piece follows the aim, and the attack key (Mouse0) places it.</summary>
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (m_placementGhost != null && (m_buildPiece == null || Utils.GetPrefabName(m_placementGhost) != m_buildPiece.name))
        {
            Destroy(m_placementGhost);
            m_placementGhost = null;
        }
        if (m_buildPiece == null) return;
        if (m_placementGhost == null)
        {
            ZNetView.m_forceDisableInit = true;
            m_placementGhost = Instantiate(m_buildPiece.gameObject);
            ZNetView.m_forceDisableInit = false;
            foreach (Collider collider in m_placementGhost.GetComponentsInChildren<Collider>()) collider.enabled = false;
        }
        UpdatePlacementGhost(false);
        if (takeInput && Input.GetKeyDown(KeyCode.Mouse0)) PlacePiece(m_buildPiece);
    }

    /// <summary>Places a valid ghost: the costs leave the inventory unless placing costs nothing, the piece is credited to the player, and placing takes stamina.</summary>
    private bool PlacePiece(Piece piece)
    {
        if (m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center, m_placementStatus == PlacementStatus.Invalid && !m_placementGhost.activeSelf ? "$msg_outofreach" : "$msg_invalidplacement " + m_placementStatus);
            return false;
        }
        if (!NoCostCheat())
        {
            foreach (Piece.Requirement need in piece.m_resources)
                if (GetInventory().CountItems(need.m_resItem.m_itemData.m_shared.m_name) < need.m_amount)
                {
                    Message(MessageHud.MessageType.Center, "$msg_missingrequirement " + Localization.instance.Localize(need.m_resItem.m_itemData.m_shared.m_name));
                    return false;
                }
            foreach (Piece.Requirement need in piece.m_resources) GetInventory().RemoveItem(need.m_resItem.m_itemData.m_shared.m_name, need.m_amount);
        }
        GameObject placed = Instantiate(piece.gameObject, m_placementGhost.transform.position, m_placementGhost.transform.rotation);
        placed.GetComponent<Piece>().SetCreator(GetPlayerID());
        UseStamina(m_placeStamina);
        Message(MessageHud.MessageType.TopLeft, "$msg_placed " + piece.name);
        return true;
    }
    /// <summary>
    /// Empty in this stub, unlike the game, which restores the piece's health with the tool.
    /// </summary>
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece) { }
}

public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData GetWeapon() => m_weapon;
    public ItemDrop.ItemData m_ammoItem;
    public enum AttackType { Horizontal, Projectile }
    public AttackType m_attackType;
    public float m_attackStamina;
    public float m_attackEitr;
    public float m_attackDuration = 0.1f;
    private float m_time;

    public Attack Clone() => (Attack)MemberwiseClone();

    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = m_ammoItem;
        if (ammoItem == null) return false;
        m_character.GetInventory().RemoveItem(ammoItem, 1);
        return true;
    }

    /// <summary>Refused without the stamina, eitr or (for a weapon with an ammo type) the inventory's ammo; then uses them.</summary>
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        if ((m_attackStamina > 0f && !character.HaveStamina(m_attackStamina)) || (m_attackEitr > 0f && !character.HaveEitr(m_attackEitr))) return false;
        if (weapon.m_shared.m_ammoType.Length > 0)
        {
            m_ammoItem = character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType);
            if (!UseAmmo(out m_ammoItem)) return false;
        }
        if (m_attackStamina > 0f) character.UseStamina(m_attackStamina);
        if (m_attackEitr > 0f) character.UseEitr(m_attackEitr);
        return true;
    }

    /// <summary>The hit comes on the attack's first frame; the attack runs for its duration.</summary>
    public void Update(float dt)
    {
        if (m_time == 0f) OnAttackTrigger();
        m_time += dt;
    }
    public bool IsDone() => m_time >= m_attackDuration;
    public void OnAttackTrigger() { if (m_attackType == AttackType.Horizontal) DoMeleeAttack(); }
    public float m_attackRange = 1.5f;

    public void DoMeleeAttack()
    {
        Transform from = m_character.transform;
        RaycastHit[] hits = new RaycastHit[16];
        int count = Physics.RaycastNonAlloc(from.position, from.forward, hits, m_attackRange, ~0);
        for (int i = 0; i < count; i++)
        {
            Collider collider = hits[i].collider;
            if (collider.GetComponentInParent<Character>() == m_character) continue;
            HitData hit = new HitData
            {
                m_damage = m_weapon.m_shared.m_damages, m_toolTier = m_weapon.m_shared.m_toolTier, m_skill = m_weapon.m_shared.m_skillType,
                m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.Undefined,
                m_attacker = m_character.GetZDOID(), m_hitCollider = collider, m_point = hits[i].point,
            };
            ModifyDamage(hit);
            MineRock5 deposit = collider.GetComponentInParent<MineRock5>();
            MineRock rock = collider.GetComponentInParent<MineRock>();
            Destructible solid = collider.GetComponentInParent<Destructible>();
            Character target = collider.GetComponentInParent<Character>();
            if (deposit != null) deposit.Damage(hit);
            else if (rock != null) rock.Damage(hit);
            else if (solid != null) solid.Damage(hit);
            else if (target != null) target.Damage(hit);
        }
    }
    /// <summary>
    /// Empty in this stub, so damageFactor and the attacker's skill never change the hit, unlike
    /// the game, which scales the damage.
    /// </summary>
    public void ModifyDamage(HitData hitData, float damageFactor = 1f) { }
}

public class HitData
{
    public enum HitType { Undefined, PlayerHit }
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore }

    public struct DamageTypes
    {
        public float m_damage;
        public float m_chop;
        public float m_pickaxe;
    }

    public struct DamageModifiers
    {
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_pierce;
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Collider m_hitCollider;
    public float m_pushForce;
    public float m_radius;
    public float m_skillRaiseAmount = 1f;
    public int m_statusEffectHash;
    public int m_toolTier;
    public bool m_ranged;
    public Skills.SkillType m_skill;
    public HitType m_hitType;
    public ZDOID m_attacker;

    public HitData Clone() => (HitData)MemberwiseClone();
    public float GetTotalDamage() => m_damage.m_damage + m_damage.m_chop + m_damage.m_pickaxe;
    public bool CheckToolTier(int minToolTier, bool alwaysAllowTierZero = false) => m_toolTier >= minToolTier || (alwaysAllowTierZero && minToolTier == 0);

    public Character GetAttacker()
    {
        GameObject attacker = ZNetScene.instance?.FindInstance(m_attacker);
        return attacker != null ? attacker.GetComponent<Character>() : null;
    }

    /// <summary>
    /// Only chop and pickaxe damage are scaled here, and the pickaxe modifier is always reported as
    /// significant, unlike the game, which applies the modifiers to every damage type and chooses
    /// the significant one among them.
    /// </summary>
    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        m_damage.m_chop *= Factor(modifiers.m_chop);
        m_damage.m_pickaxe *= Factor(modifiers.m_pickaxe);
        significantModifier = modifiers.m_pickaxe;
    }

    private static float Factor(DamageModifier modifier) => modifier switch
    {
        DamageModifier.Resistant => 0.5f,
        DamageModifier.Weak => 1.5f,
        DamageModifier.Immune or DamageModifier.Ignore => 0f,
        _ => 1f,
    };
}

public class BaseAI : MonoBehaviour
{
    public enum AggravatedReason { Damage }
    private static readonly List<BaseAI> s_instances = new List<BaseAI>();
    private bool m_aggravated;
    private bool m_alerted;
    private bool m_huntPlayer;
    private bool m_playerNear;
    public float m_viewRange = 50f;

    protected virtual void Awake() => s_instances.Add(this);
    protected virtual void OnDestroy() => s_instances.Remove(this);

    // An enemy player coming within view range alerts the creature.
    private void Update()
    {
        Character self = GetComponent<Character>();
        Player player = Player.GetClosestPlayer(transform.position, m_viewRange);
        bool near = player != null && (self == null || IsEnemy(self, player));
        if (near && !m_playerNear) SetAlerted(true);
        m_playerNear = near;
    }

    public static List<BaseAI> GetAllInstances() => s_instances;
    public static bool IsEnemy(Character a, Character b) => a.IsPlayer() != b.IsPlayer() && !a.IsTamed() && !b.IsTamed();
    public bool IsAggravated() => m_aggravated;
    public void SetAggravated(bool aggro, AggravatedReason reason) => m_aggravated = aggro;
    public bool IsAlerted() => m_alerted;
    public void SetAlerted(bool alert) => m_alerted = alert;
    /// <summary>A hunting creature is aggravated.</summary>
    public void SetHuntPlayer(bool hunt) { m_huntPlayer = hunt; m_aggravated |= hunt; }
    public bool HuntPlayer() => m_huntPlayer;
}

public class AnimalAI : BaseAI
{
}

public class MonsterAI : BaseAI
{
    public bool m_passiveAggresive;
    public Character m_targetCreature;
    public StaticTarget m_targetStatic;
    private bool m_despawnInDay;
    private bool m_eventCreature;

    public void MakeTame()
    {
        GetComponent<Character>()?.SetTamed(true);
        SetAlerted(false);
        m_targetCreature = null;
    }

    public void SetDespawnInDay(bool despawn) => m_despawnInDay = despawn;
    public void SetEventCreature(bool eventCreature) => m_eventCreature = eventCreature;
}

public class StaticTarget : MonoBehaviour
{
}

public class Tameable : MonoBehaviour
{
    public EffectList m_tamedEffect = new EffectList();
    public ZNetView m_nview;
    public MonsterAI m_monsterAI;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_monsterAI = GetComponent<MonsterAI>();
    }

    public void Tame() => m_monsterAI?.MakeTame();
}

public class EffectList
{
    /// <summary>
    /// Spawns nothing and returns an empty array in this stub, unlike the game, which instantiates
    /// the list's effect prefabs at the given position.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) => Array.Empty<GameObject>();
}

public class Skills
{
    public enum SkillType { None, Swords, Axes, Pickaxes, Run, Jump, Swim }
    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public float GetSkillLevel(SkillType skill) => m_levels.TryGetValue(skill, out float level) ? level : 0f;
    public void SetSkillLevel(SkillType skill, float level) => m_levels[skill] = level;
}

public class StatusEffect
{
    public int m_nameHash;
    public float m_ttl;
    public int m_level;
    public void SetLevel(int itemLevel, float skillLevel) => m_level = itemLevel;
}

public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(s => s.m_nameHash == nameHash);

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int variant = -1)
    {
        if (GetStatusEffect(nameHash) != null || ObjectDB.instance?.GetStatusEffect(nameHash) == null) return null;
        StatusEffect status = new StatusEffect { m_nameHash = nameHash, m_ttl = ObjectDB.instance.GetStatusEffect(nameHash).m_ttl };
        m_statusEffects.Add(status);
        return status;
    }

    /// <summary>
    /// Empty in this stub, so status effects never change stamina regeneration, unlike the game,
    /// where each active effect can adjust the multiplier.
    /// </summary>
    public void ModifyStaminaRegen(ref float staminaMultiplier) { }
}

public static class Projectile
{
    public static GameObject FindHitObject(Collider collider) => collider != null ? collider.gameObject : null;
}
