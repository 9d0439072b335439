/*
 * Multiplies items the local player picks up by wrapping Humanoid.Pickup: the prefix records the
 * item, a clone and the stack size in a State, and the postfix works out how many were taken and
 * adds the extra copies. Items carrying the Mark key pass through one pickup unmultiplied, which
 * stops overflow drops from being multiplied again. Teardown nulls the settings, which disables
 * the prefix.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    /// <summary>Cheat loot multiplier implementation.</summary>
    public static class LootMultiplier
    {
        /// <summary>
        /// Custom-data key; its presence, not its value, is what is checked.
        /// </summary>
        private const string Mark = "cyribex.cheats.nomult";
        private static Setting<bool> _on;
        private static Setting<float> _amount;
        private static Setting<string> _never;
        private static Harmony _harmony;

        internal static bool Enabled
        {
            get { return _on != null && _on.Value; }
        }

        internal static int Amount
        {
            // Defaults to 2, matching the slider default, and rounds the slider's float.
            get { return _amount != null ? (int)Math.Round(_amount.Value) : 2; }
        }

        internal static void PreventMultiplication(ItemDrop.ItemData item)
        {
            // The item passes through its next pickup unmultiplied, after which the mark is
            // removed.
            item.m_customData[Mark] = "1";
        }

        public static void Init(SettingsPage page)
        {
            _on = page.Toggle("loot", "Loot multiplier", false, SettingPolicy.Fresh, false);
            _amount = page.Slider("loot_amount", "Multiplier", 2f, 2f, 10f, 1f, SettingPolicy.Fresh, true);
            _never = page.Text("loot_never", "Never multiply", "", SettingPolicy.Fresh, true);
            _harmony = new Harmony("miteren.cyribex.cheats.loot");
            _harmony.PatchAll(typeof(Patches));
            LedgerTrack.Patch(_harmony, "cheats loot");
            Ledger.Add("cheats loot state", delegate
            {
                _on = null; _amount = null; _never = null;
            });
        }

        private static State Before(Humanoid who, GameObject go)
        {
            if (_on == null || _amount == null || _never == null || !_on.Value ||
                who == null || who.GetInventory() == null || go == null)
                return null;
            // Only the local player's inventory.
            if (who != Player.m_localPlayer) return null;
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop == null || go.GetComponent<Fish>() != null) return null;
            // Refreshes the drop's item data before it is read below.
            drop.Load();
            ItemDrop.ItemData item = drop.m_itemData;
            if (item == null || item.m_shared == null || item.m_customData == null ||
                drop.m_itemData.m_dropPrefab == null) return null;
            // Marked items are tracked only so the mark can be removed after a successful pickup.
            if (item.m_customData.ContainsKey(Mark)) return new State { Item = item, Marked = true };
            // A plain stack already in the pack joins silently.
            if (who.GetInventory().ContainsItem(item)) return null;
            string prefab = drop.m_itemData.m_dropPrefab != null
                ? drop.m_itemData.m_dropPrefab.name : Utils.GetPrefabName(go);
            bool trophy = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
            if (LootRules.NeverMultiply(prefab, trophy, LootRules.ParseNever(_never.Value)))
                return null;
            // The clone is the template for extra copies; Stack is the count before pickup,
            // compared in After with the live item's stack.
            return new State { Item = item, Prototype = item.Clone(), Stack = item.m_stack };
        }

        private static void After(Humanoid who, bool picked, State state)
        {
            if (state == null || who == null || who.GetInventory() == null || _amount == null)
                return;
            // A marked stack returns unchanged and loses its mark once picked up.
            if (state.Marked)
            {
                if (picked) state.Item.m_customData.Remove(Mark);
                return;
            }
            // Works out how many units this pickup took from the before and after stacks, then how
            // many extra units the multiplier adds.
            int taken = LootRules.Taken(state.Stack, state.Item.m_stack, picked);
            int extra = LootRules.Extra(taken, (int)Math.Round(_amount.Value));
            if (extra <= 0) return;
            Inventory inventory = who.GetInventory();
            bool overflowed = false;
            // Extra units are split into chunks of at most the max stack size; once one chunk
            // fails to fit, every later chunk is dropped too.
            foreach (int chunk in LootRules.Chunks(extra, state.Prototype.m_shared.m_maxStackSize))
            {
                ItemDrop.ItemData add = state.Prototype.Clone();
                add.m_stack = chunk;
                // Extra copies count as cheated unless the profile bypasses cheat checks.
                add.m_cheated |= !PlayerProfile.s_bypassCheatChecks;
                if (overflowed || !inventory.CanAddItem(add, chunk) || !inventory.AddItem(add))
                {
                    overflowed = true;
                    Drop(who, add);
                }
            }
        }

        private static void Drop(Humanoid who, ItemDrop.ItemData data)
        {
            if (data.m_stack <= 0) return;
            // Overflow stacks are not multiplied again.
            data.m_customData[Mark] = "1";
            Transform t = who.transform;
            // Spawned one unit ahead of and above the picker.
            ItemDrop.DropItem(data, data.m_stack, t.position + t.forward + t.up, t.rotation);
        }

        private sealed class State
        {
            public ItemDrop.ItemData Item;
            public ItemDrop.ItemData Prototype;
            public int Stack;
            public bool Marked;
        }

        private static class Patches
        {
            [HarmonyPatch(typeof(Humanoid), "Pickup")]
            [HarmonyPrefix]
            private static void Pickup(Humanoid __instance, GameObject go, out object __state)
            {
                // The State reaches the postfix through __state; null means the postfix does
                // nothing.
                __state = Before(__instance, go);
            }

            [HarmonyPatch(typeof(Humanoid), "Pickup")]
            [HarmonyPostfix]
            private static void PickupDone(Humanoid __instance, bool __result, object __state)
            {
                After(__instance, __result, __state as State);
            }
        }
    }
}
