/*
 * Tames, kills or removes drops by network id on the clients that own them. Request applies the
 * ids this client owns at once and sends the rest to their owners, who apply them and reply with
 * their counts; the sum goes to the callback once every owner has replied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    internal static class NearbyCheats
    {
        internal enum ActionKind { Tame, Kill, RemoveDrops }

        private const string ApplyRpc = "CyriBex_NearbyApply", DoneRpc = "CyriBex_NearbyDone";
        /// <summary>
        /// The network instance the calls are registered on. A new instance (a new session) makes
        /// Attach register again.
        /// </summary>
        private static ZRoutedRpc _registered;
        private static int _nextRequest;
        /// <summary>
        /// Keyed by request number. Holds the locally applied count plus replies so far, the owners
        /// still to reply, and the callback. The tuple is a value, so Replied must store it back.
        /// </summary>
        private static readonly Dictionary<int, (int Count, int Waiting, Action<int> Done)> Pending = new();

        /// <summary>-1: the action is turned off; any other negative count: no network.</summary>
        internal static string Failure(int code) => code == -1
            ? Lang.T("cheats.nearby_disabled", "This action is turned off.")
            : Lang.T("cheats.nearby_failed", "The request could not be sent.");

        internal static void Request(ActionKind kind, List<ZDOID> ids, Action<int> done)
        {
            // -2 means no network or no local player, which Failure reports as not sent.
            if (!Attach() || Player.m_localPlayer == null) { done(-2); return; }
            Vector3 origin = Player.m_localPlayer.transform.position;
            int count = 0;
            var remote = new Dictionary<long, List<ZDOID>>();
            foreach (ZDOID id in ids)
            {
                ZDO zdo = ZDOMan.instance.GetZDO(id);
                // Ids with no ZDO on this client are skipped and counted nowhere.
                if (zdo == null) continue;
                if (zdo.IsOwner()) { if (Apply(kind, id, origin)) count++; }
                else
                {
                    // Ids are grouped by owner peer so each owner gets one package.
                    if (!remote.TryGetValue(zdo.GetOwner(), out var list)) remote[zdo.GetOwner()] = list = new List<ZDOID>();
                    list.Add(id);
                }
            }
            // When everything was owned locally, the callback runs at once, before Request
            // returns.
            if (remote.Count == 0) { done(count); return; }
            int request = ++_nextRequest;
            Pending[request] = (count, remote.Count, done);
            foreach (var owner in remote)
            {
                var package = new ZPackage();
                package.Write(request); package.Write((int)kind); package.Write(origin); package.Write(owner.Value.Count);
                foreach (ZDOID id in owner.Value) package.Write(id);
                ZRoutedRpc.instance.InvokeRoutedRPC(owner.Key, ApplyRpc, package);
            }
        }

        /// <summary>Registers the two calls once a network exists; false without one.</summary>
        internal static bool Attach()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null) return false;
            if (_registered == rpc) return true;
            _registered = rpc;
            rpc.Register<ZPackage>(ApplyRpc, Received);
            rpc.Register<int, int>(DoneRpc, Replied);
            return true;
        }

        private static void Received(long sender, ZPackage package)
        {
            int request = package.ReadInt();
            var kind = (ActionKind)package.ReadInt();
            Vector3 origin = package.ReadVector3();
            int count = 0;
            for (int left = package.ReadInt(); left > 0; left--)
                if (Apply(kind, package.ReadZDOID(), origin)) count++;
            // Replies even with a count of 0, so the requester's waiting count still drops.
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, DoneRpc, request, count);
        }

        private static void Replied(long sender, int request, int count)
        {
            // A reply to an unknown request is ignored.
            if (!Pending.TryGetValue(request, out var pending)) return;
            pending.Count += count;
            // Example: local count 3 with two owners. A reply of 2 gives Count 5 and Waiting 1. A
            // reply of 1 then gives 6 and Waiting 0, so the entry is removed and Done(6) runs.
            if (--pending.Waiting > 0) { Pending[request] = pending; return; }
            Pending.Remove(request);
            pending.Done(pending.Count);
        }

        private static bool Apply(ActionKind kind, ZDOID id, Vector3 origin)
        {
            // False when the object is not instantiated on this client.
            GameObject target = ZNetScene.instance?.FindInstance(id);
            if (target == null) return false;
            if (kind == ActionKind.RemoveDrops) return DestroyTools.ApplyDrop(target.GetComponent<ItemDrop>(), id, origin);
            // Looks for the player closest to the requester's position within a range of 1.
            Player nearest = Player.GetClosestPlayer(origin, 1f);
            return CreatureCheats.ApplyNearby(target.GetComponent<Character>(), nearest, kind == ActionKind.Tame);
        }
    }
}
