/*
 * Localized texts and the modules' data folders. No language file ships, so a key shows its
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyriBex.Core
{
    public static class Lang
    {
        /// <summary>The fallback; with args, formatted with them.</summary>
        public static string T(string key, string fallback, params object[] args)
            => args == null || args.Length == 0 ? fallback : string.Format(fallback, args);
    }

    public static class BulkTables
    {
        /// <summary>The module's data folder, beside the config file; callers create it when they write.</summary>
        public static string Folder(string module) => Path.Combine(Settings.Folder, "CyriBex", module);
    }

    public static class MwLog
    {
        private static readonly HashSet<string> Warned = new HashSet<string>();

        public static void Info(string message) => UnityEngine.Debug.Log("[CyriBex] " + message);

        public static void Warn(string message) => UnityEngine.Debug.LogWarning("[CyriBex] " + message);

        /// <summary>Warns once per key for the whole run.</summary>
        public static void WarnOnce(string key, string message)
        {
            if (Warned.Add(key)) Warn(message);
        }
    }

    public static class PrefabListRules
    {
        /// <summary>Prefab names split at commas, semicolons and white space, matched ignoring
        /// case: "Wood, stone;Resin" gives Wood, stone and Resin.</summary>
        public static HashSet<string> Parse(string text)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text)) return names;
            foreach (string name in text.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                names.Add(name);
            return names;
        }
    }
}
