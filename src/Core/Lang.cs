/*
 * Localized texts and the modules' data folders. Lang reads "key=text" lines from the file of the
 * player's language in the "lang" data folder once; a key it lacks shows its fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CyriBex.Core
{
    public static class Lang
    {
        private static Dictionary<string, string> _texts;

        /// <summary>The loaded text for key, else fallback; with args, formatted with them.</summary>
        public static string T(string key, string fallback, params object[] args)
        {
            _texts ??= Load(Path.Combine(BulkTables.Folder("lang"), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".txt"));
            string text = _texts.TryGetValue(key, out string found) ? found : fallback;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>"key=text" lines; a line without "=" is skipped, "\n" in a text is a line break.</summary>
        public static Dictionary<string, string> Load(string path)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            if (!File.Exists(path)) return texts;
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split > 0) texts[line.Substring(0, split).Trim()] = line.Substring(split + 1).Replace("\\n", "\n");
            }
            return texts;
        }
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
