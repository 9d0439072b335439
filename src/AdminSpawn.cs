/*
 * Creates world objects for admin commands and records each result for undo. Object builds each
 * copy as an ObjectSnap at an anchor measured from a reference player, then applies creature,
 * item, piece and turret options to the created view. Location and Room call the game's own
 * placement code, then collect the new ZDOs through Record, starting from the uid counter read
 * before the call. Vegetation swaps the zone system's vegetation list for a filtered one, places
 * ghosts under a temporary parent, and turns the ghosts inside the area into real objects. Each
 * command gathers its steps in one WorldChange and passes it to AdminUndo.Record.
 */
using System;
using System.Collections.Generic;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
  /// <summary>
  /// Spawns objects, locations, vegetation and dungeon rooms for the admin commands.
  /// 
  ///   /admin spawn_object Greyling --amount 10 --hunt on --rot 0,90,0
  ///   /admin spawn_object Raspberry --amount 50 --scale 0.5..1.5
  /// 
  /// --level, --health and --tame apply to creatures; --durability, --variant, --level and
  /// --crafter to items.
  /// </summary>
  internal static class AdminSpawn
  {
    /// <summary>No text keeps the fallback; equal bounds take that value; anything else rolls inside them.</summary>
    private static bool Rolled(string text, float fallback, out float value)
    {
      // The out value starts as the fallback, so it is still the fallback when parsing fails;
      // callers that ignore the return value then get the fallback.
      value = fallback;
      // A null text means the option was not given, which counts as success.
      if (text == null) return true;
      float low;
      float high;
      if (!AdminArgs.TryRange(text, out low, out high)) return false;
      // UnityEngine.Random.Range for floats includes both ends; if TryRange yields 2 and 2, the
      // value is exactly 2 and nothing is rolled.
      value = low == high ? low : UnityEngine.Random.Range(low, high);
      return true;
    }

    // ---------------------------------------------------------------- objects

    internal static string Object(AdminCall call)
    {
      AdminArgs args = call.Args;
      Player player = Player.m_localPlayer;
      ZNetScene scene = ZNetScene.instance;

      // The first plain word is the prefab name, looked up in the scene's prefab table.
      string id = args.Word(0);
      // Players, terrain and zone markers are not spawned.
      GameObject prefab = id == null ? null : scene.GetPrefab(id);
      // A prefab without a ZNetView cannot be created as a networked object, so it is rejected
      // along with whatever AdminRules.Untouchable refuses.
      if (prefab == null || prefab.GetComponent<ZNetView>() == null ||
        AdminRules.Untouchable(prefab.GetComponent<Player>() != null, prefab.GetComponent<TerrainComp>() != null,
          prefab.name.StartsWith("_Zone", StringComparison.Ordinal)))
        return id == null ? AdminPlayers.Usage("spawn_object") : Lang.T("cheats.admin_no_prefab", "No such object: {0}", id);

      Area area;
      if (!AreaRules.TryArea(args, out area)) return Lang.T("cheats.admin_bad_area", "The area is not valid.");
      // Without an area option, a fixed default Area is used for the scatter below.
      if (!area.Given) area = new Area { Given = true, MaxX = SpawnRules.DefaultRadius, Height = AreaRules.DefaultHeight, Chance = 1f };

      int count = SpawnRules.Amount(args.Float("amount", 1f));

      // The origin everything is measured from: the local player, or another one by --refPlayer.
      Vector3 refPos = player.transform.position;
      // A --refPlayer that matches no one is an error, not a silent fallback to the local player.
      if (args.Has("refPlayer") && !AdminSelf.TryPlayer(args.Get("refPlayer"), out refPos))
        return Lang.T("cheats.admin_no_player", "No matching player.");
      // Only the yaw is kept, so offsets stay level; --refRot replaces the player's facing, in
      // degrees.
      Quaternion reference = Quaternion.Euler(0f, args.Float("refRot", player.transform.eulerAngles.y), 0f);

      // --pos is relative to that origin. Without a height the spot is put on the ground.
      float[] offset = { 2f, 0f, float.NaN };
      // The offset order is forward, sideways, up; the NaN height marks that none was given, so
      // planted stays true unless --pos supplies a third number.
      if (args.Has("pos") && !AdminArgs.TryNumbers(args.Get("pos"), offset))
        return AdminPlayers.Usage("spawn_object");
      bool planted = float.IsNaN(offset[2]);
      // offset[0] goes to z and offset[1] to x; with yaw 90 and the default offset {2, 0, NaN},
      // local (0, 0, 2) turns into world (2, 0, 0) from refPos.
      Vector3 anchor = refPos + reference * new Vector3(offset[1], planted ? 0f : offset[2], offset[0]);

      float fx, fz, fy; bool hasHeight;
      // --from gives world x and z, plus an optional height, and replaces the relative anchor
      // completely.
      if (args.Has("from") && AdminRules.TryPoint(args.Get("from"), out fx, out fz, out fy, out hasHeight))
      {
        anchor = new Vector3(fx, hasHeight ? fy : anchor.y, fz);
        planted &= !hasHeight;
      }

      // --to spreads the objects along a line from the anchor to that point.
      Vector3 target = anchor;
      bool alongLine = false;
      float[] far = new float[3];
      // Unlike --pos, the height here is used as given, and the end point is measured from refPos,
      // not from a --from anchor.
      if (args.Has("to") && AdminArgs.TryNumbers(args.Get("to"), far))
      {
        target = refPos + reference * new Vector3(far[1], far[2], far[0]);
        alongLine = true;
      }

      // Splitting an empty string yields one empty element, which the first angle treats as no
      // text; later elements exist only when commas were given.
      string[] angles = (args.Get("rot") ?? "").Split(',');
      string[] sizes = (args.Get("scale") ?? "").Split(',');
      ZNetView model = prefab.GetComponent<ZNetView>();
      WorldChange change = new WorldChange();
      bool tame; // reused through the loop and the character block

      for (int i = 0; i < count; i++)
      {
        // On a line, each copy gets its own fraction from SpawnRules.Along, so copies are spread
        // between the anchor and the target.
        Vector3 spot = alongLine ? Vector3.Lerp(anchor, target, SpawnRules.Along(i, count)) : anchor;
        // Random scatter is skipped for one copy without --radius or --rect, so a plain single
        // spawn lands exactly on the anchor.
        if (!alongLine && (count > 1 || args.Has("radius") || args.Has("rect")))
        {
          float dx, dz;
          AreaRules.Point(area, UnityEngine.Random.value, UnityEngine.Random.value, out dx, out dz);
          spot += new Vector3(dx, 0f, dz);
        }
        // Grounding happens after the scatter, so each copy follows the terrain under its own
        // spot; if no ground height is found, y is kept.
        if (planted && ZoneSystem.instance.GetGroundHeight(spot, out float ground)) spot.y = ground;

        // A bad angle text leaves 0, because the return value is ignored here.
        Rolled(angles.Length > 0 && angles[0].Length > 0 ? angles[0] : null, 0f, out float yaw);
        Rolled(angles.Length > 1 ? angles[1] : null, 0f, out float roll);
        Rolled(angles.Length > 2 ? angles[2] : null, 0f, out float pitch);

        // The first --rot number is the y rotation, the second z and the third x, all applied
        // after the reference yaw.
        ObjectSnap shape = new ObjectSnap
        {
          Prefab = prefab.name.GetStableHashCode(),
          Position = spot,
          Rotation = reference * Quaternion.Euler(pitch, yaw, roll)
        };

        // Only where the prefab syncs its initial scale.
        if (args.Has("scale") && model.m_syncInitialScale && Rolled(sizes[0], 1f, out float big))
        {
          // Width and depth default to the first value; the vector is (big, depth, width), so
          // --scale 1,2,3 gives (1, 3, 2).
          float width = big, depth = big;
          if (sizes.Length > 1) Rolled(sizes[1], big, out width);
          if (sizes.Length > 2) Rolled(sizes[2], big, out depth);
          shape.SetVector(ZDOVars.s_scaleHash, new Vector3(big, depth, width));
        }

        // A failed Create skips the copy, so it is neither recorded nor counted.
        ZNetView view = shape.Create();
        if (view == null) continue;
        // The cheat flag is passed as the inverse of the bypass setting.
        CheatUtils.SetCheated(view.GetZDO(), !PlayerProfile.s_bypassCheatChecks);

        // Everything after this depends on the components the prefab has.
        Character character = view.GetComponent<Character>();
        // --level wins over --stars when both are given; SpawnRules.Level is told which one was
        // used.
        string band = args.Get("level") ?? args.Get("stars");
        if (character != null && band != null && Rolled(band, 1f, out float stars))
          character.SetLevel(SpawnRules.Level(!args.Has("level"), stars));
        // Both maximum and current health are set, so the creature starts full; zero or negative
        // values are ignored.
        if (character != null && args.Has("health") && Rolled(args.Get("health"), 0f, out float hp) && hp > 0f)
        { character.SetMaxHealth(hp); character.SetHealth(hp); }
        // Taming is only switched on, never off, and only when --tame is present and reads as on.
        if (character != null && AdminRules.TrySwitch(args.Get("tame"), false, out tame) && args.Has("tame") && tame) character.SetTamed(true);
        BaseAI ai = view.GetComponent<BaseAI>();
        // --hunt is applied both ways, so it can also turn hunting off.
        if (ai != null && args.Has("hunt") && AdminRules.TrySwitch(args.Get("hunt"), false, out bool hunting)) ai.SetHuntPlayer(hunting);

        ItemDrop item = view.GetComponent<ItemDrop>();
        if (item != null)
        {
          // --level is read again here as item quality, so on an item it means quality rather than
          // creature level.
          if (args.Has("durability") && Rolled(args.Get("durability"), 0f, out float wear)) item.m_itemData.m_durability = wear;
          if (args.Has("variant") && int.TryParse(args.Get("variant"), out int flavour)) item.m_itemData.m_variant = flavour;
          // Quality is rounded and kept at 1 or more: 2.6 gives 3, 0.2 gives 1.
          if (args.Has("level") && Rolled(args.Get("level"), 1f, out float quality)) item.m_itemData.m_quality = Mathf.Max(1, Mathf.RoundToInt(quality));
          string name = args.Get("crafter") ?? args.Get("name");
          // Underscores become spaces, so a_b is stored as "a b".
          if (name != null) item.m_itemData.m_crafterName = name.Replace('_', ' ');
          // Writes the edited item data back after all item options are set.
          item.Save();
        }

        // Built pieces and turrets keep these values on their ZDO.
        if (view.GetComponent<WearNTear>() != null && args.Has("health") && Rolled(args.Get("health"), 0f, out float plankHealth) && plankHealth > 0f)
          view.GetZDO().Set(ZDOVars.s_health, plankHealth);
        if (view.GetComponent<Turret>() != null)
        {
          // Ammo is rounded to a whole number before it is stored.
          if (args.Has("ammo") && Rolled(args.Get("ammo"), 0f, out float loaded)) view.GetZDO().Set(ZDOVars.s_ammo, Mathf.RoundToInt(loaded), false);
          if (args.Has("ammoType")) view.GetZDO().Set(ZDOVars.s_ammoType, args.Get("ammoType"));
        }

        // Extras that ask for it are applied by creating the object again from its ZDO.
        bool recreate = false;
        // Extras may set recreate when an option only takes effect on a freshly created object.
        AdminObjects.Extras(args, view, ref recreate);
        if (recreate)
        {
          // The snapshot is taken before the destroy so the new object carries every value already
          // written to the ZDO; only the new view is recorded.
          ObjectSnap ready = ObjectSnap.Of(view.GetZDO());
          AdminUndo.Destroy(view.GetZDO().m_uid);
          view = ready.Create();
          if (view == null) continue;
        }

        change.Created(view);
      }
      // One undo entry holds every copy; the message count is its number of steps.
      AdminUndo.Record(change);
      return Lang.T("cheats.admin_spawned", "Spawned objects: {0}.", change.Steps.Count);
    }

    /// <summary>Records every ZDO this session created from the given uid on.</summary>
    private static void Record(WorldChange change, uint first)
    {
      // Only uids owned by this session are checked, from first up to but not including m_nextUid;
      // first 100 and next 105 check uids 100 to 104.
      long player = ZDOMan.GetSessionID();
      for (uint uid = first; uid < ZDOMan.instance.m_nextUid; uid++)
      {
        ZDO made = ZDOMan.instance.GetZDO(new ZDOID(player, uid));
        // Uids whose ZDO no longer exists are skipped.
        if (made != null) change.Created(made);
      }
    }

    // ----------------------------------------------------------- locations

    internal static string Location(AdminCall call)
    {
      AdminArgs args = call.Args;
      Player player = Player.m_localPlayer;
      ZoneSystem zones = ZoneSystem.instance;

      string id = args.Word(0);
      // Unlike Locations, this lookup does not check m_enable, so a disabled location can still be
      // placed by name.
      ZoneSystem.ZoneLocation location = id == null ? null : zones.m_locations.Find(entry => entry != null && entry.m_prefab.IsValid && entry.m_prefab.name == id);
      if (location == null) return id == null ? AdminPlayers.Usage("spawn_location") : Lang.T("cheats.admin_no_location", "No such location: {0}", id);

      float turn = player.transform.eulerAngles.y;
      Quaternion reference = Quaternion.Euler(0f, turn, 0f);
      // The default offset is the player's own spot rather than 2 m ahead, with no height so it is
      // grounded.
      float[] offset = { 0f, 0f, float.NaN };
      if (args.Has("pos") && !AdminArgs.TryNumbers(args.Get("pos"), offset)) return AdminPlayers.Usage("spawn_location");
      bool planted = float.IsNaN(offset[2]);

      Vector3 spot = player.transform.position + reference * new Vector3(offset[1], planted ? 0f : offset[2], offset[0]);
      float fx, fz, fy; bool hasHeight;
      if (args.Has("from") && AdminRules.TryPoint(args.Get("from"), out fx, out fz, out fy, out hasHeight))
      { spot = new Vector3(fx, hasHeight ? fy : spot.y, fz); planted &= !hasHeight; }

      // --center moves the spot so that the location's radius stays inside its zone.
      if (args.Has("center"))
      {
        // The larger of the two radii is kept inside the zone on each axis separately.
        float reach = Mathf.Max(location.m_exteriorRadius, location.m_interiorRadius);
        Vector3 zone = ZoneSystem.GetZonePos(ZoneSystem.GetZone(spot));
        spot.x = SpawnRules.InsideZone(spot.x, zone.x, reach);
        spot.z = SpawnRules.InsideZone(spot.z, zone.z, reach);
      }

      // A location is only placed in a loaded zone.
      if (!zones.IsZoneLoaded(spot)) return Lang.T("cheats.admin_not_loaded", "That spot is not loaded.");

      // Grounding comes after centering, so the height matches the final x and z.
      if (planted && zones.GetGroundHeight(spot, out float ground)) spot.y = ground;

      int seed;
      // An unparsable seed is rolled from 0 to 99998, since the integer Range excludes its upper
      // bound.
      if (!int.TryParse(args.Get("seed"), out seed)) seed = UnityEngine.Random.Range(0, 99999);
      if (int.TryParse(args.Get("dungeonSeed"), out int layout)) DungeonGenerator.m_forceSeed = layout;

      WorldChange change = new WorldChange();
      // The global random state is saved so the spawn does not shift later random rolls; it is
      // restored in the finally block.
      UnityEngine.Random.State roll = UnityEngine.Random.state;
      // Every ZDO created from this uid on during the spawn is collected by Record.
      uint first = ZDOMan.instance.m_nextUid;
      try
      {
        zones.SpawnLocation(location, seed, spot, Quaternion.Euler(0f, turn + args.Float("rot", 0f), 0f), ZoneSystem.SpawnMode.Full, new List<GameObject>(), !PlayerProfile.s_bypassCheatChecks);
      }
      finally
      {
        // The forced dungeon seed is set back even when the spawn throws, so later dungeons are
        // not forced.
        DungeonGenerator.m_forceSeed = int.MinValue;
        UnityEngine.Random.state = roll;
        // Recording in the finally block keeps a partial spawn undoable.
        Record(change, first);
        AdminUndo.Record(change);
      }
      return Lang.T("cheats.admin_location_spawned", "Spawned {0} with seed {1}: {2} objects.", id, seed, change.Steps.Count);
    }

    /// <summary>The placeable locations, for completion.</summary>
    internal static List<string> Locations()
    {
      List<string> names = new List<string>();
      // Returns an empty list before the zone system exists; disabled locations are left out here.
      if (ZoneSystem.instance != null)
        foreach (ZoneSystem.ZoneLocation location in ZoneSystem.instance.m_locations)
          if (location != null && location.m_enable && location.m_prefab.IsValid) names.Add(location.m_prefab.name);
      return names;
    }

    // ------------------------------------------------------------ vegetation

    internal static string Vegetation(AdminCall call)
    {
      AdminArgs args = call.Args;
      Player player = Player.m_localPlayer;
      ZoneSystem zones = ZoneSystem.instance;

      Area area;
      if (!AreaRules.TryArea(args, out area)) return Lang.T("cheats.admin_bad_area", "The area is not valid.");
      // The default area for vegetation is larger than the one for single objects.
      if (!area.Given) area = new Area { Given = true, MaxX = SpawnRules.DefaultVegetationRadius, Height = AreaRules.DefaultHeight, Chance = 1f };

      // --from only moves x and z here; a given height is ignored.
      Vector3 spot = player.transform.position;
      float fx, fz, fy; bool hasHeight;
      if (args.Has("from") && AdminRules.TryPoint(args.Get("from"), out fx, out fz, out fy, out hasHeight))
        spot = new Vector3(fx, spot.y, fz);

      // Names a prefab or its zone entry's m_name; * takes everything.
      string ids = args.Get("id") ?? "*";
      string ignore = args.Get("ignore");
      // Density is clamped to 0 through 10 before SpawnRules.Passes turns it into a pass count.
      float density = Mathf.Clamp(args.Float("density", 1f), 0f, SpawnRules.MaxDensity);
      int passes = SpawnRules.Passes(density);
      // With seed world, TryParse fails, so a random seed is still rolled, but the first pass uses
      // each zone's own coordinates.
      bool sameZone = args.Get("seed") == "world";
      int seed;
      if (!int.TryParse(args.Get("seed"), out seed)) seed = UnityEngine.Random.Range(1, 99999);

      List<ZoneSystem.ZoneVegetation> realVeg = zones.m_vegetation;
      // An entry matches by prefab name or by its non-empty m_name, and must have a ZNetView so it
      // can be created for real.
      List<ZoneSystem.ZoneVegetation> filtered = realVeg.FindAll(entry => entry != null && entry.m_enable && entry.m_prefab != null && entry.m_prefab.GetComponent<ZNetView>() != null &&
        (AdminRules.Included(ids, ignore, entry.m_prefab.name) || !string.IsNullOrEmpty(entry.m_name) && AdminRules.Included(ids, ignore, entry.m_name)));
      if (filtered.Count == 0) return Lang.T("cheats.admin_no_vegetation", "No matching vegetation.");

      // The vegetation is placed as ghosts under a temporary parent and then created for real.
      List<GameObject> ghosts = new List<GameObject>();
      // The parent holds every ghost so they can be destroyed together at the end.
      GameObject bin = new GameObject("CyriBexVegetation");
      int notLoaded = 0;
      bool oldGhost = ZNetView.m_forceDisableInit;
      WorldChange change = new WorldChange();

      try
      {
        // With init disabled, placed objects stay local ghosts instead of networked objects.
        ZNetView.m_forceDisableInit = true;
        // The game's placement reads m_vegetation, so the filtered list limits what it places; the
        // inner finally restores the real list.
        zones.m_vegetation = filtered;
        try
        {
          List<ZoneSystem.ClearArea> clear = ClearAreas();
          // Covers every zone that touches the square of half-size Reach around the spot.
          Vector2s from = ZoneSystem.GetZone(spot - new Vector3(area.Reach, 0f, area.Reach));
          Vector2s to = ZoneSystem.GetZone(spot + new Vector3(area.Reach, 0f, area.Reach));
          for (short x = from.x; x <= to.x; x++)
            for (short y = from.y; y <= to.y; y++)
            {
              Vector2s zone = new Vector2s { x = x, y = y };
              // Only a loaded zone has a root with a Heightmap; other zones are counted and
              // reported.
              Heightmap map = zones.m_zones.TryGetValue(zone, out ZoneSystem.ZoneData data) && data.m_root != null ? data.m_root.GetComponentInChildren<Heightmap>() : null;
              if (map == null) { notLoaded++; continue; }
              for (int pass = 0; pass < passes; pass++)
              {
                Vector2s cell = zone;
                // The cell handed to PlaceVegetation is shifted per pass while the zone position
                // stays real, so each pass can lay out differently over the same ground.
                if (!sameZone || pass != 0) SpawnRules.Roll(seed, pass, ref cell.x, ref cell.y);
                zones.PlaceVegetation(cell, ZoneSystem.GetZonePos(zone), bin.transform, map, clear, ZoneSystem.SpawnMode.Ghost, ghosts);
              }
            }
        }
        finally
        {
          zones.m_vegetation = realVeg;
          ZNetView.m_forceDisableInit = oldGhost;
          // Ghost init is finished after the flag is restored, whether or not placement threw.
          ZNetView.FinishGhostInit();
        }

        foreach (GameObject made in ghosts)
        {
          if (made == null) continue;
          // The ghost's offset from the spot is used to test the area.
          Vector3 there = made.transform.position - spot;
          GameObject prefab = ZNetScene.instance.GetPrefab(Utils.GetPrefabName(made));
          // Creation stops counting at 5000 steps; SpawnRules.Kept thins the ghosts of the last
          // pass according to density.
          if (prefab == null || change.Steps.Count >= AdminRules.MaxObjects ||
            !AreaRules.Inside(area, there.x, there.z, 0f) || !SpawnRules.Kept(density, passes, UnityEngine.Random.value)) continue;

          ObjectSnap shape = new ObjectSnap { Prefab = prefab.name.GetStableHashCode(), Position = made.transform.position, Rotation = made.transform.rotation };
          // Scale is written only for prefabs that sync it and only when the ghost's scale differs
          // from the prefab's.
          if (prefab.GetComponent<ZNetView>().m_syncInitialScale && made.transform.localScale != prefab.transform.localScale)
            shape.SetVector(ZDOVars.s_scaleHash, made.transform.localScale);

          ZNetView view = shape.Create();
          if (view != null) { CheatUtils.SetCheated(view.GetZDO(), !PlayerProfile.s_bypassCheatChecks); change.Created(view); }
        }
        string message = Lang.T("cheats.admin_vegetation_spawned", "Spawned vegetation: {0}.", change.Steps.Count);
        // The skipped zone count is added only when at least one zone was missing.
        return notLoaded == 0 ? message : message + "\n" + Lang.T("cheats.admin_zones_skipped", "Zones not loaded and left out: {0}.", notLoaded);
      }
      finally
      {
        // This is recorded no matter how this ends, and the previews are discarded.
        AdminUndo.Record(change);
        // Ghosts are discarded even after a failure; the real copies are separate objects.
        foreach (GameObject made in ghosts) DiscardPreview(made);
        UnityEngine.Object.Destroy(bin);
      }
    }

    /// <summary>Removes a preview object, through the scene when it has a ZDO.</summary>
    private static void DiscardPreview(GameObject ghost)
    {
      if (ghost == null) return;
      ZNetView view = ghost.GetComponent<ZNetView>();
      // A ghost with a ZDO goes through the scene so its ZDO is removed too; others are destroyed
      // at once.
      if (view != null && view.GetZDO() != null && ZNetScene.instance != null) ZNetScene.instance.Destroy(ghost);
      else UnityEngine.Object.DestroyImmediate(ghost);
    }

    /// <summary>The areas a location reserves, which keep vegetation and creatures out.</summary>
    private static List<ZoneSystem.ClearArea> ClearAreas()
    {
      List<ZoneSystem.ClearArea> areas = new List<ZoneSystem.ClearArea>();
      // Only loaded locations with m_clearArea are included, each with its exterior radius.
      foreach (Location nearby in global::Location.s_allLocations)
        if (nearby != null && nearby.m_clearArea) areas.Add(new ZoneSystem.ClearArea(nearby.transform.position, nearby.m_exteriorRadius));
      return areas;
    }

    // ----------------------------------------------------------------- rooms

    /// <summary>The dungeon rooms, for completion.</summary>
    internal static List<string> Rooms()
    {
      List<string> names = new List<string>();
      // Returns an empty list before the dungeon database exists.
      if (DungeonDB.instance != null)
        foreach (DungeonDB.RoomData room in DungeonDB.GetRooms())
          if (room != null && room.m_prefab.IsValid) names.Add(room.m_prefab.name);
      return names;
    }

    internal static string Room(AdminCall call)
    {
      AdminArgs args = call.Args;
      Player player = Player.m_localPlayer;

      // The scan does not stop at a match, so if names repeat the last matching room is used.
      string word = args.Word(0);
      DungeonDB.RoomData room = null;
      if (word != null && DungeonDB.instance != null)
        foreach (DungeonDB.RoomData entry in DungeonDB.GetRooms())
          if (entry != null && entry.m_prefab.IsValid && entry.m_prefab.name == word) room = entry;
      if (room == null) return word == null ? AdminPlayers.Usage("spawn_room") : Lang.T("cheats.admin_no_room", "No such room: {0}", word);

      float turn = player.transform.eulerAngles.y;
      Quaternion reference = Quaternion.Euler(0f, turn, 0f);
      // Unlike the other commands, the default height is 0 and the spot is never grounded.
      float[] offset = { 0f, 0f, 0f };
      if (args.Has("pos") && !AdminArgs.TryNumbers(args.Get("pos"), offset)) return AdminPlayers.Usage("spawn_room");
      Vector3 spot = player.transform.position + reference * new Vector3(offset[1], offset[2], offset[0]);
      float fx, fz, fy; bool hasHeight;
      if (args.Has("from") && AdminRules.TryPoint(args.Get("from"), out fx, out fz, out fy, out hasHeight))
        spot = new Vector3(fx, hasHeight ? fy : spot.y, fz);

      // The nearest valid dungeon within 150 metres of the spot.
      DungeonGenerator dungeon = null;
      // The limit shrinks to each closer hit, so the nearest dungeon within 150 m wins.
      float reach = SpawnRules.DungeonReach;
      foreach (DungeonGenerator other in UnityEngine.Object.FindObjectsOfType<DungeonGenerator>())
      {
        if (other.m_nview == null || !other.m_nview.IsValid()) continue;
        float distance = Vector3.Distance(other.transform.position, spot);
        if (distance >= reach) continue;
        reach = distance;
        dungeon = other;
      }
      if (dungeon == null) return Lang.T("cheats.admin_no_dungeon", "No dungeon is loaded around that spot. A room is added to a dungeon you are in or next to.");

      ZNetView view = dungeon.m_nview;
      // Ownership is claimed before the room data is written to the dungeon's ZDO.
      view.ClaimOwnership();
      ZDO zdo = view.GetZDO();
      Quaternion turning = Quaternion.Euler(0f, turn + args.Float("rot", 0f), 0f);
      Vector3 angle = turning.eulerAngles;
      // WithRoom returns the stored room data with the new room added, or null when that data
      // cannot be extended.
      byte[] saved = SpawnRules.WithRoom(zdo.GetByteArray(ZDOVars.s_roomData, null), room.Hash, spot.x, spot.y, spot.z, angle.x, angle.y, angle.z);
      if (saved == null) return Lang.T("cheats.admin_old_dungeon", "That dungeon's saved rooms cannot be added to.");

      // Taken before any change so undo can restore the dungeon's previous room data.
      ObjectSnap before = ObjectSnap.Of(zdo);
      WorldChange change = new WorldChange();
      UnityEngine.Random.State roll = UnityEngine.Random.state;
      uint first = ZDOMan.instance.m_nextUid;
      try
      {
        // --empty places the room in Client mode instead of Full.
        dungeon.PlaceRoom(room, spot, turning, null, args.Has("empty") ? ZoneSystem.SpawnMode.Client : ZoneSystem.SpawnMode.Full);
        // The extended room data is written after placement so the dungeon keeps the new room.
        zdo.Set(ZDOVars.s_roomData, saved);
      }
      finally
      {
        // The generator's shared placement lists are cleared even after a failure, so this
        // placement leaves no state in them.
        DungeonGenerator.m_placedRooms.Clear();
        DungeonGenerator.m_openConnections.Clear();
        DungeonGenerator.m_doorConnections.Clear();
        UnityEngine.Random.state = roll;
        Record(change, first);
        // The dungeon edit is one more step, which the message leaves out by subtracting one.
        change.Edited(before, view);
        AdminUndo.Record(change);
      }
      return Lang.T("cheats.admin_room_spawned", "Added room {0}: {1} objects.", word, change.Steps.Count - 1);
    }

    // ------------------------------------------------------------------ ids

    /// <summary>Every prefab this world can spawn, for completion.</summary>
    internal static List<string> Ids()
    {
      List<string> names = new List<string>();
      // Returns an empty list before the scene exists; null prefab slots are skipped.
      if (ZNetScene.instance != null)
        foreach (GameObject prefab in ZNetScene.instance.m_prefabs) if (prefab != null) names.Add(prefab.name);
      return names;
    }
  }
}
