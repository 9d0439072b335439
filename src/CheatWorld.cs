/*
 * The network side of the world controls, and their hooks for a weather module. Connect takes the
 * controls setting and the host's apply, the client's receive and the reply. A client's Request
 * goes to the host, which applies it with the sender's position while the controls are on and
 * answers; Publish sends the host's "hour\nweather" text to every client.
 */
using System;
using System.Collections.Generic;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    public static class CheatWorld
    {
        private const string RequestRpc = "CyriBex_WorldRequest", ReplyRpc = "CyriBex_WorldReply", SnapshotRpc = "CyriBex_WorldSnapshot";

        /// <summary>The chosen registered weather's name, "" for a native one, null for none.</summary>
        public static Func<string> WeatherOverride;
        /// <summary>Registered weathers as (name, label), set by the module that holds them.</summary>
        public static Func<IEnumerable<(string, string)>> WeatherCatalog;
        /// <summary>Raised after the chosen weather changed.</summary>
        public static event Action WeatherSwitched;

        private static Setting<bool> _controls;
        private static Func<string, Vector3, bool> _apply;
        private static Action<string> _receive;
        private static Action<bool> _reply;
        private static ZRoutedRpc _registered;

        internal static void Connect(Setting<bool> controls, Func<string, Vector3, bool> apply, Action<string> receive, Action<bool> reply)
        {
            _controls = controls;
            _apply = apply;
            _receive = receive;
            _reply = reply;
            Attach();
        }

        /// <summary>Registers the calls once a network exists; false without one.</summary>
        internal static bool Attach()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null || _apply == null) return false;
            if (_registered == rpc) return true;
            _registered = rpc;
            rpc.Register<string>(RequestRpc, Requested);
            rpc.Register<bool>(ReplyRpc, (sender, applied) => _reply?.Invoke(applied));
            rpc.Register<string>(SnapshotRpc, (sender, snapshot) => { if (ZNet.instance?.IsServer() != true) _receive?.Invoke(snapshot); });
            return true;
        }

        internal static bool Request(string action)
        {
            if (!Attach()) return false;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), RequestRpc, action);
            return true;
        }

        internal static bool Publish(string snapshot)
        {
            if (!Attach()) return false;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, SnapshotRpc, snapshot);
            return true;
        }

        internal static void WeatherChanged() => WeatherSwitched?.Invoke();

        private static void Requested(long sender, string action)
        {
            ZNetPeer peer = ZNet.instance?.GetPeer(sender);
            bool applied = ZNet.instance?.IsServer() == true && _controls?.Value == true && peer != null && _apply(action, peer.m_refPos);
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, ReplyRpc, applied);
        }
    }
}
