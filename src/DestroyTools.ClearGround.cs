/*
 * Removes item drops near the local player when cheats are permitted, shows the count in the
 * centre of the screen and returns the same message. The live ItemDrop.s_instances set is copied
 * into the shared Drops buffer. Each entry is judged by DestroyRules.GroundItem, and Remove is
 * called only for approved items.
 */
using System.Collections.Generic;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    internal static partial class DestroyTools
    {
        internal static string ClearGround()
        {
            if (!CheatsActions.Allowed)
            {
                return Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats.");
            }
            Player player = Player.m_localPlayer;
            Vector3 ground = player.transform.position;
            // The loop walks a copy, not ItemDrop.s_instances itself, while objects are being
            // removed.
            Drops.Clear();
            Drops.AddRange(ItemDrop.s_instances);
            int removed = 0;
            foreach (ItemDrop item in Drops)
            {
                // Destroyed Unity objects compare equal to null, so stale entries are skipped.
                if (item == null)
                {
                    continue;
                }
                ZNetView component = item.GetComponent<ZNetView>();
                Fish fish = item.GetComponent<Fish>();
                // Short-circuit evaluation means Remove runs only for approved items, and only
                // successful removals are counted.
                if (DestroyRules.GroundItem(component != null && component.IsValid(), item.IsPiece() || item.GetComponent<Piece>() != null, fish != null && !fish.IsOutOfWater(), Vector3.Distance(ground, item.transform.position)) && Remove(component))
                {
                    removed++;
                }
            }
            // Emptying the buffer again keeps it from holding scene objects between calls.
            Drops.Clear();
            string message = Lang.T("cheats.removed_ground_items", "Removed ground items: {0}.", removed);
            player.Message(MessageHud.MessageType.Center, message, 0, null);
            return message;
        }

        private static readonly List<ItemDrop> Drops = new List<ItemDrop>();
    }
}
