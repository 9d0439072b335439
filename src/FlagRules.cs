/*
 * Turns cheat toggles into an ordered list of status codes. Label maps each code to localized
 * display text, and Glyph maps it to an icon key. The code strings produced by Current are what
 * the switch cases in Label and Glyph match, so adding a flag means updating all three methods.
 * Codes that are not recognised fall through to the dev text and the dev icon.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    public static class FlagRules
    {
        /// <summary>
        /// The order of the returned list follows the order of the checks. Every player-side flag
        /// needs player to be true, while DEVCOMMANDS depends only on dev.
        /// </summary>
        public static List<string> Current(bool player, bool wind, bool god, bool ghost, bool fly,
            bool noCost, bool dev, bool safe, SafeAction actions, bool encumbered, bool loot, int multiplier,
            bool noCarry = false, bool noDurability = false, bool delete = false, bool unlimitedAmmo = false)
        {
            List<string> flags = new List<string>();
            if (player)
            {
                if (wind) { flags.Add("WIND"); }
                if (god) { flags.Add("GOD"); }
                if (ghost) { flags.Add("GHOST"); }
                if (fly) { flags.Add("FLY"); }
                if (noCost) { flags.Add("NO COST"); }
                if (noCarry) { flags.Add("NO CARRY LIMIT"); }
                if (noDurability) { flags.Add("NO DURABILITY LOSS"); }
                if (unlimitedAmmo) { flags.Add("UNLIMITED AMMO"); }
                if (delete) { flags.Add("DELETE"); }
                // The FREE sub-flags and ENCUMBERED appear only when safe is on. ENCUMBERED also
                // needs at least one SafeAction bit set.
                if (safe)
                {
                    flags.Add("SAFE STAMINA");
                    if ((actions & SafeAction.Sprint) != 0) { flags.Add("FREE SPRINT"); }
                    if ((actions & SafeAction.Jump) != 0) { flags.Add("FREE JUMP"); }
                    if ((actions & SafeAction.Build) != 0) { flags.Add("FREE BUILD"); }
                    if ((actions & SafeAction.Attack) != 0) { flags.Add("FREE ATTACKS"); }
                    if ((actions & SafeAction.Sneak) != 0) { flags.Add("FREE SNEAK"); }
                    if (encumbered && actions != 0) { flags.Add("ENCUMBERED"); }
                }
                // Invariant culture keeps the digits locale-free, so a multiplier of 3 always
                // gives "LOOT X3", which is the form Label and Glyph parse.
                if (loot) { flags.Add("LOOT X" + multiplier.ToString(CultureInfo.InvariantCulture)); }
            }
            if (dev) { flags.Add("DEVCOMMANDS"); }
            return flags;
        }

        public static string Label(string flag)
        {
            // Substring(6) drops the six characters of "LOOT X", so "LOOT X3" passes "3" into {0}.
            if (flag.StartsWith("LOOT X", StringComparison.Ordinal)) { return Lang.T("cheats.loot_x", "Loot x{0}", flag.Substring(6)); }
            switch (flag)
            {
                case "WIND": return Lang.T("cheats.wind", "Wind");
                case "GOD": return Lang.T("cheats.god", "God");
                case "GHOST": return Lang.T("cheats.ghost", "Ghost");
                case "FLY": return Lang.T("cheats.fly", "Fly");
                case "NO COST": return Lang.T("cheats.no_cost", "No cost");
                case "NO CARRY LIMIT": return Lang.T("cheats.no_carry_limit", "No carry limit");
                case "NO DURABILITY LOSS": return Lang.T("cheats.no_durability_loss", "No durability loss");
                case "UNLIMITED AMMO": return Lang.T("cheats.unlimited_ammo", "Unlimited ammo");
                case "DELETE": return Lang.T("cheats.delete", "Delete");
                case "SAFE STAMINA": return Lang.T("cheats.safe_stamina", "Safe stamina");
                case "FREE SPRINT": return Lang.T("cheats.free_sprint", "Free sprint");
                case "FREE JUMP": return Lang.T("cheats.free_jump", "Free jump");
                case "FREE BUILD": return Lang.T("cheats.free_build", "Free build");
                case "FREE ATTACKS": return Lang.T("cheats.free_attacks", "Free attacks");
                case "FREE SNEAK": return Lang.T("cheats.free_sneak", "Free sneak");
                case "ENCUMBERED": return Lang.T("cheats.encumbered", "Encumbered");
                // This branch covers DEVCOMMANDS and also any code not listed above.
                default: return Lang.T("cheats.dev", "Dev");
            }
        }

        public static string Glyph(string flag)
        {
            // Prefix and group checks run before the switch, so every FREE flag, SAFE STAMINA and
            // ENCUMBERED share the stamina icon.
            if (flag.StartsWith("LOOT X", StringComparison.Ordinal)) { return "loot"; }
            if (flag.StartsWith("FREE ", StringComparison.Ordinal) || flag == "SAFE STAMINA" || flag == "ENCUMBERED") { return "stamina"; }
            switch (flag)
            {
                case "WIND": return "wind";
                case "GOD": return "god";
                case "GHOST": return "ghost";
                case "FLY": return "fly";
                case "NO COST": return "nocost";
                // Some flags reuse icons: no carry limit shows loot and no durability loss shows
                // god.
                case "NO CARRY LIMIT": return "loot";
                case "NO DURABILITY LOSS": return "god";
                case "UNLIMITED AMMO": return "arrow";
                case "DELETE": return "warn";
                // This branch covers DEVCOMMANDS and also any code not listed above.
                default: return "dev";
            }
        }
    }
}
