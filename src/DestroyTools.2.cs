using System.Collections.Generic;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    /// <summary>
    /// Admin delete and ground-clear actions. ClearGround checks CheatsActions.Allowed itself, and
    /// the delete key checks it through DeleteActive.
    /// </summary>
    internal static class DestroyTools
    {
        private const string DeleteKey = "cheats.delete";
        private static Setting<bool> _delete;
        internal static bool DeleteActive
        {
            // _delete is null before Init and after the ledger entry runs, so the tool reads as
            // off at those times.
            get { return _delete != null && DestroyRules.Enabled(_delete.Value, CheatsActions.Allowed); }
        }

        internal static void Init(SettingsPage page)
        {
            page.Toggle("trash_anything", "Trash anything", false, SettingPolicy.AdminSynced, false);
            _delete = page.Toggle("delete_tool", "Delete tool", false, SettingPolicy.AdminSynced, false);
            Keys.Register(DeleteKey, "Delete", DeleteAimed, KeyScope.InGame);
            page.Key("delete_key", DeleteKey, "Delete aimed object", false);
            // Drops the setting and the shared buffer, so no stale references outlive teardown.
            Ledger.Add("cheats destroy tools", delegate
            {
                _delete = null;
                Drops.Clear();
            });
        }

        internal static string ClearGround()
        {
            if (!CheatsActions.Allowed)
            {
                return Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats.");
            }
            Player player = Player.m_localPlayer;
            Vector3 ground = player.transform.position;
            // The loop walks a copy, so the live instance list is not enumerated while items are
            // being destroyed.
            Drops.Clear();
            Drops.AddRange(ItemDrop.s_instances);
            int removed = 0;
            foreach (ItemDrop item in Drops)
            {
                // Destroyed Unity objects compare equal to null, so stale entries in the copy are
                // skipped.
                if (item == null)
                {
                    continue;
                }
                ZNetView component = item.GetComponent<ZNetView>();
                Fish fish = item.GetComponent<Fish>();
                // An item counts only when the rules accept it and Remove actually destroyed it.
                if (DestroyRules.GroundItem(component != null && component.IsValid(), item.IsPiece() || item.GetComponent<Piece>() != null, fish != null && !fish.IsOutOfWater(), Vector3.Distance(ground, item.transform.position)) && Remove(component))
                {
                    removed++;
                }
            }
            // Cleared again so the static buffer holds no item references between calls.
            Drops.Clear();
            string message = Lang.T("cheats.removed_ground_items", "Removed ground items: {0}.", removed);
            player.Message(MessageHud.MessageType.Center, message, 0, null);
            return message;
        }

        private static void DeleteAimed()
        {
            Player local = Player.m_localPlayer;
            // The camera check must come before Aimed, which reads GameCamera.instance without
            // testing it.
            if (!DeleteActive || GameCamera.instance == null || !local.TakeInput())
            {
                return;
            }

            GameObject aimed;
            ZNetView view = Aimed(local, out aimed);
            // Falls back to the hit collider's object when no network view is found, so the
            // protection checks still see what was aimed.
            GameObject target = view != null ? view.gameObject : aimed;
            // An empty path makes both name checks false when nothing was hit.
            string path = target != null ? Utils.GetPath(target.transform) : "";
            switch (DestroyRules.Aim(
                view != null && view.IsValid(),
                Has<Player>(target),
                Has<TombStone>(target),
                Has<OfferingBowl>(target) || Has<BossStone>(target) || Has<Vegvisir>(target)
                    || GuardianStand(target) || path.Contains("BossStone") || path.Contains("StartTemple"),
                Has<LocationProxy>(target) || Has<Location>(target) || Has<DungeonGenerator>(target)
                    || Has<Room>(target) || Has<Valkyrie>(target) || Has<Game>(target)))
            {
                case DeleteAim.Kept:
                    local.Message(MessageHud.MessageType.Center, Lang.T("cheats.this_cannot_be_deleted", "This cannot be deleted."), 0, null);
                    return;
                case DeleteAim.Delete:
                    string name = Name(target);
                    // The name is read before removal, so the message does not depend on the
                    // object once it is destroyed.
                    if (Remove(view))
                    {
                        local.Message(MessageHud.MessageType.Center, Lang.T("cheats.deleted", "Deleted: {0}.", name), 0, null);
                    }
                    return;
            }
        }

        /// <summary>
        /// Searches parents and all children, inactive ones included, so a protected component
        /// anywhere in the hierarchy counts.
        /// </summary>
        private static bool Has<T>(GameObject target) where T : Component
        {
            return target != null && (target.GetComponentInParent<T>() != null || target.GetComponentInChildren<T>(true) != null);
        }

        private static bool GuardianStand(GameObject target)
        {
            if (target == null)
            {
                return false;
            }
            ItemStand own = target.GetComponentInParent<ItemStand>();
            if (own != null && own.m_guardianPower != null)
            {
                return true;
            }
            foreach (ItemStand stand in target.GetComponentsInChildren<ItemStand>(true))
            {
                if (stand.m_guardianPower != null)
                {
                    return true;
                }
            }
            return false;
        }

        private static ZNetView Aimed(Player player, out GameObject hitObject)
        {
            hitObject = null;
            Transform camera = GameCamera.instance.transform;
            // The ray is capped at 50 units, and the real reach check follows. RaycastNonAlloc
            // returns at most 64 hits in no set order, so the nearest is picked by hand, skipping
            // the player's own body.
            int count = Physics.RaycastNonAlloc(camera.position, camera.forward, Hits, 50f, player.m_interactMask);
            int hit = -1;
            for (int i = 0; i < count; i++)
            {
                Rigidbody body = Hits[i].collider.attachedRigidbody;
                if (body != null && body.gameObject == player.gameObject)
                {
                    continue;
                }
                if (hit < 0 || Hits[i].distance < Hits[hit].distance)
                {
                    hit = i;
                }
            }
            if (hit < 0)
            {
                return null;
            }
            RaycastHit data = Hits[hit];
            // Set before the reach check, so an out-of-reach hit returns null but still reports
            // the object.
            hitObject = data.collider.gameObject;
            Hoverable hoverable = data.collider.GetComponentInParent<Hoverable>();
            if (!DestroyRules.InReach(Vector3.Distance(player.m_eye.position, data.point), player.m_maxInteractDistance, hoverable != null ? hoverable.GetHoverOffset() : 0f))
            {
                return null;
            }
            return data.collider.GetComponentInParent<ZNetView>();
        }

        private static string Name(GameObject target)
        {
            Piece piece = target.GetComponent<Piece>();
            Hoverable hover = target.GetComponent<Hoverable>();
            // Uses the piece name first, then the hover name, then the prefab name taken from the
            // object name.
            string raw = piece != null ? piece.m_name : (hover != null ? hover.GetHoverName() : null);
            if (string.IsNullOrEmpty(raw))
            {
                raw = Utils.GetPrefabName(target.name);
            }
            return Localization.instance != null ? Localization.instance.Localize(raw) : raw;
        }

        private static bool Remove(ZNetView view)
        {
            // Returns false without acting when there is no valid view or scene. Callers count or
            // report only true results.
            if (view == null || !view.IsValid() || ZNetScene.instance == null)
            {
                return false;
            }
            view.ClaimOwnership();
            ZNetScene.instance.Destroy(view.gameObject);
            return true;
        }

        private static readonly RaycastHit[] Hits = new RaycastHit[64];
        private static readonly List<ItemDrop> Drops = new List<ItemDrop>();
    }
}
