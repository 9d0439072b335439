/*
 * The player helpers of the cheats window: a movement speed multiplier for the local player, and
 * a skill editor that sets one skill of the local player to a level from 0 to 100.
 */
using System;
using System.Linq;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    internal static class PlayerHelpers
    {
        internal static Setting<float> Movement { get; private set; }
        internal static Setting<bool> SkillsEnabled { get; private set; }

        internal static void Init(SettingsPage page)
        {
            Movement = page.Slider("movement_speed", "Movement speed", 1f, 0.5f, 1.5f, 0.1f, SettingPolicy.Admin, true);
            SkillsEnabled = page.Toggle("skill_editing", "Skill editing", false, SettingPolicy.Admin, true);
            var harmony = new Harmony("miteren.cyribex.cheats.player-helpers");
            harmony.PatchAll(typeof(Patches));
            LedgerTrack.Patch(harmony, "cheats player helpers");
            Ledger.Add("cheats player helpers state", () => { Movement = null; SkillsEnabled = null; });
        }

        /// <summary>Every skill the game has, None left out.</summary>
        internal static Skills.SkillType[] Available(Skills skills)
            => skills == null ? Array.Empty<Skills.SkillType>()
                : ((Skills.SkillType[])Enum.GetValues(typeof(Skills.SkillType))).Where(type => type != Skills.SkillType.None).ToArray();

        internal static float ReadSkillLevel(Skills skills, Skills.SkillType type) => skills?.GetSkillLevel(type) ?? 0f;

        internal static string SetSkill(Skills.SkillType type, int level)
        {
            if (SkillsEnabled?.Value != true || !CheatsActions.Allowed)
                return Lang.T("cheats.action_unavailable", "Action unavailable.");
            level = Mathf.Clamp(level, 0, 100);
            Player.m_localPlayer.GetSkills().SetSkillLevel(type, level);
            return Lang.T("cheats.skill_set", "{0} set to {1}.", type, level);
        }

        private static class Patches
        {
            [HarmonyPatch(typeof(Player), nameof(Player.GetRunSpeedFactor)), HarmonyPostfix]
            private static void Speed(Player __instance, ref float __result)
            {
                if (Movement != null && __instance == Player.m_localPlayer) __result *= Movement.Value;
            }
        }
    }

    public static class PlayerHelperRules
    {
        /// <summary>A stepper step in tenths back to the multiplier: 12 gives 1.2.</summary>
        public static float Speed(int step) => step / 10f;

        /// <summary>The whole level shown for a skill, 0 to 100: 37.9 shows as 37.</summary>
        public static int SkillDisplayLevel(float level) => Mathf.Clamp(Mathf.FloorToInt(level), 0, 100);
    }
}
