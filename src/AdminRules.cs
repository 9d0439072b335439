/*
 * Holds the admin console's game-free rules: wildcard name matching, the prefab include and ignore
 * filter, coordinate parsing and formatting, radius and switch words, message joining and item
 * level arithmetic. Every method here is static and works only on its arguments, so each can be
 * checked without a running game. The player and self commands call these rules to decide what a
 * pattern picks and how a typed word is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    // The parts of the admin console that can be checked without a game running:
    // name matching, coordinates and argument words.
    //
    // A pattern with no wildcard matches the object or the player of exactly that
    // name and nothing else; only an explicit * widens it.
    public static class AdminRules
    {
        // The default for any command that reaches around the caster.
        public const float DefaultRadius = 20f;
        /// <summary>
        /// Any larger radius asked for is lowered to this by Radius.
        /// </summary>
        public const float MaxRadius = 500f;

        // Ceilings no pattern can evade.
        public const int MaxFind = 100;
        /// <summary>
        /// SearchId prints at most this many ids, though its count still reports every match.
        /// </summary>
        public const int MaxListed = 200;
        public const int MaxUndo = 50;
        public const int MaxObjects = 5000;
        public const int MaxSpawn = 1000;

        public static bool Matches(string pattern, string name)
        {
            // An empty pattern matches nothing, and a null name is never matched.
            if (string.IsNullOrEmpty(pattern) || name == null) return false;
            if (pattern == "*") return true;

            var trailing = pattern.EndsWith("*", StringComparison.Ordinal);
            var leading = pattern.StartsWith("*", StringComparison.Ordinal);
            // The stars are noted first and then stripped, so "*oak*" tests for "oak" anywhere,
            // "oak*" for a prefix and "*oak" for a suffix, all ignoring case.
            var core = pattern.Trim('*');
            // A pattern made only of stars, such as "**", matches every name, just as "*" does.
            if (core.Length == 0) return true;

            if (trailing && leading) return name.IndexOf(core, StringComparison.OrdinalIgnoreCase) >= 0;
            if (trailing) return name.StartsWith(core, StringComparison.OrdinalIgnoreCase);
            if (leading) return name.EndsWith(core, StringComparison.OrdinalIgnoreCase);
            return string.Equals(name, core, StringComparison.OrdinalIgnoreCase);
        }

        // Patterns are comma separated, and one name is accepted by any of them.
        public static bool MatchesAny(string patterns, string name)
        {
            if (string.IsNullOrEmpty(patterns)) return false;

            // Example: "Birch*, Oak" accepts "BirchTall" and "oak", but not "Oak_log".
            foreach (var pattern in patterns.Split(','))
                if (Matches(pattern.Trim(), name)) return true;
            return false;
        }

        // An empty id list means every ordinary prefab, and never the server's own
        // (the underscore family). Naming a prefab that does begin with an
        // underscore is the only way to reach one.
        public static bool Included(string ids, string ignored, string name)
        {
            if (name == null) return false;

            // With no id list, every name is included except those that begin with an underscore.
            if (string.IsNullOrEmpty(ids))
            {
                if (name.StartsWith("_", StringComparison.Ordinal)) return false;
            }
            else
            {
                var ok = false;
                foreach (var pattern in ids.Split(','))
                {
                    var word = pattern.Trim();
                    // An underscore name can only be matched by a pattern that itself starts with
                    // an underscore, so "*" or "Zone*" never reach "_ZoneCtrl", while "_Zone*"
                    // does.
                    if (name.StartsWith("_", StringComparison.Ordinal) && !word.StartsWith("_", StringComparison.Ordinal)) continue;
                    if (Matches(word, name)) ok = true;
                }
                if (!ok) return false;
            }
            // The ignore list is applied last and removes a name even when the id list named it.
            return !MatchesAny(ignored, name);
        }

        public static bool Untouchable(bool player, bool terrainData, bool zoneControl)
            => player || terrainData || zoneControl;

        // The indexes of every name the pattern matches.
        public static List<int> Find(IReadOnlyList<string> names, string pattern)
        {
            var found = new List<int>();
            if (string.IsNullOrEmpty(pattern)) return found;

            // Exact or wildcard matches are collected first; a single exact hit such as "birch"
            // against "Birch" then stops the substring pass below.
            for (var i = 0; i < names.Count; i++)
                if (Matches(pattern, names[i])) found.Add(i);

            // No wildcard and no exact hit falls back to a plain substring, so
            // "Birch" still finds BirchTall.
            if (found.Count != 0 || pattern.IndexOf('*') >= 0) return found;
            for (var i = 0; i < names.Count; i++)
                if (names[i] != null && names[i].IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0) found.Add(i);
            return found;
        }

        // Two coordinates, or two and the height. Anything else is refused
        // rather than half understood, because a half understood coordinate is a
        // teleport somewhere that was not asked for.
        public static bool TryPoint(string text, out float x, out float z, out float y, out bool hasY)
        {
            x = z = y = 0f;
            hasY = false;
            if (string.IsNullOrEmpty(text)) return false;

            var parts = text.Split(',');
            // Commas split the point, so a point is always one argument word. "100,-200" gives x
            // 100 and z -200 with no height; "1,2,3,4" and "5" are refused.
            if (parts.Length < 2 || parts.Length > 3) return false;
            // The order is x, z and then the height, matching the order in which Point prints.
            if (!AdminArgs.TryNumber(parts[0], out x) || !AdminArgs.TryNumber(parts[1], out z)) return false;
            if (parts.Length == 3)
            {
                if (!AdminArgs.TryNumber(parts[2], out y)) return false;
                hasY = true;
            }
            return true;
        }

        /// <summary>
        /// The arguments arrive as x, y, z but are printed in the order x, z, y, rounded to whole
        /// numbers: Point(10.4, 35, -7.6) gives "x 10, z -8, y 35".
        /// </summary>
        public static string Point(float x, float y, float z)
            => string.Format(CultureInfo.InvariantCulture, "x {0:0}, z {1:0}, y {2:0}", x, z, y);

        // A radius flag wins over the positional word, and nothing given at all is
        // the default rather than everything there is.
        public static float Radius(AdminArgs args, int word, float fallback)
        {
            float value;
            // A "radius" option, when given, replaces the positional word entirely.
            var text = args.Get("radius") ?? args.Word(word);
            // Unreadable text, zero, negative values and NaN all fail the greater-than test, so
            // each of them gives the fallback.
            if (!AdminArgs.TryNumber(text, out value) || !(value > 0f)) return fallback;
            // Example: 900 becomes 500, while 12 stays 12.
            return Math.Min(value, MaxRadius);
        }

        // A message's colour. Anything but the two named words is the default.
        public static bool TryMessageKind(string word, out int kind)
        {
            // The result reports whether the word was a kind word and so consumed; callers turn a
            // kind of 0 into 2.
            kind = 0;
            if (string.Equals(word, "center", StringComparison.OrdinalIgnoreCase)) kind = 2;
            else if (string.Equals(word, "side", StringComparison.OrdinalIgnoreCase)) kind = 1;
            return kind != 0;
        }

        // on/off/1/0/true/false; nothing given flips the current value, and
        // anything else is refused.
        public static bool TrySwitch(string word, bool current, out bool value)
        {
            // The flipped value is set first, so an empty word returns it, and a refused word
            // leaves it in place as well.
            value = !current;
            if (string.IsNullOrEmpty(word)) return true;

            // Lowercased first, so "ON" and "True" are accepted too.
            switch (word.ToLowerInvariant())
            {
                case "1": case "on": case "true": value = true; return true;
                case "0": case "off": case "false": value = false; return true;
                default: return false;
            }
        }

        // A message may be more than one word. The words already read off are
        // skipped, and what is left is joined back into the single string the
        // game draws.
        public static string Join(IReadOnlyList<string> words, int from)
        {
            var sb = new StringBuilder();
            // A start index at or beyond the end gives an empty string, which callers treat as a
            // missing message.
            for (var i = from; i < words.Count; i++)
            {
                if (sb.Length != 0) sb.Append(' ');
                sb.Append(words[i]);
            }
            return sb.ToString();
        }

        // An upgrade adds the amount, or without one raises to the maximum and
        // never lowers; a level sets the amount outright. Never below one.
        public static int ItemLevel(bool upgrade, bool hasAmount, int amount, int current, int max)
        {
            // With upgrade and no amount, current 2 and max 4 give 4, and current 5 stays 5. With
            // upgrade and amount 2, current 3 becomes 5, and the maximum does not cap it. A level
            // with no amount leaves the current quality unchanged.
            var value = upgrade
                ? (hasAmount ? current + amount : Math.Max(current, max))
                : (hasAmount ? amount : current);
            // A level of -3, or an upgrade ending at 0, comes out as 1.
            return Math.Max(1, value);
        }
    }
}
