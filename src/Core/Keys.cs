/*
 * Key bindings: a registered key runs its action on the frame it is pressed, while its scope
 * holds. Keys makes its own object whose Update checks the keys each frame; page.Key rebinds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyriBex.Core
{
    public enum KeyScope
    {
        /// <summary>While the local player is in a world.</summary>
        Game,
    }

    public static class Keys
    {
        private sealed class Entry
        {
            public string Default;
            public KeyCode Code;
            public Action Action;
            public KeyScope Scope;
        }

        private static readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();
        private static GameObject _frame;

        /// <summary>Runs action when the key named defaultKey (a KeyCode name) is pressed in scope.</summary>
        public static void Register(string id, string defaultKey, Action action, KeyScope scope)
        {
            Entries[id] = new Entry { Default = defaultKey, Code = Code(defaultKey), Action = action, Scope = scope };
            if (_frame != null) return;
            _frame = new GameObject("CyriBex Keys");
            UnityEngine.Object.DontDestroyOnLoad(_frame);
            _frame.AddComponent<CoreFrame>();
        }

        internal static string DefaultName(string id) => Entries.TryGetValue(id, out Entry entry) ? entry.Default : "";

        /// <summary>Binds the entry to the named key; an unknown name leaves the key unbound.</summary>
        internal static void Bind(string id, string name)
        {
            if (Entries.TryGetValue(id, out Entry entry)) entry.Code = Code(name);
        }

        private static KeyCode Code(string name) => Enum.TryParse(name?.Trim(), true, out KeyCode code) ? code : KeyCode.None;

        internal static void Frame()
        {
            foreach (Entry entry in new List<Entry>(Entries.Values))
                if (entry.Code != KeyCode.None && Input.GetKeyDown(entry.Code) && InScope(entry.Scope)) entry.Action();
        }

        private static bool InScope(KeyScope scope) => scope == KeyScope.Game && Player.m_localPlayer != null;
    }

    /// <summary>The per-frame work of the framework: keys, then the server's module presence.</summary>
    internal sealed class CoreFrame : MonoBehaviour
    {
        private void Update()
        {
            Keys.Frame();
            ModuleSetParity.Frame();
        }
    }
}
