/*
 * Skips the stamina costs of chosen player actions while no hostile creature is within a set
 * radius of the local player, and adds an extra stamina regeneration step in that state. Init
 * registers the settings and applies the attribute patches in Patches. It also wraps the game's
 * action methods so a prefix pushes the action onto Running and a shared finalizer pops it. The
 * UseStamina and HaveStamina patches then ask Free whether the innermost running action is
 * covered. Safety comes from a throttled creature scan cached in _safe and _nextCheck. Separate
 * toggles make stamina, eitr and ammo unlimited for the local player whether or not the area is
 * safe.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    /// <summary>
    /// Free actions while no hostile creature is near: stamina costs of the chosen
    /// actions are skipped and regeneration gets an extra step.
    /// </summary>
    public static class SafeStamina
    {
        private static Setting<bool> _on;
        private static Setting<float> _radius;
        private static Setting<bool> _sprint;
        private static Setting<bool> _jump;
        private static Setting<bool> _build;
        private static Setting<bool> _attack;
        private static Setting<bool> _sneak;
        private static Setting<bool> _encumbered;
        private static Setting<string> _ignored;

        /// <summary>
        /// Used both by PatchAll and by Wrap, so Init must create it before any Wrap call.
        /// </summary>
        private static Harmony _harmony;
        /// <summary>
        /// Unscaled time at which the next creature scan is due; zero makes the next IsSafe call
        /// scan at once.
        /// </summary>
        private static float _nextCheck;
        /// <summary>
        /// Result of the last scan, returned between scans.
        /// </summary>
        private static bool _safe;

        // The ignored list is parsed again only when its text changes.
        private static HashSet<string> _ignoredSet = new HashSet<string>();
        private static string _ignoredText = "";

        // Actions currently running: each wrapped method pushes on entry and its
        // finalizer pops, so nested calls keep the innermost action on top.
        private static readonly List<SafeAction> Running = new List<SafeAction>();

        internal static Setting<bool> UnlimitedStamina { get; private set; }
        internal static Setting<bool> UnlimitedEitr { get; private set; }
        internal static Setting<bool> UnlimitedAmmo { get; private set; }

        /// <summary>
        /// False before Init and after the ledger entry nulls _on, so every check built on it turns
        /// off too.
        /// </summary>
        public static bool Enabled { get { return _on != null && _on.Value; } }

        internal static SafeAction Actions { get { return EnabledActions(); } }

        internal static bool Encumbered { get { return On(_encumbered); } }

        public static void Init(SettingsPage page)
        {
            // Only the master switch passes false as the last argument; the safe settings use the
            // Host policy and the unlimited toggles use Admin.
            _on = page.Toggle("safe_stamina", "Safe stamina", false, SettingPolicy.Host, false);
            _radius = page.Slider("safe_radius", "Safe radius", 25f, 5f, 60f, 5f, SettingPolicy.Host, true);
            _sprint = page.Toggle("safe_sprint", "Free sprint", true, SettingPolicy.Host, true);
            _jump = page.Toggle("safe_jump", "Free jump", true, SettingPolicy.Host, true);
            _build = page.Toggle("safe_build", "Free build", true, SettingPolicy.Host, true);
            _attack = page.Toggle("safe_attack", "Free attacks", true, SettingPolicy.Host, true);
            _sneak = page.Toggle("safe_sneak", "Free sneak", true, SettingPolicy.Host, true);
            _encumbered = page.Toggle("safe_encumbered", "Free while encumbered", false, SettingPolicy.Host, true);
            _ignored = page.Text("safe_ignored", "Ignored creatures", "", SettingPolicy.Host, true);
            UnlimitedStamina = page.Toggle("unlimited_stamina", "Unlimited stamina", false, SettingPolicy.Admin, true);
            UnlimitedEitr = page.Toggle("unlimited_eitr", "Unlimited eitr", false, SettingPolicy.Admin, true);
            UnlimitedAmmo = page.Toggle("unlimited_ammo", "Unlimited ammo", false, SettingPolicy.Admin, true);

            _harmony = new Harmony("miteren.cyribex.cheats.safestamina");
            // Applies only the attribute-declared patches in the nested Patches class; the action
            // wrappers below are added by hand.
            _harmony.PatchAll(typeof(Patches));

            // One finalizer serves every wrapped method. Harmony runs finalizers even when the
            // original throws, so each push from a prefix is matched by a pop.
            HarmonyMethod leave = new HarmonyMethod(typeof(SafeStamina), "Leave");
            // Several methods map to one action, for example Jump and OnJump. When one calls the
            // other, the same action is pushed twice and popped twice.
            Wrap(typeof(Player), "CheckRun", "EnterSprint", leave);
            Wrap(typeof(Character), "Jump", "EnterJump", leave);
            Wrap(typeof(Player), "OnJump", "EnterJump", leave);
            Wrap(typeof(Player), "UpdateCrouch", "EnterSneak", leave);
            Wrap(typeof(Player), "OnSneaking", "EnterSneak", leave);
            Wrap(typeof(Player), "UpdatePlacement", "EnterBuild", leave);
            Wrap(typeof(Player), "Repair", "EnterBuild", leave);
            Wrap(typeof(Attack), "Start", "EnterAttack", leave);
            Wrap(typeof(Attack), "Update", "EnterAttack", leave);
            Wrap(typeof(Attack), "OnAttackTrigger", "EnterAttack", leave);

            LedgerTrack.Patch(_harmony, "cheats safe stamina");
            // Clears the action stack and scan cache and nulls every safe setting, so Enabled and
            // On report false until Init runs again.
            Ledger.Add("cheats safe stamina state", delegate
            {
                Running.Clear();
                _safe = false;
                _nextCheck = 0f;
                _on = null;
                _radius = null;
                _sprint = null;
                _jump = null;
                _build = null;
                _attack = null;
                _sneak = null;
                _encumbered = null;
                _ignored = null;
                _ignoredSet = new HashSet<string>();
                _ignoredText = "";
            });
        }

        // Turns the action switches on once; the done flag is kept in its own section.
        internal static void MoveActionDefaults(ConfigFile config)
        {
            if (config == null)
            {
                return;
            }
            // Bound in its own Migrations section; it is set to true at the end, so the move is
            // decided at most once per config file.
            ConfigEntry<bool> done = config.Bind("Migrations", "safe_actions_on", false,
                "Done once: the Safe stamina action switches moved to On.");
            // Filled in parallel with keys, so current[i] and values[i] both belong to keys[i].
            ConfigEntry<bool>[] current = new ConfigEntry<bool>[5];
            string[] keys = new string[] { "safe_sprint", "safe_jump", "safe_build", "safe_attack", "safe_sneak" };
            bool[] values = new bool[5];
            for (int i = 0; i < keys.Length; i++)
            {
                // Without every switch entry the move is left for a later run.
                if (!config.TryGetEntry("Settings", keys[i], out current[i]))
                {
                    return;
                }
                values[i] = current[i].Value;
            }
            // SafeRules decides from the done flag and the five current values whether all five
            // switches are set to true.
            if (SafeRules.MoveActionDefaults(done.Value, values))
            {
                foreach (ConfigEntry<bool> switched in current)
                {
                    switched.Value = true;
                }
            }
            if (!done.Value)
            {
                done.Value = true;
            }
        }

        private static void Wrap(Type type, string name, string prefixName, HarmonyMethod finalizer)
        {
            // The prefix is found by name among this class's Enter methods, so prefixName must
            // match one of them exactly.
            HarmonyMethod prefix = new HarmonyMethod(typeof(SafeStamina), prefixName);
            MethodInfo method = AccessTools.Method(type, name);
            // A method missing from the game is logged and skipped, and the remaining wraps still
            // go ahead.
            if (method == null)
            {
                MwLog.Warn("cheats: no " + type.Name + "." + name);
                return;
            }
            _harmony.Patch(method, prefix: prefix, finalizer: finalizer);
        }

        private static void EnterSprint() { Running.Add(SafeAction.Sprint); }
        private static void EnterJump() { Running.Add(SafeAction.Jump); }
        private static void EnterBuild(Player __instance) { Running.Add(SafeAction.Build); }
        private static void EnterAttack() { Running.Add(SafeAction.Attack); }
        private static void EnterSneak() { Running.Add(SafeAction.Sneak); }

        private static void Leave()
        {
            // Keeps a pop from failing when the stack was cleared, for example by the ledger
            // reset, while a wrapped method was still running.
            if (Running.Count == 0)
            {
                return;
            }
            Running.RemoveAt(Running.Count - 1);
        }

        private static bool On(Setting<bool> s) { return s != null && s.Value; }

        /// <summary>
        /// Limited to the local player, so other Player objects on this client keep their normal
        /// costs.
        /// </summary>
        private static bool Unlimited(Setting<bool> s, Player p) { return On(s) && p != null && p == Player.m_localPlayer; }

        /// <summary>
        /// Builds a flag set from the switches; with only sprint and jump on, the result is Sprint
        /// | Jump.
        /// </summary>
        private static SafeAction EnabledActions()
        {
            SafeAction actions = SafeAction.None;
            if (On(_sprint)) actions |= SafeAction.Sprint;
            if (On(_jump)) actions |= SafeAction.Jump;
            if (On(_build)) actions |= SafeAction.Build;
            if (On(_attack)) actions |= SafeAction.Attack;
            if (On(_sneak)) actions |= SafeAction.Sneak;
            return actions;
        }

        private static HashSet<string> Ignored()
        {
            string text = _ignored != null ? _ignored.Value : "";
            // Ordinal comparison against the last parsed text means PrefabListRules.Parse runs
            // only when the setting's text changes.
            if (!string.Equals(text, _ignoredText, StringComparison.Ordinal))
            {
                _ignoredText = text;
                _ignoredSet = PrefabListRules.Parse(text);
            }
            return _ignoredSet;
        }

        /// <summary>No hostile creature inside the safe radius, throttled to four scans a second.</summary>
        public static bool IsSafe()
        {
            // Returns false before Init and while there is no local player.
            Player player = Player.m_localPlayer;
            if (player == null || _radius == null)
            {
                return false;
            }
            // Unscaled time keeps the throttle running when the game's time scale changes. After a
            // scan at 10.0, calls before 10.25 return the cached _safe.
            float now = Time.unscaledTime;
            if (!SafeRules.CheckDue(now, _nextCheck))
            {
                return _safe;
            }
            _nextCheck = now + 0.25f;
            _safe = Scan(player, _radius.Value);
            return _safe;
        }

        private static bool Scan(Player player, float radius)
        {
            Vector3 from = player.transform.position;
            HashSet<string> ignored = Ignored();
            // Returns false at the first hostile creature found. With no other creatures, or only
            // ignored, distant or non-hostile ones, the area counts as safe.
            foreach (Character other in Character.GetAllCharacters())
            {
                if (other == null || other == player)
                {
                    continue;
                }
                if (SafeRules.IsIgnored(Utils.GetPrefabName(other.gameObject), ignored))
                {
                    continue;
                }
                // Squared distance is passed to Within, so no square root is taken per creature.
                if (!SafeRules.Within((other.transform.position - from).sqrMagnitude, radius))
                {
                    continue;
                }
                BaseAI ai = other.GetBaseAI();
                // Animals, and passive-aggressive monsters that have not been aggravated, are
                // counted as passive for the hostility rule.
                bool passive = ai is AnimalAI
                    || (ai is MonsterAI monster && monster.m_passiveAggresive && !monster.IsAggravated());
                if (SafeRules.IsHostile(other.IsDead(), other.IsTamed(), BaseAI.IsEnemy(player, other), passive))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Active(Player p)
        {
            // IsSafe comes last, so a scan runs only when the feature is on and the player is the
            // local one.
            return Enabled && p != null && p == Player.m_localPlayer && IsSafe();
        }

        internal static bool Free(Player p)
        {
            // An empty stack means no wrapped action is running, so the method returns before any
            // scan is made.
            if (Running.Count == 0 || !Active(p))
            {
                return false;
            }
            // Only the innermost running action is judged. Encumbrance, the encumbered switch and
            // swimming without ground contact can still block the free use.
            return SafeRules.Covers(
                EnabledActions(),
                Running[Running.Count - 1],
                p.IsEncumbered(),
                On(_encumbered),
                p.IsSwimming() && !p.IsOnGround());
        }

        internal static void ForceRecheck()
        {
            _nextCheck = 0f;
        }

        private static class Patches
        {
            [HarmonyPatch(typeof(Player), "UseStamina")]
            [HarmonyPrefix]
            private static bool UseStamina(Player __instance, bool __runOriginal = true)
            {
                // An earlier prefix has already skipped the original, so this one keeps it
                // skipped.
                if (!__runOriginal)
                {
                    return false;
                }
                // Returning false skips the game's stamina deduction when the action is free or
                // stamina is unlimited.
                return !Free(__instance) && !Unlimited(UnlimitedStamina, __instance);
            }

            [HarmonyPatch(typeof(Player), nameof(Player.UseEitr))]
            [HarmonyPrefix]
            private static bool UseEitr(Player __instance) => !Unlimited(UnlimitedEitr, __instance);

            // With unlimited ammo the loaded ammo is handed out and nothing is taken from the inventory.
            [HarmonyPatch(typeof(Attack), nameof(Attack.UseAmmo))]
            [HarmonyPrefix]
            private static bool UseAmmo(Attack __instance, out ItemDrop.ItemData ammoItem, ref bool __result)
            {
                // The out parameter must be set on every path, so it is assigned before the check.
                ammoItem = __instance.m_ammoItem;
                if (!Unlimited(UnlimitedAmmo, __instance.m_character as Player)) return true;
                // The call succeeds only if ammo is loaded, and the original, with its inventory
                // change, is skipped.
                __result = ammoItem != null;
                return false;
            }

            [HarmonyPatch(typeof(Player), "HaveStamina")]
            [HarmonyPostfix]
            private static void HaveStamina(Player __instance, ref bool __result)
            {
                // Only turns a false answer into true; the game's true answer is never overridden.
                if (!__result && Free(__instance))
                {
                    __result = true;
                }
            }

            // After the game's own update, adds one extra regen step while safe.
            [HarmonyPatch(typeof(Player), "UpdateStats", new Type[] { typeof(float) })]
            [HarmonyPostfix]
            private static void UpdateStats(Player __instance, float dt)
            {
                Player p = __instance;
                // The network view and its ZDO must be valid because the new stamina is written to
                // the ZDO below. Intro and teleport frames are left alone.
                if (!Active(p) || p.m_seman == null || p.m_nview == null || !p.m_nview.IsValid() || p.m_nview.GetZDO() == null
                    || p.InIntro() || p.IsTeleporting())
                {
                    return;
                }
                bool swimming = p.IsSwimming() && !p.IsOnGround();
                // Computed before the coverage check but used only once ExtraRegen decides whether
                // a step is due.
                bool paused = SafeRules.RegenPaused(swimming, p.InAttack(), p.InDodge(), p.m_wallRunning, p.IsEncumbered());
                // No extra step is given unless the enabled actions cover the player's current
                // state.
                if (!SafeRules.RegenCovered(EnabledActions(), swimming, p.InAttack(), p.IsEncumbered(), On(_encumbered)))
                {
                    return;
                }
                float max = p.GetMaxStamina();
                if (!SafeRules.ExtraRegen(paused, p.m_stamina, max, p.m_staminaRegenTimer))
                {
                    return;
                }
                // The step grows as stamina drops. With regen 5, stamina 50 of 100 and multiplier
                // 1, the step is 5 + 0.5 × 5 = 7.5, or 6 while blocking.
                float step = (p.m_staminaRegen + (1f - p.m_stamina / max) * p.m_staminaRegen * p.m_staminaRegenTimeMultiplier) * (p.IsBlocking() ? 0.8f : 1f);
                float seMultiplier = 1f;
                // Status effects scale the step through seMultiplier, starting from 1.
                p.m_seman.ModifyStaminaRegen(ref seMultiplier);
                // Continuing the example with dt 0.02 and rate 1, 0.15 is added, and the result is
                // capped at max.
                p.m_stamina = Mathf.Min(max, p.m_stamina + step * seMultiplier * dt * Game.m_staminaRegenRate);
                // Stores the new value in the ZDO so the networked stamina matches the local
                // field.
                p.m_nview.GetZDO().Set(ZDOVars.s_stamina, p.m_stamina);
            }
        }
    }
}
