/*
 * Settings of the modules. A page holds its settings in order; each setting is kept in the
 * plug-in's config file, section "Settings", under its own id (a Fresh one only for the run).
 * Its policy says who may change it in the game; TrySetLocal refuses a change the local player
 * may not make. Every change raises the setting's Changed and Settings.AnyChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;

namespace CyriBex.Core
{
    /// <summary>Who may change a setting in the game, and how its value lives.</summary>
    [Flags]
    public enum SettingPolicy
    {
        /// <summary>Anyone, on their own game (key bindings).</summary>
        Local = 1,
        /// <summary>Only the host or a solo player.</summary>
        Host = 2,
        /// <summary>The server's value; only the host changes it.</summary>
        Server = 4,
        /// <summary>The host or an admin.</summary>
        Admin = 8,
        /// <summary>The host or an admin; the server's value overrides a client's.</summary>
        ServerOverride = 16,
        /// <summary>The server's value wins everywhere; only the host changes it.</summary>
        ServerAuthoritative = 32,
        /// <summary>Changed in the config file only, never in the game.</summary>
        Locked = 64,
        /// <summary>Starts at its default in every run: not kept in the config file.</summary>
        Fresh = 128,
        /// <summary>Takes effect after a restart (its tip says so).</summary>
        RestartRequired = 256,
    }

    public static class SettingRules
    {
        /// <summary>Locked: never; Local: always; Host, Server, ServerAuthoritative: the host;
        /// anything else (Admin, ServerOverride, no owner given): the host or an admin.</summary>
        public static bool Editable(SettingPolicy policy, bool host, bool admin)
        {
            if ((policy & SettingPolicy.Locked) != 0) return false;
            if ((policy & SettingPolicy.Local) != 0) return true;
            if ((policy & (SettingPolicy.Host | SettingPolicy.Server | SettingPolicy.ServerAuthoritative)) != 0) return host;
            return host || admin;
        }

        /// <summary>A slider value clamped to min..max and moved to the nearest step from min.</summary>
        public static float Slide(float value, float min, float max, float step)
        {
            if (step > 0f) value = min + (float)Math.Round((value - min) / step) * step;
            return Math.Clamp(value, min, max);
        }
    }

    /// <summary>One setting, whatever its type.</summary>
    public abstract class Setting
    {
        /// <summary>Page id and key: "cheats.map_reveal".</summary>
        public string Id { get; internal set; }
        /// <summary>The key in the config file's "Settings" section.</summary>
        public string Key { get; internal set; }
        public string Label { get; internal set; }
        public SettingPolicy Policy { get; internal set; }
        /// <summary>Shown indented, as a detail of the setting above it.</summary>
        public bool Indented { get; internal set; }
        public float Min { get; internal set; }
        public float Max { get; internal set; }
        public float Step { get; internal set; }
        /// <summary>Set for a key binding: the Keys id it rebinds.</summary>
        public string KeyId { get; internal set; }

        public event Action Changed;

        public string ShownLabel => Lang.T(Id, Label);
        public bool Editable => SettingRules.Editable(Policy, Settings.IsHost, Settings.CanAdmin);

        protected void Raise()
        {
            Changed?.Invoke();
            Settings.RaiseAnyChanged();
        }
    }

    public sealed class Setting<T> : Setting
    {
        private readonly ConfigEntry<T> _entry;
        private T _value;

        internal Setting(ConfigEntry<T> entry, T value)
        {
            _entry = entry;
            _value = value;
        }

        public T Value => _entry != null ? _entry.Value : _value;

        /// <summary>Changes the value when the local player may; reason says why not.</summary>
        public bool TrySetLocal(T value, out string reason)
        {
            reason = null;
            if (!Editable)
            {
                reason = Lang.T("core.setting_locked", "You cannot change this setting here.");
                return false;
            }
            if (value is float number && Max > Min) value = (T)(object)SettingRules.Slide(number, Min, Max, Step);
            if (EqualityComparer<T>.Default.Equals(value, Value)) return true;
            if (_entry != null) _entry.Value = value;
            else _value = value;
            Raise();
            return true;
        }
    }

    /// <summary>A titled group of settings, in the order they were made.</summary>
    public sealed class SettingsPage
    {
        public string Id { get; }
        public string Title { get; }
        public List<Setting> Rows { get; } = new List<Setting>();

        internal SettingsPage(string id, string title)
        {
            Id = id;
            Title = title;
        }

        public Setting<bool> Toggle(string id, string label, bool value, SettingPolicy policy, bool indented = false)
            => Add(id, label, value, policy, indented);

        public Setting<float> Slider(string id, string label, float value, float min, float max, float step,
            SettingPolicy policy, bool indented = false)
        {
            Setting<float> setting = Add(id, label, value, policy, indented);
            setting.Min = min;
            setting.Max = max;
            setting.Step = step;
            return setting;
        }

        public Setting<string> Text(string id, string label, string value, SettingPolicy policy, bool indented = false)
            => Add(id, label, value, policy, indented);

        /// <summary>The key name that runs the Keys entry keyId; a change rebinds it.</summary>
        public Setting<string> Key(string id, string keyId, string label, bool indented)
        {
            Setting<string> setting = Add(id, label, Keys.DefaultName(keyId), SettingPolicy.Local, indented);
            if (setting.KeyId == null)
            {
                setting.KeyId = keyId;
                setting.Changed += () => Keys.Bind(keyId, setting.Value);
            }
            Keys.Bind(keyId, setting.Value);
            return setting;
        }

        /// <summary>A setting made again (Init after a ledger reset) is the one made before.</summary>
        private Setting<T> Add<T>(string key, string label, T value, SettingPolicy policy, bool indented)
        {
            string id = Id + "." + key;
            if (Settings.Find(id) is Setting<T> made) return made;
            ConfigEntry<T> entry = (policy & SettingPolicy.Fresh) == 0 ? Settings.Config?.Bind("Settings", key, value, label) : null;
            Setting<T> setting = new Setting<T>(entry, value)
            {
                Id = id, Key = key, Label = label, Policy = policy, Indented = indented
            };
            Rows.Add(setting);
            Settings.Register(setting);
            return setting;
        }
    }

    public static class Settings
    {
        private static readonly Dictionary<string, Setting> ById = new Dictionary<string, Setting>();
        internal static readonly List<SettingsPage> Pages = new List<SettingsPage>();
        internal static ConfigFile Config { get; private set; }

        /// <summary>Raised after any setting changed.</summary>
        public static event Action AnyChanged;

        /// <summary>Keeps settings made from now on in the config file, and registers the key
        /// of the settings window.</summary>
        public static void Bind(ConfigFile config)
        {
            Config = config;
            Keys.Register("core.settings_window", "F7", SettingsWindow.Open, KeyScope.Game);
        }

        public static SettingsPage Page(string id, string title)
        {
            SettingsPage page = Pages.Find(p => p.Id == id);
            if (page == null) Pages.Add(page = new SettingsPage(id, title));
            return page;
        }

        /// <summary>The setting with the full id "page.key", or null.</summary>
        public static Setting Find(string id) => id != null && ById.TryGetValue(id, out Setting setting) ? setting : null;

        /// <summary>A solo player or the host (also before any world exists).</summary>
        public static bool IsHost => ZNet.instance == null || ZNet.instance.IsServer();

        /// <summary>A solo player, the host or an admin of the server.</summary>
        public static bool CanAdmin => IsHost || ZNet.instance.LocalPlayerIsAdminOrHost();

        /// <summary>The folder of the config file.</summary>
        internal static string Folder => Config != null ? Path.GetDirectoryName(Path.GetFullPath(Config.ConfigFilePath)) : AppContext.BaseDirectory;

        internal static void Register(Setting setting) => ById[setting.Id] = setting;

        internal static void RaiseAnyChanged() => AnyChanged?.Invoke();
    }

    public static class SettingTips
    {
        /// <summary>What the player should know about the setting: who changes it and when it
        /// takes effect; "" for an unknown id.</summary>
        public static string Shown(string id)
        {
            Setting setting = Settings.Find(id);
            return setting == null ? "" : For(setting.Policy);
        }

        public static string For(SettingPolicy policy)
        {
            List<string> lines = new List<string>();
            if ((policy & SettingPolicy.Locked) != 0)
                lines.Add(Lang.T("core.tip_locked", "Changed in the config file only."));
            else if ((policy & (SettingPolicy.Host | SettingPolicy.Server | SettingPolicy.ServerAuthoritative)) != 0)
                lines.Add(Lang.T("core.tip_host", "Only the host can change this."));
            else if ((policy & SettingPolicy.Local) == 0)
                lines.Add(Lang.T("core.tip_admin", "Only the host or an admin can change this."));
            if ((policy & (SettingPolicy.Server | SettingPolicy.ServerAuthoritative | SettingPolicy.ServerOverride)) != 0)
                lines.Add(Lang.T("core.tip_server", "The server's value applies."));
            if ((policy & SettingPolicy.Fresh) != 0)
                lines.Add(Lang.T("core.tip_fresh", "Back to its default in every new game."));
            if ((policy & SettingPolicy.RestartRequired) != 0)
                lines.Add(Lang.T("core.tip_restart", "Takes effect after a restart."));
            return string.Join("\n", lines);
        }
    }
}
