/*
 * Gathers the host's own character and every ready peer into snapshot records, then resolves comma
 * separated name patterns or host names against that snapshot for the message, list, position,
 * damage and teleport commands. Each command builds a fresh snapshot, so positions are as of that
 * call. The host's own character is handled locally, and other players receive routed remote calls
 * addressed by peer uid or by the owner of their character's ZDO. Tab completion reads the
 * server's player list, and usage text comes from the command table.
 */
using System;
using System.Collections.Generic;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    // Everything that addresses another player: message, list, position, damage,
    // teleport, and the name list for tab completion. Players are found with the
    // same wildcard rules as object names, and anything done to another player
    // goes through the game's own remote calls.
    internal static class AdminPlayers
    {
        /// <summary>
        /// One player as seen at the moment Players() ran; nothing in it is refreshed afterwards.
        /// </summary>
        private struct Online
        {
            internal string Name;
            internal string Id;                 // the peer's host identifier
            internal ZNetPeer Peer;             // null for the host's own character
            /// <summary>
            /// Serves as the player's identity when Pick removes duplicates, and as the target
            /// object of the damage and heal calls.
            /// </summary>
            internal ZDOID Character;
            internal Vector3 Position;
        }

        private static string NoPlayer => Lang.T("cheats.admin_no_player", "No matching player.");

        /// <summary>
        /// The host's own character comes first with the id "host", followed by the ready peers in
        /// the order the network lists them; with no network instance the list is empty.
        /// </summary>
        private static List<Online> Players()
        {
            var list = new List<Online>();
            var net = ZNet.instance;
            if (net == null) return list;

            if (Player.m_localPlayer != null)
                list.Add(new Online
                {
                    Name = Player.m_localPlayer.GetPlayerName(),
                    Id = "host",
                    Character = Player.m_localPlayer.GetZDOID(),
                    Position = Player.m_localPlayer.transform.position,
                });

            foreach (var peer in net.GetPeers())
            {
                // A peer that is not ready or has no character yet cannot be located or addressed,
                // so it is left out.
                if (peer == null || !peer.IsReady() || peer.m_characterID.IsNone()) continue;

                // The authoritative position is the character's ZDO, not the last
                // position the peer reported about itself.
                var zdo = ZDOMan.instance?.GetZDO(peer.m_characterID);
                list.Add(new Online
                {
                    Name = peer.m_playerName,
                    Id = peer.m_socket?.GetHostName() ?? "",
                    Peer = peer,
                    Character = peer.m_characterID,
                    Position = zdo != null ? zdo.GetPosition() : peer.m_refPos,
                });
            }
            return list;
        }

        /// <summary>
        /// Each comma separated entry is matched by name through AdminRules.Find and also compared
        /// exactly, and case-sensitively, with the host id. A player matched twice is kept once, at
        /// the place of its first match. Example: "Ann*,host" gives every name starting with Ann,
        /// then the host's own character.
        /// </summary>
        private static List<Online> Pick(string patterns)
        {
            var players = Players();
            var found = new List<Online>();
            if (string.IsNullOrEmpty(patterns)) return found;

            // Find returns indexes, so names must stay in the same order as players.
            var names = players.ConvertAll(p => p.Name);
            foreach (var entry in patterns.Split(','))
            {
                foreach (var i in AdminRules.Find(names, entry.Trim()))
                    if (!found.Exists(p => p.Character == players[i].Character)) found.Add(players[i]);

                // A player may also be named by the peer's host name.
                foreach (var p in players)
                    if (p.Id == entry.Trim() && !found.Exists(q => q.Character == p.Character)) found.Add(p);
            }
            return found;
        }

        // A message to everyone. The first word may name its kind.
        internal static string Broadcast(AdminCall call)
        {
            int kind;
            // "center hi" gives kind 2 and text "hi"; "side hi" gives kind 1; "hi there" is not a
            // kind word, so kind stays 0, becomes 2 below, and both words are the text.
            var named = AdminRules.TryMessageKind(call.Args.Word(0), out kind);
            if (kind == 0) kind = 2;
            var text = AdminRules.Join(call.Args.Words, named ? 1 : 0);
            if (text.Length == 0) return Usage("broadcast");

            foreach (var p in Players()) Show(p, kind, text);
            return Lang.T("cheats.admin_sent", "Message sent to {0}.", Players().Count);
        }

        private static void Show(Online player, int kind, string text)
        {
            // The host's own character has no peer, so its message is drawn on this screen, with
            // the kind cast to the HUD's message type.
            if (player.Peer == null)
            {
                MessageHud.instance?.ShowMessage((MessageHud.MessageType)kind, text);
                return;
            }

            ZRoutedRpc.instance.InvokeRoutedRPC(player.Peer.m_uid, "ShowMessage", kind, text);
        }

        internal static string Message(AdminCall call)
        {
            // Word 0 is the player pattern, word 1 an optional kind, and everything after those is
            // the text.
            var to = Pick(call.Args.Word(0));
            int kind;
            var named = AdminRules.TryMessageKind(call.Args.Word(1), out kind);
            if (kind == 0) kind = 2;
            var text = AdminRules.Join(call.Args.Words, named ? 2 : 1);
            // The text is checked before the players, so a call with no text always gets the usage
            // line, even when nobody matches.
            if (text.Length == 0) return Usage("message");
            if (to.Count == 0) return NoPlayer;

            foreach (var p in to) Show(p, kind, text);
            return Lang.T("cheats.admin_sent", "Message sent to {0}.", to.Count);
        }

        internal static string List(AdminCall call)
        {
            var lines = new List<string>();
            // Each line reads name / id (x, z, y), for example "Ann / host (x 10, z -8, y 35)".
            foreach (var p in Players())
                lines.Add(p.Name + " / " + p.Id + " (" + AdminRules.Point(p.Position.x, p.Position.y, p.Position.z) + ")");
            return lines.Count == 0 ? NoPlayer : string.Join("\n", lines);
        }

        internal static string Position(AdminCall call)
        {
            var who = call.Args.Word(0);

            // Bare position is where the sender is.
            if (string.IsNullOrEmpty(who))
                return AdminRules.Point(call.Origin.x, call.Origin.y, call.Origin.z);

            var players = Pick(who);
            if (players.Count == 0) return NoPlayer;

            var lines = players.ConvertAll(p => p.Name + ": " + AdminRules.Point(p.Position.x, p.Position.y, p.Position.z));
            return string.Join("\n", lines);
        }

        internal static string Damage(AdminCall call)
        {
            var who = call.Args.Word(0);
            // A missing or unreadable amount, or exactly zero, gives the usage line, because zero
            // would neither damage nor heal.
            if (!AdminArgs.TryNumber(call.Args.Word(1), out var amount) || amount == 0f) return Usage("dmg");

            var players = Pick(who);
            if (players.Count == 0) return NoPlayer;

            // A negative amount is a heal.
            var zdos = ZDOMan.instance;
            foreach (var p in players)
            {
                // The call is sent to whichever peer owns the character's ZDO; a player whose ZDO
                // is not found here is passed over.
                var zdo = zdos?.GetZDO(p.Character);
                if (zdo == null) continue;

                // Example: -25 sends a heal of 25, while 25 sends a hit of 25.
                if (amount < 0f)
                    ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), p.Character, "RPC_Heal", -amount, true);
                else
                {
                    // Only the point and the plain damage field are filled in; every other part of
                    // the hit keeps its default.
                    var hit = new HitData { m_point = p.Position };
                    hit.m_damage.m_damage = amount;
                    ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), p.Character, "RPC_Damage", hit);
                }
            }
            return amount >= 0f
                ? Lang.T("cheats.admin_damaged", "Damaged {0} players.", players.Count)
                : Lang.T("cheats.admin_healed", "Healed {0} players.", players.Count);
        }

        // A teleport needs a destination: a position, or another player.
        internal static string Teleport(AdminCall call)
        {
            var who = call.Args.Word(0);
            var dest = call.Args.Word(1);
            if (dest == null) return Usage("tp");

            var players = Pick(who);
            if (players.Count == 0) return NoPlayer;

            Vector3 target;
            // A destination of the form x,z or x,z,y is read as a point, and without a height the
            // ground height is used; any other word is taken as a player pattern and the first
            // match's position is used.
            if (AdminRules.TryPoint(dest, out var x, out var z, out var y, out var hasY))
                target = new Vector3(x, hasY ? y : AdminSelf.GroundHeight(x, z), z);
            else
            {
                var other = Pick(dest);
                if (other.Count == 0) return NoPlayer;
                target = other[0].Position;
            }

            var fast = call.Args.Word(2);
            // standing is true unless the third word is "fast" or a switch word that reads as on:
            // no word, "off" and unknown words keep it true, while "fast", "on", "1" and "true"
            // make it false. It is passed as the third argument of TeleportTo.
            var standing = fast != "fast" && !(fast != null && AdminRules.TrySwitch(fast, false, out var on) && on);

            foreach (var p in players)
            {
                // The host's character keeps its current rotation, and remote players are sent the
                // identity rotation.
                if (p.Peer == null) Player.m_localPlayer?.TeleportTo(target, Player.m_localPlayer.transform.rotation, standing);
                else ZRoutedRpc.instance.InvokeRoutedRPC(p.Peer.m_uid, "RPC_TeleportPlayer", target, Quaternion.identity, standing);
            }
            return Lang.T("cheats.admin_teleported", "Teleported {0} players to {1}.", players.Count, AdminRules.Point(target.x, target.y, target.z));
        }

        // Names for tab completion, taken from the server's own list.
        internal static List<string> Names()
        {
            var list = new List<string>();
            var net = ZNet.instance;
            if (net == null) return list;

            // Taken from the server's player list, not from Players(), so the two can differ while
            // a peer is still joining.
            foreach (var p in net.GetPlayerList()) list.Add(p.m_name);
            return list;
        }

        internal static string Usage(string name)
        {
            // An unknown command name is shown bare rather than with its full form and arguments.
            var command = AdminCommands.Find(name);
            return Lang.T("cheats.admin_usage", "Usage: {0}", command == null ? name : command.Full + " " + command.Usage);
        }
    }
}
