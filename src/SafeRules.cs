/*
 * The stamina actions Safe stamina can make free, and its pure rules: who counts as hostile,
 * which running action is covered, and when regeneration gets its extra step.
 */
using System;
using System.Collections.Generic;

namespace CyriBex.Cheats
{
    /// <summary>Stamina actions, as flags: the enabled set, and the one action on top of the stack.</summary>
    [Flags]
    public enum SafeAction
    {
        None = 0,
        Sprint = 1,
        Jump = 2,
        Build = 4,
        Attack = 8,
        Sneak = 16,
    }

    public static class SafeRules
    {
        /// <summary>Dead, tamed and passive creatures never count, and only enemies do.</summary>
        public static bool IsHostile(bool dead, bool tamed, bool enemy, bool passive)
            => !dead && !tamed && enemy && !passive;

        /// <summary>The switches move to On once, and only while every one is still at the old Off.</summary>
        public static bool MoveActionDefaults(bool done, bool[] values)
            => !done && values != null && Array.TrueForAll(values, value => !value);

        public static bool IsIgnored(string name, HashSet<string> ignored)
            => name != null && ignored != null && ignored.Contains(name);

        public static bool CheckDue(float now, float next) => now >= next;

        /// <summary>The edge of the radius counts as inside.</summary>
        public static bool Within(float sqrDistance, float radius) => sqrDistance <= radius * radius;

        /// <summary>The top action must be enabled; swimming is never free, and encumbered only when allowed.</summary>
        public static bool Covers(SafeAction enabled, SafeAction top, bool encumbered, bool encumberedAllowed, bool swimming)
            => top != SafeAction.None && (enabled & top) == top && !swimming && (!encumbered || encumberedAllowed);

        /// <summary>The game's own regeneration stops while any of these holds.</summary>
        public static bool RegenPaused(bool swimming, bool inAttack, bool inDodge, bool wallRunning, bool encumbered)
            => swimming || inAttack || inDodge || wallRunning || encumbered;

        /// <summary>The extra step needs some action enabled, no swimming, Attack for an attack and the
        /// encumbered switch while encumbered.</summary>
        public static bool RegenCovered(SafeAction enabled, bool swimming, bool inAttack, bool encumbered, bool encumberedAllowed)
            => enabled != SafeAction.None && !swimming && (!inAttack || (enabled & SafeAction.Attack) != 0)
               && (!encumbered || encumberedAllowed);

        /// <summary>Only where the game itself does not regenerate (paused, or its regen delay still
        /// running) and stamina is below max, so the step never doubles the game's own.</summary>
        public static bool ExtraRegen(bool paused, float stamina, float max, float regenTimer)
            => max > 0f && stamina < max && (paused || regenTimer > 0f);
    }
}
