/*
 * Pure decision rules for the destroy tools: when a tool is active, what counts as a ground item
 * within 30 units, reach checks and aim outcomes.
 */
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    public static class DestroyRules
    {
        public const float GroundRadius = 30f;

        public static bool Enabled(bool on, bool allowed) => on && allowed;

        public static bool GroundItem(bool networked, bool piece, bool swimmingFish, float distance)
            => networked && !piece && !swimmingFish && distance <= GroundRadius;

        public static bool InReach(float distance, float reach, float offset) => distance < reach + offset;

        /// <summary>
        /// Players, graves, altars and locations are always Kept, even when networked.
        /// </summary>
        public static DeleteAim Aim(bool networked, bool player, bool grave, bool altar, bool location)
            => player || grave || altar || location ? DeleteAim.Kept : networked ? DeleteAim.Delete : DeleteAim.Nothing;
    }
}
