/*
 * Holds the permission gates for the cheats window and carries out its direct actions: spawning
 * creatures or items, healing and repairing. Every action first checks Allowed, which needs a
 * living local player with admin rights. Each action returns a localized message and does not
 * throw for rejected input. Spawned creatures are marked as cheated unless checks are bypassed.
 * Item spawns build one prototype and clone each stack from it, so quality, durability and gear
 * rolls stay the same across stacks.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    public static class CheatPolicyRules
    {
        /// <summary>An enabled cheat applies only with local authority or a server in effect.</summary>
        public static bool Enabled(bool value, bool authority, bool serverInEffect)
            => value && (authority || serverInEffect);
    }

    internal static class CheatsActions
    {
        /// <summary>
        /// A missing or dead local player makes every gate below false.
        /// </summary>
        internal static bool Ready => Player.m_localPlayer != null && !Player.m_localPlayer.IsDead();

        internal static bool Allowed => Ready && Settings.CanAdmin;

        /// <summary>
        /// Without admin rights, the window still opens while any individual control is editable.
        /// </summary>
        internal static bool CanOpen => Allowed || Ready && (
            WorldCheats.Controls?.Editable == true || CreatureCheats.Controls?.Editable == true
            || PlayerControls || MapControls);
        internal static bool PlayerControls => SafeStamina.UnlimitedStamina?.Editable == true
            || SafeStamina.UnlimitedEitr?.Editable == true
            || SafeStamina.UnlimitedAmmo?.Editable == true
            || VeinMining.Setting?.Editable == true
            || PlayerHelpers.SkillsEnabled?.Editable == true
            || PlayerHelpers.Movement?.Editable == true;
        internal static bool MapControls => MapReveal.Setting?.Editable == true
            || BuildCheats.Anywhere?.Editable == true
            || BuildCheats.WardOverride?.Editable == true
            || BuildCheats.NoLimits?.Editable == true
            || BuildCheats.Unbreakable?.Editable == true
            || BuildCheats.Range?.Editable == true
            || DestroyTools.DropRemoval?.Editable == true;

        internal static bool OwnsLocal(Character actor)
        {
            // Only the live local player qualifies, and only while this peer owns its network
            // view.
            if (actor == null || actor != Player.m_localPlayer || !Ready) return false;
            var view = actor.m_nview;
            return view != null && view.IsValid() && view.IsOwner();
        }

        internal static int CreatureMaxStars
        {
            get
            {
                // Stars need the elite toggle on and a preset other than "Off".
                var enabled = Settings.Find("creatures.elites") as Setting<bool>;
                var preset = Settings.Find("creatures.elite_preset") as Setting<string>;
                var level = Settings.Find("creatures.elite_max_level");
                bool stars = enabled != null && enabled.Value && preset?.Value != "Off";
                // The level setting's Max, not its Value, sets the cap, and it falls back to 2
                // when the setting is missing.
                return CreatureSpawnRules.MaxStars(stars, (int)(level?.Max ?? 2f));
            }
        }

        internal static string SpawnCreature(GameObject prefab, int count, int stars, bool tame = false)
        {
            if (!Allowed) return Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats.");
            var scene = ZNetScene.instance;
            // The prefab must be registered in the scene's prefab list and accepted by the
            // creature catalog filter.
            bool cataloged = scene != null && prefab != null && scene.m_prefabs.Contains(prefab)
                && CheatsWindow.CatalogCreature(prefab, "");
            // TryRequest checks the count and stars against the cap and yields how many instances
            // to spawn and at what level.
            if (!CreatureSpawnRules.TryRequest(Allowed, cataloged, count, stars, true, CreatureMaxStars,
                out var instances, out var level)) return Lang.T("cheats.choose_a_creature", "Choose a creature.");

            Player player = Player.m_localPlayer;
            for (int i = 0; i < instances; i++)
            {
                // Each creature appears 2 m in front of the player and 1 m up. Several are
                // scattered within 0.5 m so they do not overlap.
                var position = player.transform.position + player.transform.forward * 2f + Vector3.up;
                if (instances > 1) position += UnityEngine.Random.insideUnitSphere * 0.5f;
                var go = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
                var zdo = go.GetComponent<ZNetView>()?.GetZDO();
                if (zdo != null) CheatUtils.SetCheated(zdo, !PlayerProfile.s_bypassCheatChecks);
                go.GetComponent<Character>().SetLevel(level);
                // Taming happens only when requested with creature cheats enabled, and only for
                // owned creatures that have monster AI.
                var tameable = tame && CreatureCheats.Enabled ? go.GetComponent<Tameable>() : null;
                if (tameable != null && tameable.m_monsterAI != null && tameable.m_nview.IsOwner()) CreatureCheats.Tame(tameable);
            }
            return Lang.T("cheats.spawned", "Spawned: {0}.", instances);
        }

        internal static string Spawn(GameObject prefab, string amountText, int quality, bool give,
            bool showBoss, int tier, string[] inscriptions, bool maxRoll)
        {
            if (!Allowed) return Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats.");
            var player = Player.m_localPlayer;
            // Only prefabs in the ObjectDB item list are accepted, so arbitrary objects cannot be
            // spawned as items.
            var drop = prefab != null && ObjectDB.instance != null && ObjectDB.instance.m_items.Contains(prefab)
                ? prefab.GetComponent<ItemDrop>() : null;
            var shared = drop?.m_itemData?.m_shared;
            if (shared == null || !CheatsWindow.CatalogItem(drop, showBoss, ""))
                return Lang.T("cheats.choose_an_item", "Choose an item.");
            if (!CheatsWindowRules.TryAmount(amountText, out int amount))
                return Lang.T("cheats.amount_must_be_1_to_1000", "Amount must be 1 to 1000.");
            var inventory = player.GetInventory();
            if (inventory == null) return Lang.T("cheats.inventory_is_unavailable", "Inventory is unavailable.");

            // The clone is marked cheated and set to full durability at the clamped quality; every
            // stack is cloned from it.
            var prototype = drop.m_itemData.Clone();
            prototype.m_dropPrefab = prefab;
            prototype.m_quality = CheatsWindowRules.Quality(quality, shared.m_maxQuality);
            prototype.m_variant = 0; prototype.m_equipped = false;
            prototype.m_durability = prototype.GetMaxDurability(); prototype.m_cheated = true;

            Action<ItemDrop.ItemData> customize = null;
            if (tier >= 0)
            {
                // A tier of 0 or more requests gear rolls. A failed Prepare returns before
                // anything is spawned.
                customize = GearSpawn.For(prototype)?.Prepare(prototype, player, tier, inscriptions, maxRoll);
                if (customize == null) return Lang.T("cheats.gear_selection_unavailable", "Choose a valid rarity and inscriptions.");
            }

            ItemDrop.ItemData remainder = null;
            ItemDrop.ItemData Prepare(int count)
            {
                var item = prototype.Clone();
                item.m_stack = count;
                customize?.Invoke(item);
                Unmarked.PrepareSpawned(item);
                return item;
            }
            // The give callback returns how many did not fit. The drop callback reuses the last
            // item built by give if there is one, otherwise it prepares a fresh stack.
            int added = CheatsWindowRules.Deliver(amount, shared.m_maxStackSize,
                give ? (Func<int, int>)(count => { remainder = Prepare(count); return inventory.AddItem(remainder) ? 0 : remainder.m_stack; }) : null,
                count =>
                {
                    var item = remainder ?? Prepare(count); LootMultiplier.PreventMultiplication(item);
                    ItemDrop.DropItem(item, count, player.transform.position + Vector3.up * 0.5f, player.transform.rotation);
                });
            // Given is the count Deliver reports as added, and the rest of the amount counts as
            // dropped.
            return give ? Lang.T("cheats.given_dropped", "Given: {0}. Dropped: {1}.", added, amount - added)
                : Lang.T("cheats.dropped", "Dropped: {0}.", amount);
        }

        internal static string Heal()
        {
            if (!Allowed) return Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats.");
            var player = Player.m_localPlayer;
            player.Heal(player.GetMaxHealth(), true);
            player.AddStamina(player.GetMaxStamina());
            player.AddEitr(player.GetMaxEitr());
            return Lang.T("cheats.health_stamina_and_eitr_restored", "Health, stamina and eitr restored.");
        }

        internal static string Repair()
        {
            if (!Allowed) return Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats.");
            var inventory = Player.m_localPlayer.GetInventory();
            if (inventory == null) return Lang.T("cheats.inventory_is_unavailable", "Inventory is unavailable.");
            int repaired = 0;
            foreach (var item in inventory.GetAllItems())
            {
                // Items without durability, or already at full durability, are skipped.
                if (item?.m_shared == null || !item.m_shared.m_useDurability) continue;
                float max = item.GetMaxDurability();
                if (item.m_durability >= max) continue;
                item.m_durability = max; repaired++;
            }
            // The inventory is told about the change once, and only when something was repaired.
            if (repaired > 0) inventory.Changed(false, false);
            return Lang.T("cheats.repaired", "Repaired: {0}.", repaired);
        }
    }
}
