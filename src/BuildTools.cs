/*
 * Holds the pure rules for repeated placement, stack splitting, nearest-value tracking and bounded
 * undo history, plus two game hooks built on them. BoatWind rewrites four Ship methods so that
 * their one weather-wind read goes through Direction, which returns the ship's level heading while
 * the local player steers an owned ship with the setting on. BuildCheats registers five admin
 * settings and patches ward access, chest access, placement-status stores, piece creation and the
 * placement ghost. Every patch reads its setting through a null check. The Ledger callback nulls
 * the settings and restores reach, so the patches then leave the game's behaviour alone. Tick must
 * run each frame for the reach setting to take effect.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using CyriBex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace CyriBex.Cheats
{
    /// <summary>
    /// Turns comma-separated step text such as "2,0,auto" into forward, right and up offsets.
    /// </summary>
    public static class PlaceStepRules
    {
        /// <summary>Whether text asks for the selected object's current size.</summary>
        public static bool UsesSize(string text)
            => (text ?? "").IndexOf("auto", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>Parses one part: a plain number is metres, "auto" or "0.5*auto" is a multiple of the selected size.</summary>
        private static bool TryPart(string text, float size, out float value, out bool auto)
        {
            // An empty or missing part succeeds with 0, so "3,,1" leaves the sideways offset at
            // zero.
            value = 0f; auto = false;
            text = (text ?? "").Trim(); if (text.Length == 0) return true;
            // A plain number is tried first, so "3" is always 3 metres and never a multiple of the
            // size.
            if (AdminArgs.TryNumber(text, out var meters)) { value = meters; return true; }
            int star = text.IndexOf('*');
            // With no star the whole text must be "auto"; with one, the text after the star must
            // be "auto" and the text before it must be a number.
            var word = star < 0 ? text : text.Substring(star + 1);
            var multiplier = 1f;
            // Any other word fails the whole part, and so does a non-number before the star, such
            // as "x*auto". For "0.5*auto" with size 4 the result is 0.5 × 4 = 2, marked auto.
            if (!word.Equals("auto", StringComparison.OrdinalIgnoreCase)
                || star >= 0 && !AdminArgs.TryNumber(text.Substring(0, star), out multiplier)) return false;
            value = multiplier * size; auto = true; return true;
        }

        /// <summary>Converts forward, right and up lengths into per-repeat offsets. Plain totals are spread over the repeats; any size-based part is already per repeat.</summary>
        public static bool TryStep(string text, float sizeAhead, float sizeAside, float sizeUp,
            int amount, out float ahead, out float aside, out float up)
        {
            ahead = aside = up = 0f;
            // Split always yields at least one element, so parts[0] exists even for empty text.
            var parts = (text ?? "").Split(',');
            if (parts.Length > 3) return false;
            var autoAhead = false; var autoAside = false; var autoUp = false;
            if (!TryPart(parts[0], sizeAhead, out ahead, out autoAhead)) return false;
            if (parts.Length > 1 && !TryPart(parts[1], sizeAside, out aside, out autoAside)) return false;
            if (parts.Length > 2 && !TryPart(parts[2], sizeUp, out up, out autoUp)) return false;
            // If any part is size-based, no part is divided and all values return as parsed. With
            // one copy or fewer there is no gap between copies to divide over.
            if (autoAhead || autoAside || autoUp || amount <= 1) return true;
            // Totals span amount − 1 gaps between amount copies: "6,0,0" with amount 4 gives 2 m
            // per repeat.
            ahead /= amount - 1; aside /= amount - 1; up /= amount - 1; return true;
        }
    }

    public static class PlaceCostRules
    {
        /// <summary>Whole placements affordable under the object cap. Zero means no complete placement exists.</summary>
        public static int Copies(int amount, int objectsPerCopy, int cap)
        {
            // Any non-positive input returns 0, which also keeps the next line from dividing by
            // zero.
            if (amount <= 0 || objectsPerCopy <= 0 || cap <= 0) return 0;
            // Integer division floors: a cap of 100 with 30 objects per copy allows 3 copies, and
            // the result is then clamped to amount.
            return Math.Min(amount, cap / objectsPerCopy);
        }

        /// <summary>Splits a count into whole stacks.</summary>
        public static List<int> Stacks(int count, int maxStack)
        {
            // A maxStack below 1 is raised to 1 so the loop always makes progress. Count 250 with
            // stack 100 gives 100, 100, 50; a count of zero or less gives an empty list.
            var result = new List<int>(); int size = Math.Max(1, maxStack);
            while (count > 0) { result.Add(Math.Min(count, size)); count -= size; }
            return result;
        }

        /// <summary>Missing materials in the order their needs are listed.</summary>
        public static List<KeyValuePair<string, int>> Missing(IDictionary<string, int> need, Func<string, int> have)
        {
            var result = new List<KeyValuePair<string, int>>();
            foreach (var pair in need)
            {
                // have is called once per need, in the dictionary's enumeration order, and
                // negative stock counts as none. A need of 10 with 4 stored reports 6 missing.
                int stored = Math.Max(0, have(pair.Key));
                if (stored < pair.Value) result.Add(new KeyValuePair<string, int>(pair.Key, pair.Value - stored));
            }
            return result;
        }
    }

    /// <summary>Keeps the nearest values seen, sorted by distance, without allocating.</summary>
    public sealed class NearestList<T>
    {
        /// <summary>
        /// Parallel arrays kept in ascending distance order. Only the first Kept slots are filled,
        /// and a limit below 1 becomes 1.
        /// </summary>
        private readonly float[] _distances; private readonly T[] _items;
        public NearestList(int limit) { _distances = new float[Math.Max(1, limit)]; _items = new T[_distances.Length]; }
        /// <summary>
        /// Kept stops growing at the capacity, while Seen counts every Add, including values that
        /// were rejected.
        /// </summary>
        public int Kept { get; private set; }
        public int Seen { get; private set; }
        /// <summary>
        /// Neither accessor checks the index against Kept, so indexes at or past Kept read unfilled
        /// slots.
        /// </summary>
        public float Distance(int index) => _distances[index];
        public T Item(int index) => _items[index];
        public void Add(float distance, T item)
        {
            Seen++;
            // When full, a value no nearer than the current farthest entry is dropped, ties
            // included.
            if (Kept == _distances.Length && distance >= _distances[Kept - 1]) return;
            // Before it is full the list grows by one slot; once full, the farthest slot is reused
            // and overwritten by the shift below.
            int index = Kept < _distances.Length ? Kept++ : Kept - 1;
            // Insertion step: farther entries shift one slot right. The strict comparison places
            // equal distances after existing ones. Full [1,3,5] plus 2 becomes [1,2,3].
            for (; index > 0 && _distances[index - 1] > distance; index--)
            {
                _distances[index] = _distances[index - 1]; _items[index] = _items[index - 1];
            }
            _distances[index] = distance; _items[index] = item;
        }
    }

    /// <summary>Bounded undo/redo stacks; pushing a new change invalidates the redo future.</summary>
    public sealed class UndoStack<T>
    {
        /// <summary>
        /// _done holds changes oldest first, and _undone holds the most recently undone change
        /// last.
        /// </summary>
        private readonly int _limit; private readonly List<T> _done = new List<T>(), _undone = new List<T>();
        public UndoStack(int limit) { _limit = Math.Max(1, limit); }
        /// <summary>
        /// CanUndo and CanRedo are counts, not flags.
        /// </summary>
        public int CanUndo => _done.Count;
        public int CanRedo => _undone.Count;
        public void Push(T change)
        {
            // A new change discards every redo entry, because the history has branched.
            _done.Add(change); _undone.Clear();
            // Only Push trims, dropping the oldest entry. Undo and redo just move entries between
            // the two lists, so _done never grows past the limit.
            if (_done.Count > _limit) _done.RemoveAt(0);
        }
        public bool TryUndo(out T change)
        {
            change = default(T); if (_done.Count == 0) return false;
            // The undone change moves to the redo list; the caller applies its reverse.
            change = _done[_done.Count - 1]; _done.RemoveAt(_done.Count - 1); _undone.Add(change); return true;
        }
        public bool TryRedo(out T change)
        {
            change = default(T); if (_undone.Count == 0) return false;
            change = _undone[_undone.Count - 1]; _undone.RemoveAt(_undone.Count - 1); _done.Add(change); return true;
        }
        public void Clear() { _done.Clear(); _undone.Clear(); }
    }

    public static class BoatWindRules
    {
        /// <summary>
        /// A local ID of 0 never qualifies, even if the steering ID is also 0.
        /// </summary>
        public static bool Applies(bool enabled, long localPlayer, long steeringPlayer)
            => enabled && localPlayer != 0 && localPlayer == steeringPlayer;
    }

    internal static class BoatWind
    {
        /// <summary>
        /// The setting becomes null when the Ledger callback runs, after which ControlledShip
        /// returns null and Active is false.
        /// </summary>
        private static Setting<bool> _on;
        internal static bool Active => ControlledShip() != null;

        public static void Init(SettingsPage page)
        {
            _on = page.Toggle("boat_wind", "Wind behind the boat", false, SettingPolicy.Admin, false);
            var harmony = new Harmony("miteren.cyribex.cheats.boatwind");
            LedgerTrack.Patch(harmony, "cheats boat wind");
            harmony.PatchAll(typeof(Patches));
            Ledger.Add("cheats boat wind state", () => _on = null);
        }

        private static Ship ControlledShip()
        {
            // A missing setting counts as off.
            bool enabled = _on?.Value == true;
            var player = Player.m_localPlayer;
            if (!enabled || player == null) return null;
            var ship = player.GetControlledShip();
            // The ship needs controls and a network view, and the local peer must own it.
            if (ship == null || ship.m_shipControlls == null || ship.m_nview == null || !ship.IsOwner()) return null;
            // The steering user on the ship's controls must be the local player's ID.
            return BoatWindRules.Applies(enabled, player.GetPlayerID(), ship.m_shipControlls.GetUser()) ? ship : null;
        }

        private static Vector3 Direction(EnvMan environment, Ship ship)
        {
            // ControlledShip is evaluated on every call, so any other ship, and this one once it
            // is no longer steered, reads the weather wind.
            if (ship != ControlledShip()) return environment.GetWindDir();
            // Height is dropped so a pitched hull does not tilt the wind. A near-vertical heading
            // (length under 0.01) falls back to the weather wind.
            var forward = ship.transform.forward; forward.y = 0f;
            return forward.sqrMagnitude > 0.0001f ? forward.normalized : environment.GetWindDir();
        }

        /// <summary>Replaces the single weather wind read with the ship-heading direction, keeping labels and exception blocks in place.</summary>
        private static IEnumerable<CodeInstruction> ReplaceWindRead(IEnumerable<CodeInstruction> instructions)
        {
            // The instructions are buffered so the call count can be checked before anything is
            // yielded.
            var source = new List<CodeInstruction>(instructions);
            var native = AccessTools.Method(typeof(EnvMan), "GetWindDir");
            var direction = AccessTools.Method(typeof(BoatWind), nameof(Direction));
            // Zero or several reads throw before any instruction is emitted, so the method is
            // never rewritten halfway.
            if (source.Count(i => i.Calls(native)) != 1) throw new InvalidOperationException("Expected one ship wind read.");
            foreach (var instruction in source)
            {
                // The EnvMan instance loaded for GetWindDir stays on the stack as Direction's
                // first argument. Ldarg_0 pushes the ship (this) as the second.
                if (!instruction.Calls(native)) { yield return instruction; continue; }
                var load = new CodeInstruction(OpCodes.Ldarg_0);
                // Labels move to the first new instruction, so branches that targeted the call
                // still land at the start of the replacement.
                load.labels.AddRange(instruction.labels);
                // Exception-block starts stay on the first new instruction and block ends go onto
                // the call, keeping both new instructions inside the same try region.
                load.blocks.AddRange(instruction.blocks.Where(b => b.blockType != ExceptionBlockType.EndExceptionBlock));
                yield return load;
                var dynamicDirection = new CodeInstruction(OpCodes.Call, direction);
                dynamicDirection.blocks.AddRange(instruction.blocks.Where(b => b.blockType == ExceptionBlockType.EndExceptionBlock));
                yield return dynamicDirection;
            }
        }

        /// <summary>
        /// All four methods get the same rewrite. Each must contain exactly one wind read, or its
        /// transpiler throws.
        /// </summary>
        private static class Patches
        {
            [HarmonyPatch(typeof(Ship), nameof(Ship.GetSailForce))]
            [HarmonyTranspiler] private static IEnumerable<CodeInstruction> SailForce(IEnumerable<CodeInstruction> instructions) => ReplaceWindRead(instructions);

            [HarmonyPatch(typeof(Ship), nameof(Ship.GetWindAngleFactor))]
            [HarmonyTranspiler] private static IEnumerable<CodeInstruction> AngleFactor(IEnumerable<CodeInstruction> instructions) => ReplaceWindRead(instructions);

            [HarmonyPatch(typeof(Ship), nameof(Ship.UpdateSail))]
            [HarmonyTranspiler] private static IEnumerable<CodeInstruction> SailVisual(IEnumerable<CodeInstruction> instructions) => ReplaceWindRead(instructions);

            [HarmonyPatch(typeof(Ship), nameof(Ship.GetWindAngle))]
            [HarmonyTranspiler] private static IEnumerable<CodeInstruction> WindIndicator(IEnumerable<CodeInstruction> instructions) => ReplaceWindRead(instructions);
        }
    }

    public static class BuildCheatRules
    {
        public const float NativeReach = 5f;
        public const float MaxReach = 50f;
        public const float UnbreakableHealth = 1e30f;
        /// <summary>
        /// Placement-status values that build-anywhere suppresses; the Placement transpiler matches
        /// them as integer constants.
        /// </summary>
        internal static readonly int[] BypassedStatus = { 3, 11, 8, 13, 14 };

        public static bool LocationRestriction(int status)
            => Array.IndexOf(BypassedStatus, status) >= 0;

        /// <summary>
        /// The negated comparison also sends NaN to native reach. For example, setting 80 with
        /// permission gives 50, 3 gives 5, and any value without permission gives 5.
        /// </summary>
        public static float Reach(float setting, bool allowed)
            => !allowed || !(setting > NativeReach) ? NativeReach : Math.Min(setting, MaxReach);
    }

    internal static class BuildCheats
    {
        /// <summary>
        /// Records that Tick raised the reach, so that native reach is written back once, both when
        /// the setting drops to 5 and on teardown.
        /// </summary>
        private static bool _reachRaised;

        private static class Patches
        {
            [HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.HaveLocalAccess))]
            [HarmonyPrefix]
            private static bool Ward(ref bool __result, bool __runOriginal = true)
            {
                // If an earlier prefix skipped the original, this prefix also stands aside and
                // leaves the result alone.
                if (!__runOriginal) return false;
                // When off, or when the player is not the owned local player, the original check
                // runs. Otherwise access is forced true and the original is skipped.
                if (!(WardOverride?.Value == true) || !CheatsActions.OwnsLocal(Player.m_localPlayer)) return true;
                __result = true;
                return false;
            }

            [HarmonyPatch(typeof(Container), nameof(Container.CheckAccess))]
            [HarmonyPostfix]
            private static void Chest(ref bool __result)
            {
                // As a postfix, this overrides whatever the original check decided.
                if (WardOverride?.Value != true || !CheatsActions.OwnsLocal(Player.m_localPlayer)) return;
                __result = true;
            }

            [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost), typeof(bool))]
            [HarmonyTranspiler]
            private static IEnumerable<CodeInstruction> Placement(IEnumerable<CodeInstruction> instructions)
            {
                // Each store to m_placementStatus whose value comes from a bypassed constant
                // becomes a call to SetLocationStatus. The call takes the same player and status
                // already on the stack.
                var status = AccessTools.Field(typeof(Player), nameof(Player.m_placementStatus));
                var set = AccessTools.Method(typeof(BuildCheats), nameof(SetLocationStatus));
                CodeInstruction previous = null;

                foreach (var instruction in instructions)
                {
                    // Only the instruction just before the store is checked, so a status computed
                    // any other way keeps its plain store.
                    if (instruction.StoresField(status) && previous != null
                        && Array.Exists(BuildCheatRules.BypassedStatus, s => previous.LoadsConstant(s)))
                    {
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = set;
                    }
                    yield return instruction;
                    previous = instruction;
                }
            }

            [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
            [HarmonyPostfix]
            private static void Placed(Piece __instance, long uid)
            {
                var player = Player.m_localPlayer;
                // The local player must have created the piece; pieces credited to other IDs keep
                // their health.
                if (Unbreakable?.Value != true || player == null || !CheatsActions.OwnsLocal(player) || uid != player.GetPlayerID()) return;
                var view = __instance.m_nview; if (view == null || !view.IsValid() || !view.IsOwner()) return;
                if (__instance.GetComponent<WearNTear>() == null) return;
                // The health value is far beyond any damage, so the piece cannot be worn down.
                view.GetZDO().Set(ZDOVars.s_health, BuildCheatRules.UnbreakableHealth);
            }

            [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost), typeof(bool))]
            [HarmonyPostfix]
            [HarmonyPriority(Priority.High)]
            private static void LiftLimits(Player __instance)
            {
                // High priority lets this postfix run before normal-priority postfixes that read
                // the placement status.
                if (!BuildCheats.LimitsOff(__instance)) return;
                var ghost = __instance.m_placementGhost;
                if (ghost == null || !ghost.activeSelf) return;
                // Only statuses that BuildLimitRules.Lifts accepts are changed, and pieces that
                // BuildLimits.Decided claims keep their status.
                if (!BuildLimitRules.Lifts(true, (int)__instance.m_placementStatus)
                    || BuildLimits.Decided(ghost.GetComponent<Piece>())) return;
                // Both the status and the ghost's look are set to valid, so placing and display
                // agree.
                __instance.m_placementStatus = Player.PlacementStatus.Valid;
                __instance.SetPlacementGhostValid(true);
            }
        }

        internal static CyriBex.Core.Setting<bool> Anywhere { get; private set; }
        internal static CyriBex.Core.Setting<bool> WardOverride { get; private set; }
        internal static CyriBex.Core.Setting<bool> NoLimits { get; private set; }
        internal static CyriBex.Core.Setting<float> Range { get; private set; }
        internal static CyriBex.Core.Setting<bool> Unbreakable { get; private set; }

        internal static void Init(CyriBex.Core.SettingsPage page)
        {
            Anywhere = page.Toggle("build_anywhere", "Build anywhere", false, SettingPolicy.Admin, true);
            WardOverride = page.Toggle("ward_override", "Ward override", false, SettingPolicy.Admin, true);
            NoLimits = page.Toggle("no_build_limits", "No build limits", false, SettingPolicy.Admin, true);
            // The slider runs from 5 to 50 in steps of 1, which matches BuildCheatRules' native
            // and maximum reach.
            Range = page.Slider("build_range", "Build range", BuildCheatRules.NativeReach, BuildCheatRules.NativeReach, BuildCheatRules.MaxReach, 1f, SettingPolicy.Admin, true);
            Unbreakable = page.Toggle("unbreakable_builds", "Unbreakable builds", false, SettingPolicy.Admin, true);

            var harmony = new Harmony("miteren.cyribex.cheats.build-controls");
            harmony.PatchAll(typeof(Patches));
            LedgerTrack.Patch(harmony, "cheats build controls");
            // Other build-limit code asks this delegate whether limits are lifted for a player.
            BuildLimits.Lifted = LimitsOff;

            Ledger.Add("cheats build control state", () =>
            {
                // The delegate is cleared only if it is still this one. Delegate equality compares
                // the method and target, so a replacement set elsewhere stays.
                if (BuildLimits.Lifted == (Func<Player, bool>)LimitsOff) BuildLimits.Lifted = null;
                // Native reach is restored only if Tick raised it, so a reach the game set itself
                // is left alone.
                if (_reachRaised && Player.m_localPlayer != null) Player.m_localPlayer.m_maxPlaceDistance = BuildCheatRules.NativeReach;
                _reachRaised = false;
                // With the settings null, every patch's null-conditional check fails, and the
                // patches fall through to the game's behaviour.
                Unbreakable = null; NoLimits = null; WardOverride = null; Anywhere = null; Range = null;
            });
        }

        /// <summary>Whether build limits are lifted for this player: the setting is on and the player is the local, owned one.</summary>
        private static bool LimitsOff(Player player)
            => NoLimits?.Value == true && CheatsActions.OwnsLocal(player);

        /// <summary>Applies the build range each frame; values at or below 5 keep the native reach.</summary>
        internal static void Tick()
        {
            var player = Player.m_localPlayer;
            if (player == null || Range == null) return;
            // Example: range 20 for the owned local player gives 20 and sets the flag. Changing it
            // back to 5 writes 5 once and clears the flag.
            var reach = BuildCheatRules.Reach(Range.Value, CheatsActions.OwnsLocal(player));
            // At native reach with nothing raised, m_maxPlaceDistance is not touched at all.
            if (reach <= BuildCheatRules.NativeReach && !_reachRaised) return;
            if (player.m_maxPlaceDistance != reach) player.m_maxPlaceDistance = reach;
            _reachRaised = reach > BuildCheatRules.NativeReach;
        }

        private static void SetLocationStatus(Player player, Player.PlacementStatus status)
        {
            // While build-anywhere applies to this player, the bypassed status is never stored,
            // and the previous status remains.
            if (Anywhere?.Value != true || !CheatsActions.OwnsLocal(player)) player.m_placementStatus = status;
        }
    }
}
