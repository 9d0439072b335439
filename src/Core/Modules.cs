/*
 * Whether the server runs the same module. The host's (or solo player's) server runs this
 * plug-in, so its module set is this plug-in's own; a client knows of no server module.
 */
using System;

namespace CyriBex.Core
{
    public enum ModulePresence
    {
        /// <summary>The server lacks the module, or is not known.</summary>
        None,
        /// <summary>The server runs the module.</summary>
        Server,
        /// <summary>The server runs the module and requires it of its clients.</summary>
        Required,
    }

    public enum ServerPresence
    {
        /// <summary>No server, or not known to run this plug-in.</summary>
        None,
        /// <summary>The server runs this plug-in.</summary>
        Yes,
    }

    public static class ModuleSetParity
    {
        /// <summary>This plug-in's modules.</summary>
        private static readonly string[] Own = { "cheats" };
        private static ServerPresence _presence;

        /// <summary>Raised on the frame the server's presence changes.</summary>
        public static event Action<ServerPresence> PresenceChanged;

        public static ModulePresence ServerModule(string name)
            => ZNet.instance != null && ZNet.instance.IsServer() && Array.IndexOf(Own, name) >= 0
                ? ModulePresence.Server : ModulePresence.None;

        internal static void Frame()
        {
            ServerPresence presence = ServerModule(Own[0]) != ModulePresence.None ? ServerPresence.Yes : ServerPresence.None;
            if (presence == _presence) return;
            _presence = presence;
            PresenceChanged?.Invoke(presence);
        }
    }
}
