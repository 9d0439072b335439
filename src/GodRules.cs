/*
 * Pure god-mode health decisions on plain values: protection needs all three conditions, and
 * Health lets a change through unless protected and not loading.
 */
using System;

namespace CyriBex.Cheats
{
    /// <summary>Pure God Mode guard rules, game-free for headless proof.</summary>
    public static class GodRules
    {
        public static bool Protects(bool godMode, bool localPlayer, bool owner)
        {
            return godMode && localPlayer && owner;
        }

        public static bool Restore(bool remembered, bool allowed)
        {
            return remembered && allowed;
        }

        /// <summary>
        /// Only decreases are guarded: requested 20 against current 80 returns 80, or 50 with
        /// maximum 50; increases pass unchanged.
        /// </summary>
        public static float Health(bool protect, float current, float requested,
            float maximum = float.PositiveInfinity, bool loading = false)
        {
            if (!protect || loading || !(requested < current)) return requested;
            return Math.Max(requested, Math.Min(current, maximum));
        }
    }
}
