// Stand-in for the BepInEx mod loader: plug-in base class and a plain-text config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public System.Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new System.Version(Version);
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ConfigFile _config;

        /// <summary>BepInEx/config/GUID.cfg under the current folder, made on first use.</summary>
        public ConfigFile Config
        {
            get
            {
                if (_config == null)
                {
                    string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
                    _config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", guid + ".cfg"), true);
                }
                return _config;
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal ConfigFile File;
        internal string Section, Key, Description;
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            File = file;
            Section = section;
            Key = key;
            Description = description;
            DefaultValue = _value = defaultValue;
        }

        public T DefaultValue { get; }

        /// <summary>Setting a new value saves the file.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                File.Save();
            }
        }

        internal override string Text
        {
            get
            {
                object v = _value;
                if (v is bool b) return b ? "true" : "false";
                if (v is string s) return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
                return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";
            }
            set
            {
                Type t = typeof(T);
                object v;
                if (t == typeof(string)) v = Unescape(value);
                else if (t.IsEnum) v = Enum.Parse(t, value, true);
                else v = Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                _value = (T)v;
            }
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    c = n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    /// <summary>A plain-text config: "[Section]" lines, then "key = value" lines; "#" lines are comments.
    /// Values read from the file wait for their Bind; unbound ones are written back as read.</summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> _read = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (System.IO.File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in System.IO.File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                    else if (!line.StartsWith("#") && eq > 0) _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (TryGetEntry(section, key, out ConfigEntry<T> entry)) return entry;
            entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_read.TryGetValue((section, key), out string text))
            {
                // A value the type cannot read keeps the default, as BepInEx does.
                try { entry.Text = text; }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
                {
                    Debug.LogWarning("Config " + section + "." + key + ": cannot read \"" + text + "\"");
                }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Finds an entry bound before in this run.</summary>
        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = _entries.Find(e => e.Section == section && e.Key == key) as ConfigEntry<T>;
            return entry != null;
        }

        public void Save()
        {
            Dictionary<(string, string), string> all = new Dictionary<(string, string), string>(_read);
            Dictionary<(string, string), string> notes = new Dictionary<(string, string), string>();
            foreach (ConfigEntryBase e in _entries)
            {
                all[(e.Section, e.Key)] = e.Text;
                notes[(e.Section, e.Key)] = e.Description;
            }
            List<(string, string)> keys = new List<(string, string)>(all.Keys);
            keys.Sort((a, b) => a.Item1 != b.Item1 ? string.CompareOrdinal(a.Item1, b.Item1) : string.CompareOrdinal(a.Item2, b.Item2));
            StringBuilder sb = new StringBuilder();
            string section = null;
            foreach ((string, string) k in keys)
            {
                if (k.Item1 != section)
                {
                    section = k.Item1;
                    sb.Append(sb.Length > 0 ? "\n" : "").Append('[').Append(section).Append("]\n");
                }
                if (notes.TryGetValue(k, out string note) && !string.IsNullOrEmpty(note)) sb.Append("# ").Append(note.Replace("\n", " ")).Append('\n');
                sb.Append(k.Item2).Append(" = ").Append(all[k]).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            System.IO.File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
