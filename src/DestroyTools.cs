/*
 * Runs two destructive tools. Drop removal is done in two phases: PreviewDrops lists up to 100
 * loose drops near the player, and RemoveDrops checks each one again and sends only the ids that
 * still match through NearbyCheats.Request. ApplyDrop then removes one drop this client already
 * owns. The delete key runs DeleteAimed, which finds the nearest hit within reach, runs the
 * protection rules that Kept also uses, and destroys only an object that is networked and not
 * protected. Remove is the final step of both tools: it claims ownership before it destroys
 * anything.
 */
using System;
using System.Collections.Generic;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
  internal static partial class DestroyTools
  {
    /// <summary>
    /// Stores the network id taken at preview time, so removal can confirm that the drop is still
    /// the same networked object.
    /// </summary>
    internal readonly struct DropTarget
    {
      internal readonly ItemDrop Drop; internal readonly ZDOID Id;
      internal DropTarget(ItemDrop drop, ZDOID id) { Drop = drop; Id = id; }
    }
    private const string DeleteKey = "cheats.delete";
    /// <summary>
    /// Shared raycast buffer, so at most 64 hits are considered for each aim.
    /// </summary>
    private static readonly RaycastHit[] Hits = new RaycastHit[64];
    private static Setting<bool> _delete;
    internal static Setting<bool> DropRemoval { get; private set; }
    /// <summary>
    /// DeleteActive turns false once the Ledger entry clears _delete.
    /// </summary>
    internal static bool DeleteActive => _delete != null && DestroyRules.Enabled(_delete.Value, CheatsActions.Allowed);

    internal static void Init(SettingsPage page)
    {
      // Retained for settings/key continuity.
      page.Toggle("trash_anything", "Trash anything", false, SettingPolicy.ServerOverride, false);
      DropRemoval = page.Toggle("drop_removal", "Nearby drop removal", false, SettingPolicy.ServerOverride, true);
      _delete = page.Toggle("delete_tool", "Delete tool", false, SettingPolicy.ServerOverride, false);
      // The key calls DeleteAimed, which returns early unless the delete tool is active.
      Keys.Register(DeleteKey, "Delete", DeleteAimed, KeyScope.Game);
      page.Key("delete_key", DeleteKey, "Delete aimed object", false);
      Ledger.Add("cheats destroy tools", () => { DropRemoval = null; _delete = null; Drops.Clear(); });
    }

    private static bool CanRemoveDrops =>
      CheatsActions.OwnsLocal(Player.m_localPlayer) && DropRemoval?.Value == true;

    internal static List<DropTarget> PreviewDrops()
    {
      var result = new List<DropTarget>();
      // When drop removal is not allowed, the result is an empty preview list.
      if (!CanRemoveDrops) return result;
      Vector3 origin = Player.m_localPlayer.transform.position;
      foreach (ItemDrop drop in ItemDrop.s_instances)
      {
        ZNetView view = LooseDrop(drop, origin);
        if (view != null)
        {
          result.Add(new DropTarget(drop, view.GetZDO().m_uid));
          if (result.Count == DestroyRules.DropLimit) break;
        }
      }
      return result;
    }

    internal static void RemoveDrops(List<DropTarget> preview, Action<string> completed)
    {
      // A null preview, or a tool that has been turned off since the preview, reports failure -1.
      if (!CanRemoveDrops || preview == null) { completed(NearbyCheats.Failure(-1)); return; }
      Vector3 origin = Player.m_localPlayer.transform.position;
      var ids = new List<ZDOID>();
      foreach (DropTarget candidate in preview)
      {
        ZNetView view = LooseDrop(candidate.Drop, origin);
        // A drop whose current id no longer matches the id from the preview is skipped.
        if (view != null && view.GetZDO().m_uid == candidate.Id) ids.Add(candidate.Id);
        if (ids.Count == DestroyRules.DropLimit) break;
      }
      NearbyCheats.Request(NearbyCheats.ActionKind.RemoveDrops, ids, count => completed(count < 0 ? NearbyCheats.Failure(count) :
        Lang.T("cheats.removed_ground_items", "Removed ground items: {0}.", count)));
    }

    internal static bool ApplyDrop(ItemDrop drop, ZDOID id, Vector3 origin)
    {
      ZNetView view = LooseDrop(drop, origin);
      // Only a drop that this client already owns is removed here.
      return view != null && view.GetZDO().m_uid == id && view.IsOwner() && Remove(view);
    }

    private static ZNetView LooseDrop(ItemDrop drop, Vector3 origin)
    {
      // Far or null drops are rejected before any component lookup is done.
      if (drop == null || Vector3.Distance(origin, drop.transform.position) > DestroyRules.GroundRadius) return null;
      ZNetView view = drop.GetComponent<ZNetView>();
      Fish fish = drop.GetComponent<Fish>();
      // Pieces, containers, tombstones and fish still in water are excluded; a fish out of water
      // counts as a loose drop.
      return DestroyRules.LooseDrop(view != null && view.IsValid(), drop.IsPiece() || Has<Piece>(drop.gameObject),
        fish != null && !fish.IsOutOfWater(), Has<Container>(drop.gameObject), Has<TombStone>(drop.gameObject),
        Vector3.Distance(origin, drop.transform.position)) ? view : null;
    }

    private static void DeleteAimed()
    {
      Player player = Player.m_localPlayer;
      if (!DeleteActive || GameCamera.instance == null || !player.TakeInput()) return;
      ZNetView view = Aimed(player, out GameObject hit);
      // When no networked view is hit, the raw hit object is checked, so Aim can report it as kept
      // or as nothing.
      GameObject target = view != null ? view.gameObject : hit;
      string path = target != null ? Utils.GetPath(target.transform) : "";
      var aim = DestroyRules.Aim(view != null && view.IsValid(), Has<Player>(target), Has<TombStone>(target),
        // Altars, boss stones, the world guide stones and guardian stands are kept.
        Has<OfferingBowl>(target) || Has<BossStone>(target) || Has<Vegvisir>(target) || GuardianStand(target) || path.Contains("BossStone") || path.Contains("StartTemple"),
        // Locations, dungeons and other world roots are kept.
        Has<LocationProxy>(target) || Has<Location>(target) || Has<DungeonGenerator>(target) ||
        Has<Room>(target) || Has<Valkyrie>(target) || Has<Game>(target));
      // A Delete result whose Remove call fails ends in the cannot-be-deleted message.
      if (aim == DeleteAim.Delete)
      {
        string name = Name(target);
        if (Remove(view)) { player.Message(MessageHud.MessageType.TopLeft, Lang.T("cheats.deleted", "Deleted: {0}.", name)); return; }
      }
      player.Message(MessageHud.MessageType.TopLeft, Lang.T("cheats.this_cannot_be_deleted", "This cannot be deleted."));
    }

    private static bool Has<T>(GameObject target) where T : Component =>
      target != null && (target.GetComponentInParent<T>() != null || target.GetComponentInChildren<T>(true) != null);

    internal static bool Kept(GameObject target)
    {
      string path = target != null ? Utils.GetPath(target.transform) : "";
      // networked is passed as true, so the result is either Kept or Delete, and true means the
      // object is protected.
      return DestroyRules.Aim(true, Has<Player>(target), Has<TombStone>(target),
        Has<OfferingBowl>(target) || Has<BossStone>(target) || Has<Vegvisir>(target) || GuardianStand(target) || path.Contains("BossStone") || path.Contains("StartTemple"),
        Has<LocationProxy>(target) || Has<Location>(target) || Has<DungeonGenerator>(target) ||
        Has<Room>(target) || Has<Valkyrie>(target) || Has<Game>(target)) == DeleteAim.Kept;
    }

    private static bool GuardianStand(GameObject target)
    {
      if (target == null) return false;
      // An item stand counts as a guardian stand only when it holds a guardian power.
      var parent = target.GetComponentInParent<ItemStand>(); if (parent != null && parent.m_guardianPower != null) return true;
      foreach (ItemStand stand in target.GetComponentsInChildren<ItemStand>(true)) if (stand.m_guardianPower != null) return true;
      return false;
    }

    private static ZNetView Aimed(Player player, out GameObject hitObject)
    {
      hitObject = null;
      Transform camera = GameCamera.instance.transform;
      // Casts 50 units along the camera, using the player's interact mask.
      int count = Physics.RaycastNonAlloc(camera.position, camera.forward, Hits, 50f, player.m_interactMask);
      int best = -1;
      for (int i = 0; i < count; i++)
      {
        Rigidbody rigidbody = Hits[i].collider.attachedRigidbody;
        if (rigidbody != null && rigidbody.gameObject == player.gameObject) continue;
        // Skips the player's own body and takes the nearest hit, because the buffer is not sorted
        // by distance.
        if (best < 0 || Hits[i].distance < Hits[best].distance) best = i;
      }
      if (best < 0) return null;
      RaycastHit hit = Hits[best]; hitObject = hit.collider.gameObject;
      Hoverable hoverable = hit.collider.GetComponentInParent<Hoverable>();
      // Reach is measured from the eye to the hit point, and the hover offset is added to the
      // reach: with max 5 and offset 1, a distance of 5.5 is in reach.
      if (!DestroyRules.InReach(Vector3.Distance(player.m_eye.position, hit.point), player.m_maxInteractDistance, hoverable != null ? hoverable.GetHoverOffset() : 0f)) return null;
      return hit.collider.GetComponentInParent<ZNetView>();
    }

    private static string Name(GameObject target)
    {
      Piece piece = target.GetComponent<Piece>();
      Hoverable hoverable = target.GetComponent<Hoverable>();
      // The piece name comes first, then the hover name, then the prefab name.
      string result = piece != null ? piece.m_name : hoverable != null ? hoverable.GetHoverName() : null;
      if (string.IsNullOrEmpty(result)) result = Utils.GetPrefabName(target.name);
      return Localization.instance == null ? result : Localization.instance.Localize(result);
    }

    private static bool Remove(ZNetView view)
    {
      // This is the last boundary before real destruction.
      if (view == null || !view.IsValid() || ZNetScene.instance == null) return false;
      // Ownership is claimed first, and the object is destroyed only if this client then owns it.
      view.ClaimOwnership();
      if (!view.IsOwner()) return false;
      ZNetScene.instance.Destroy(view.gameObject);
      return true;
    }
  }
}
