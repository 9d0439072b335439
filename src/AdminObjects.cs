/*
 * Runs admin commands that edit world objects. Select picks the targets: either the object under
 * the crosshair, optionally grown through touching building pieces, or every loaded object inside
 * an area around the admin or a given point, filtered by name, component type and saved data.
 * Object applies each requested edit to every picked object this client owns, writes transforms
 * back to the saved data, and records before and after snapshots in one WorldChange, so one undo
 * reverts the whole command. Copy fills a shared clipboard with snapshots plus a reference point
 * and facing, and Paste hands these to Place. Place turns, spaces, scales and repeats the group,
 * checks and charges building materials, and records what it made.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    // Edits objects: the hovered one, or the area's objects near another point.
    internal static class AdminObjects
    {
        /// <summary>
        /// Shared hit buffer for Hovered. RaycastNonAlloc writes at most 64 hits into it and drops
        /// any further hits along the ray, so picking allocates nothing per call.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[64];

        // Copied objects, pasted together.
        private static readonly List<ObjectSnap> Clipboard = new List<ObjectSnap>();

        /// <summary>
        /// Point that clipboard positions are measured from. Copy sets it to the single copied
        /// object's position, or to the admin's position when several were copied.
        /// </summary>
        private static Vector3 _clipOrigin;
        /// <summary>
        /// Admin's facing when copying. Place subtracts it from the current facing, so the pasted
        /// group keeps its placement relative to where the admin looks.
        /// </summary>
        private static float _clipYaw;

        /// <summary>
        /// Argument names that appear as flags. In this class each is tested with Has; only center
        /// is also read for a value, as a point, when it is non-empty.
        /// </summary>
        internal static readonly string[] BareKeys =
        {
            "info", "copy", "remove", "mirror", "wild", "sleep", "respawn", "center", "connect",
            "baby"
        };

        /// <summary>
        /// Gear argument names that Extras checks on objects with VisEquipment. Its switch sends
        /// any name without its own case to the right hand, so a new slot added here needs a
        /// matching case.
        /// </summary>
        private static readonly string[] Slots =
        {
            "chest", "helmet", "legs", "shoulders", "utility", "left_hand", "right_hand"
        };

        /// <summary>
        /// Sign patterns for the eight corners of a box. Size multiplies a mesh's extents by each
        /// to reach every corner of its bounds.
        /// </summary>
        private static readonly Vector3[] Corners =
        {
            new Vector3(-1f, -1f, -1f), new Vector3(1f, -1f, -1f), new Vector3(-1f, 1f, -1f), new Vector3(1f, 1f, -1f),
            new Vector3(-1f, -1f, 1f), new Vector3(1f, -1f, 1f), new Vector3(-1f, 1f, 1f), new Vector3(1f, 1f, 1f)
        };

        /// <summary>
        /// Empties the clipboard. Origin and facing are left as they are, but Paste refuses an
        /// empty clipboard, so the old values are never used.
        /// </summary>
        internal static void Reset()
        {
            Clipboard.Clear();
        }

        private static string Name(ZNetView view)
        {
            // Prefab name, used for id and ignore matching, the zone-object check and report
            // lines.
            return Utils.GetPrefabName(view.gameObject);
        }

        private static ZNetView Hovered(Player player)
        {
            // Returns the nearest valid networked object, other than the admin, within 50 m along
            // the camera's forward ray, or null. With no camera there is no ray, and Select then
            // reports that nothing is under the crosshair.
            if (GameCamera.instance == null)
            {
                return null;
            }

            Transform camera = GameCamera.instance.transform;
            // Both masks are combined so that interactable objects and removable pieces can be
            // hit. RaycastNonAlloc returns hits in no set order, which is why the loop searches
            // for the closest.
            int hits = Physics.RaycastNonAlloc(camera.position, camera.forward, Hits, 50f,
                player.m_interactMask | player.m_removeRayMask);
            ZNetView found = null;
            float nearest = float.MaxValue;
            for (int i = 0; i < hits; i++)
            {
                // A hit on a child collider climbs to the owning networked object.
                ZNetView view = Hits[i].collider.GetComponentInParent<ZNetView>();
                // A hit at or beyond the current nearest distance is skipped, so on equal
                // distances the first hit found wins.
                if (view == null || !view.IsValid() || view.gameObject == player.gameObject ||
                    Hits[i].distance >= nearest)
                {
                    continue;
                }

                found = view;
                nearest = Hits[i].distance;
            }

            return found;
        }

        // Players, terrain, zone objects and kept objects are left alone.
        private static bool Protected(ZNetView view)
        {
            // Also true for objects DestroyTools keeps. Every selection path and the connect
            // search skip these.
            return AdminRules.Untouchable(view.GetComponent<Player>() != null, view.GetComponent<TerrainComp>() != null,
                Name(view).StartsWith("_Zone", StringComparison.Ordinal)) || DestroyTools.Kept(view.gameObject);
        }

        // Grows the picked set by building pieces whose colliders touch the ones already there.
        private static void Connected(Player player, List<ZNetView> picked, string ids, string ignore)
        {
            // Seeded with the current picks so they are never added twice. The Add call below also
            // marks a piece as seen before it is tested, so a protected or rejected piece is never
            // tested again.
            HashSet<ZNetView> contains = new HashSet<ZNetView>(picked);
            // Overlap buffer. Overlaps beyond 256 for one collider are dropped.
            Collider[] found = new Collider[256];
            // The count is re-read on every pass, so pieces added during the loop are expanded in
            // turn: a breadth-first spread that stops once the set reaches 5000.
            for (int i = 0; i < picked.Count && picked.Count < AdminRules.MaxObjects; i++)
            {
                foreach (Collider collider in picked[i].GetComponentsInChildren<Collider>())
                {
                    // Trigger colliders are not used to look for neighbours.
                    if (collider.isTrigger)
                    {
                        continue;
                    }

                    Bounds bounds = collider.bounds;
                    // The box is the collider's world-aligned bounds, widened by 0.05 on each side
                    // (0.1 per axis), so pieces that only meet face to face still overlap. For a
                    // rotated collider the box is larger than the shape itself.
                    int hits = Physics.OverlapBoxNonAlloc(bounds.center, bounds.extents + Vector3.one * ConnectRules.Reach,
                        found, Quaternion.identity, player.m_removeRayMask);
                    for (int h = 0; h < hits; h++)
                    {
                        Piece piece = found[h].GetComponentInParent<Piece>();
                        ZNetView view = piece != null ? piece.GetComponent<ZNetView>() : null;
                        if (view == null || !view.IsValid() || !contains.Add(view) || Protected(view))
                        {
                            continue;
                        }

                        // A missing id list means every name. Joins gets the current count and the
                        // 5000 limit, which decide whether the piece may still join.
                        if (ConnectRules.Joins(AdminRules.Included(ids ?? "*", ignore, Name(view)), picked.Count, AdminRules.MaxObjects))
                        {
                            picked.Add(view);
                        }
                    }
                }
            }
        }

        // Selection by which components an object has.
        private static bool OfType(ZNetView view, string types)
        {
            // No type filter accepts every object.
            if (string.IsNullOrEmpty(types))
            {
                return true;
            }

            // Comma-separated, and any single match is enough. For example, "creature,Container"
            // takes characters and anything with a Container.
            foreach (string wanted in types.Split(','))
            {
                string type = wanted.Trim();
                if (type.Equals("creature", StringComparison.OrdinalIgnoreCase))
                {
                    if (view.GetComponent<Character>() != null)
                    {
                        return true;
                    }
                }
                else if (type.Equals("structure", StringComparison.OrdinalIgnoreCase))
                {
                    if (view.GetComponent<WearNTear>() != null)
                    {
                        return true;
                    }
                }
                else if (type.Length != 0 && view.GetComponent(type) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the picked objects. It sets problem, and returns what it has, when the area, a
        /// filter or the point is bad, or when nothing matched.
        /// </summary>
        internal static List<ZNetView> Select(AdminCall call, out string problem)
        {
            problem = null;
            List<ZNetView> picked = new List<ZNetView>();
            Player player = Player.m_localPlayer;
            AdminArgs args = call.Args;
            Area area;
            if (!AreaRules.TryArea(args, out area))
            {
                problem = Lang.T("cheats.admin_bad_area", "The area is not valid.");
                return picked;
            }

            string ids = args.Get("id");
            string ignore = args.Get("ignore");
            string types = args.Get("type");
            // Optional test on the saved data. A bad filter sets problem, which ends the selection
            // with no objects.
            Predicate<ZDO> chosen = AdminData.Narrow(args, out problem);
            if (problem != null)
            {
                return picked;
            }

            // Without an area only the hovered object is considered. Here a missing id becomes
            // "*", while the area path passes ids unchanged.
            if (!area.Given)
            {
                ZNetView hit = Hovered(player);
                if (hit != null && !Protected(hit) &&
                    AdminRules.Included(ids ?? "*", ignore, Name(hit)) && OfType(hit, types) &&
                    (chosen == null || chosen(hit.GetZDO())))
                {
                    picked.Add(hit);
                    // The connect search is used only in hover mode.
                    if (args.Has("connect"))
                    {
                        Connected(player, picked, ids, ignore);
                    }

                    return picked;
                }

                // Also reached when the hovered object exists but is protected or filtered out.
                problem = Lang.T("cheats.admin_no_object", "No object under the crosshair.");
                return picked;
            }

            // Measured from the admin, or from the given point.
            Vector3 anchor = player.transform.position;
            // The from argument wins over center. A center given with no value leaves the anchor
            // on the admin.
            string from = args.Get("from") ?? (args.Has("center") && args.Get("center").Length != 0
                ? args.Get("center")
                : null);
            if (from != null)
            {
                float fx;
                float fz;
                float fy;
                bool hasY;
                if (!AdminRules.TryPoint(from, out fx, out fz, out fy, out hasY))
                {
                    problem = Lang.T("cheats.admin_bad_area", "The area is not valid.");
                    return picked;
                }

                // A point without a height keeps the admin's height.
                anchor = new Vector3(fx, hasY ? fy : anchor.y, fz);
            }

            // Walks a copy of the scene's loaded instances, so only objects loaded on this client
            // can be selected.
            foreach (ZNetView view in new List<ZNetView>(ZNetScene.instance.m_instances.Values))
            {
                if (view == null || !view.IsValid() || view.gameObject == player.gameObject)
                {
                    continue;
                }

                Vector3 delta = view.transform.position - anchor;
                // Offsets are passed to Inside in x, z, y order.
                if (!AreaRules.Inside(area, delta.x, delta.z, delta.y) ||
                    !AdminRules.Included(ids, ignore, Name(view)) || !OfType(view, types) || Protected(view))
                {
                    continue;
                }

                if (chosen != null && !chosen(view.GetZDO()))
                {
                    continue;
                }

                // Each object that passes the filters is kept or dropped by its own random roll,
                // so two runs on the same area can pick different sets.
                if (AreaRules.Chosen(area, UnityEngine.Random.value))
                {
                    picked.Add(view);
                    // Hard cap: the scan stops at 5000 picks.
                    if (picked.Count == AdminRules.MaxObjects)
                    {
                        break;
                    }
                }
            }

            if (picked.Count == 0)
            {
                problem = Lang.T("cheats.admin_no_objects", "No matching objects in the area.");
            }

            return picked;
        }

        // Three numbers or none given; the order is left, forward, up.
        private static bool TryVector(string text, Vector3 fallback, out Vector3 value)
        {
            // Text order is left, forward, up, held here as x, z, y and pre-filled from fallback.
            float[] parts = { fallback.x, fallback.z, fallback.y };
            value = fallback;
            if (!AdminArgs.TryNumbers(text, parts))
            {
                return false;
            }

            // Reordered into Unity's x, y, z. For example, "1,2,3" gives (1, 3, 2).
            value = new Vector3(parts[0], parts[2], parts[1]);
            return true;
        }

        // A "min,max" roll, or one number kept as it is.
        private static bool TryRolled(string text, out float value)
        {
            value = 0f;
            float low;
            float high;
            if (!AdminArgs.TryRange(text, out low, out high))
            {
                return false;
            }

            // When TryRange yields equal bounds the number is used as is; otherwise a uniform roll
            // between them is taken. For example, "1,3" gives any value from 1 to 3.
            value = low == high ? low : UnityEngine.Random.Range(low, high);
            return true;
        }

        private static float MaxHealth(ZNetView view)
        {
            // Checked in order (character, structure, item, destructible) and the first component
            // found decides. Without any of them the maximum is 0, so a percentage sets 0.
            Character character = view.GetComponent<Character>();
            if (character != null)
            {
                return character.GetMaxHealth();
            }

            WearNTear structure = view.GetComponent<WearNTear>();
            if (structure != null)
            {
                // The structure's health field is taken as its maximum.
                return structure.m_health;
            }

            ItemDrop item = view.GetComponent<ItemDrop>();
            if (item != null)
            {
                return item.m_itemData.GetMaxDurability();
            }

            Destructible destructible = view.GetComponent<Destructible>();
            return destructible != null ? destructible.m_health : 0f;
        }

        private static bool SetHealth(ZNetView view, float health)
        {
            Character character = view.GetComponent<Character>();
            if (character != null)
            {
                // The maximum is raised or lowered together with the current health, so a value
                // above the normal maximum is kept.
                character.SetMaxHealth(health);
                character.SetHealth(health);
                return true;
            }

            ItemDrop item = view.GetComponent<ItemDrop>();
            if (item != null)
            {
                item.m_itemData.m_durability = health;
                // Durability is changed on the item data, then Save writes it to the saved state.
                item.Save();
                return true;
            }

            // Objects with none of these components return false, so Object does not count the
            // edit.
            if (view.GetComponent<WearNTear>() == null && view.GetComponent<Destructible>() == null &&
                view.GetComponent<TreeBase>() == null)
            {
                return false;
            }

            view.GetZDO().Set(ZDOVars.s_health, health);
            return true;
        }

        // prefab[,variant]. The prefab must be one the game has.
        private static bool TryItem(string text, out int hash, out int variant)
        {
            // Null text counts as empty. Parts after the second are ignored.
            string[] parts = (text ?? "").Split(',');
            hash = variant = 0;
            // The name must exist in ObjectDB; an unknown item makes the caller skip that slot or
            // stand.
            if (parts[0].Length == 0 || ObjectDB.instance == null ||
                ObjectDB.instance.GetItemPrefab(parts[0]) == null)
            {
                return false;
            }

            hash = parts[0].GetStableHashCode();
            if (parts.Length > 1)
            {
                // A variant that does not parse stays 0.
                int.TryParse(parts[1], out variant);
            }

            return true;
        }

        // Age, gear and the item on an item stand.
        internal static bool Extras(AdminArgs args, ZNetView view, ref bool remake)
        {
            // Returns whether anything was set. remake is only ever set to true here, never
            // cleared, so a rebuild asked for earlier still happens.
            ZDO zdo = view.GetZDO();
            bool done = false;
            if (args.Has("baby") && view.GetComponent<Growup>() != null)
            {
                // Writes a spawn time far past any real date, half the largest tick count DateTime
                // allows.
                zdo.Set(ZDOVars.s_spawnTime, DateTime.MaxValue.Ticks / 2L);
                done = true;
            }

            VisEquipment gear = view.GetComponent<VisEquipment>();
            if (gear != null)
            {
                foreach (string slot in Slots)
                {
                    int item;
                    int variant;
                    // Slots that are missing, or whose item is unknown, are skipped without a
                    // report.
                    if (!args.Has(slot) || !TryItem(args.Get(slot), out item, out variant))
                    {
                        continue;
                    }

                    switch (slot)
                    {
                        case "chest":
                            gear.SetChestItem(item);
                            break;
                        case "helmet":
                            gear.SetHelmetItem(item);
                            break;
                        case "legs":
                            gear.SetLegItem(item);
                            break;
                        case "shoulders":
                            gear.SetShoulderItem(item, variant);
                            break;
                        case "utility":
                            gear.SetUtilityItem(item);
                            break;
                        case "left_hand":
                            gear.SetLeftItem(item, variant, 1);
                            break;
                        default:
                            gear.SetRightItem(item, 1);
                            break;
                    }

                    done = true;
                }
            }

            // The item, variant and quality 1 are written straight to the saved data. remake is
            // set because the object is then rebuilt from that data.
            if (args.Has("visual") && view.GetComponent<ItemStand>() != null &&
                TryItem(args.Get("visual"), out int hash, out int shown))
            {
                zdo.Set(ZDOVars.s_item, hash, false);
                zdo.Set(ZDOVars.s_variant, shown, false);
                zdo.Set(ZDOVars.s_quality, 1, false);
                done = remake = true;
            }

            return done;
        }

        internal static string Kept(ZNetView view)
        {
            return Lang.T("cheats.admin_server_keeps", "{0}: kept by the server, not changed.", Name(view));
        }

        /// <summary>
        /// Applies every requested edit to each selected object and returns the report lines joined
        /// by newlines, ending with the selected and changed counts.
        /// </summary>
        internal static string Object(AdminCall call)
        {
            AdminArgs args = call.Args;
            Player player = Player.m_localPlayer;
            string problem;
            List<ZNetView> chosen = Select(call, out problem);
            if (problem != null)
            {
                return problem;
            }

            List<string> report = new List<string>();
            WorldChange change = new WorldChange();
            int changed = 0;
            // Frame for move: "object" uses the object's own rotation, "world" uses the world
            // axes, and anything else uses the admin's heading.
            string origin = args.Get("origin", "player");
            // Pivot for rotation about a center and for mirroring. It is always the admin's
            // position, even when from moved the selection anchor.
            Vector3 center = player.transform.position;
            foreach (ZNetView view in chosen)
            {
                ZDO zdo = view.GetZDO();

                // info and copy only add report lines. Both run before the ownership check, so
                // they also work on objects the server keeps.
                if (args.Has("info"))
                {
                    Vector3 at = view.transform.position;
                    report.Add(Name(view) + ": " + AdminRules.Point(at.x, at.y, at.z) + ", " +
                               Lang.T("cheats.admin_health", "health {0}",
                                   zdo.GetFloat(ZDOVars.s_health, MaxHealth(view)).ToString("0.#",
                                       CultureInfo.InvariantCulture)));
                }

                if (args.Has("copy"))
                {
                    report.Add(Name(view));
                }

                // Taken before any edit. It serves as the removal record and as the before state
                // of an edit.
                ObjectSnap before = ObjectSnap.Of(zdo);
                if (args.Has("remove"))
                {
                    // A successful destroy records the snapshot so that undo can recreate the
                    // object.
                    if (AdminUndo.Destroy(zdo.m_uid))
                    {
                        change.Removed(before);
                        changed++;
                        continue;
                    }

                    // The server keeps shared structures. Removing one as the build menu does
                    // asks the server; its items drop, so undo does not restore it.
                    WearNTear structure = view.GetComponent<WearNTear>();
                    if (structure == null)
                    {
                        report.Add(Kept(view));
                        continue;
                    }

                    // The build-menu removal is neither recorded nor counted as changed.
                    structure.Remove(true);
                    report.Add(Lang.T("cheats.admin_chest_broken",
                        "{0}: the server was asked to remove this shared chest. Its items drop; undo does not restore it.",
                        Name(view)));
                    continue;
                }

                // Objects the server keeps are left unchanged.
                if (!AdminUndo.Own(view))
                {
                    // A pure inspection gets no "kept" line, since info or copy already reported
                    // the object.
                    if (!args.Has("info") && !args.Has("copy"))
                    {
                        report.Add(Kept(view));
                    }

                    continue;
                }

                bool placed = false;
                bool remake = false;

                if (args.Has("move"))
                {
                    Vector3 step;
                    if (TryVector(args.Get("move"), Vector3.zero, out step))
                    {
                        // Heading used to turn the step into the world.
                        Quaternion facing = origin == "object"
                            ? view.transform.rotation
                            : origin == "world"
                                ? Quaternion.identity
                                : Quaternion.Euler(0f, player.transform.eulerAngles.y, 0f);
                        // The forward and side entries swap here. For example, move=1,2,3 gives
                        // step (1,3,2), applied as (2,3,1) in the chosen frame.
                        view.transform.position += facing * new Vector3(step.z, step.y, step.x);
                        placed = true;
                    }
                }

                if (args.Has("rotate"))
                {
                    if (args.Get("rotate") == "reset")
                    {
                        view.transform.rotation = Quaternion.identity;
                    }
                    else
                    {
                        Vector3 angles;
                        if (TryVector(args.Get("rotate"), Vector3.zero, out angles))
                        {
                            // Pitch is the third number, yaw the first and roll the second. For
                            // example, "90,0,0" is a 90° turn about the vertical axis.
                            Quaternion turn = Quaternion.Euler(angles.y, angles.x, angles.z);
                            // With center or from, the object orbits the admin and turns in world
                            // axes: an object 5 m along +x ends 5 m along −z for "90,0,0".
                            // Otherwise it turns in place in its own axes.
                            if (args.Has("center") || args.Has("from"))
                            {
                                view.transform.position = center + turn * (view.transform.position - center);
                                view.transform.rotation = turn * view.transform.rotation;
                            }
                            else
                            {
                                view.transform.rotation *= turn;
                            }
                        }
                    }

                    // Counts as placed even when the angles did not parse, which leaves the
                    // transform as it was.
                    placed = true;
                }

                if (args.Has("mirror"))
                {
                    Quaternion rotation = Quaternion.Euler(0f, player.transform.eulerAngles.y, 0f);
                    // The offset is taken into the admin's frame so that flipping x mirrors across
                    // the vertical plane along the admin's heading.
                    Vector3 offset = Quaternion.Inverse(rotation) * (view.transform.position - center);
                    offset.x = -offset.x;
                    view.transform.position = center + rotation * offset;
                    Vector3 objectAngles = view.transform.eulerAngles;
                    // Yaw is reflected about the admin's yaw and roll is negated. For example,
                    // admin yaw 0 and object yaw 30 gives object yaw −30.
                    view.transform.rotation = Quaternion.Euler(objectAngles.x,
                        2f * player.transform.eulerAngles.y - objectAngles.y, -objectAngles.z);
                    placed = true;
                }

                if (placed)
                {
                    // The edits above only moved the transform. Writing them to the saved data
                    // makes them persist and reach other clients.
                    zdo.SetPosition(view.transform.position);
                    zdo.SetRotation(view.transform.rotation);
                }

                // The scale: left, then forward, then up. "min,max" rolls each length once
                // per object; a single length is used for all three.
                if (args.Has("scale") && view.m_syncInitialScale)
                {
                    string[] parts = args.Get("scale").Split(',');
                    float side;
                    if (TryRolled(parts[0], out side))
                    {
                        float up = side;
                        float forward = side;
                        if (parts.Length > 1)
                        {
                            TryRolled(parts[1], out forward);
                        }

                        if (parts.Length > 2)
                        {
                            TryRolled(parts[2], out up);
                        }

                        // Stored as (side, up, forward). For example, "2" gives (2,2,2), and
                        // "1,2,3" gives (1,3,2).
                        view.SetLocalScale(new Vector3(side, up, forward));
                        placed = true;
                    }
                }

                // Health, or the durability of what has one; a "%" takes a share of the maximum.
                string health = args.Get("health") ?? args.Get("durability");
                if (health != null)
                {
                    bool percent = health.EndsWith("%", StringComparison.Ordinal);
                    float value;
                    if (TryRolled(percent ? health.TrimEnd('%') : health, out value))
                    {
                        // A percentage is a share of MaxHealth. For example, "50%" on a structure
                        // with 1000 health sets 500.
                        placed |= SetHealth(view, percent ? MaxHealth(view) * value / 100f : value);
                    }
                }

                if (args.Has("fuel"))
                {
                    float fuel;
                    if (TryRolled(args.Get("fuel"), out fuel))
                    {
                        zdo.Set(ZDOVars.s_fuel, fuel);
                        placed = true;
                    }
                    else
                    {
                        // fuel without a usable number reports the current fuel instead of
                        // changing it.
                        report.Add(Name(view) + ": " + Lang.T("cheats.admin_fuel", "fuel {0}",
                            zdo.GetFloat(ZDOVars.s_fuel, 0f).ToString("0.#", CultureInfo.InvariantCulture)));
                    }
                }

                if (args.Has("ammo") && TryRolled(args.Get("ammo"), out float ammo))
                {
                    // Rounded to a whole count.
                    zdo.Set(ZDOVars.s_ammo, Mathf.RoundToInt(ammo));
                    placed = true;
                }

                if (args.Has("ammoType"))
                {
                    // Stored as given; the type name is not checked.
                    zdo.Set(ZDOVars.s_ammoType, args.Get("ammoType"));
                    placed = true;
                }

                // The level, or "stars", which counts from one level lower.
                string power = args.Get("level") ?? args.Get("stars");
                Character character = view.GetComponent<Character>();
                if (power != null && character != null && TryRolled(power, out float level))
                {
                    // stars adds one and the result is at least 1. For example, stars=2 gives
                    // level 3, and level=0 gives level 1.
                    character.SetLevel(Mathf.Max(1, Mathf.RoundToInt(level) + (args.Has("level") ? 0 : 1)));
                    placed = true;
                }

                // Only a tamed character is changed, so untamed ones are not counted.
                if (args.Has("wild") && character != null && character.IsTamed())
                {
                    character.SetTamed(false);
                    placed = true;
                }

                if (args.Has("sleep") && view.GetComponent<MonsterAI>() != null)
                {
                    zdo.Set(ZDOVars.s_sleeping, true);
                    // remake rebuilds the creature so that it loads asleep.
                    placed = remake = true;
                }

                // Status effect ids.
                if (args.Has("status") && character != null)
                {
                    string[] parts = args.Get("status").Split(',');
                    // The first part is an effect name hashed to its id, and the optional second
                    // part overrides its time to live in seconds. An effect that cannot be added
                    // changes nothing.
                    StatusEffect status = character.GetSEMan()
                        .AddStatusEffect(parts[0].GetStableHashCode(), true, 0, 0f, -1);
                    float seconds;
                    if (status != null && parts.Length > 1 && AdminArgs.TryNumber(parts[1], out seconds))
                    {
                        status.m_ttl = seconds;
                    }

                    placed |= status != null;
                }

                if (args.Has("creator") && view.GetComponent<Piece>() != null &&
                    long.TryParse(args.Get("creator"), out long creator))
                {
                    // Set both in the saved data and on the loaded Piece, so the new creator
                    // applies before any reload.
                    zdo.Set(ZDOVars.s_creator, creator);
                    view.GetComponent<Piece>().m_creator = creator;
                    placed = true;
                }

                placed |= Extras(args, view, ref remake);

                if (args.Has("respawn"))
                {
                    Pickable pickable = view.GetComponent<Pickable>();
                    if (pickable != null)
                    {
                        pickable.SetPicked(false);
                        placed = true;
                    }

                    if (view.GetComponent<Container>() != null)
                    {
                        zdo.Set(ZDOVars.s_addedDefaultItems, false);
                        zdo.Set(ZDOVars.s_items, "");
                        // Clearing the default-items flag and the item list, then rebuilding,
                        // makes the container load from the emptied data.
                        placed = remake = true;
                    }

                    if (view.GetComponent<CreatureSpawner>() != null)
                    {
                        zdo.Set(ZDOVars.s_aliveTime, 0L);
                        placed = true;
                    }
                }

                string prefabName = args.Get("prefab");
                GameObject replacement = prefabName != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
                // The replacement must exist, be networked, and not be a player, terrain or zone
                // object.
                bool swap = replacement != null && replacement.GetComponent<ZNetView>() != null &&
                    !AdminRules.Untouchable(replacement.GetComponent<Player>() != null,
                        replacement.GetComponent<TerrainComp>() != null,
                        replacement.name.StartsWith("_Zone", StringComparison.Ordinal));
                if (prefabName != null && !swap)
                {
                    report.Add(Lang.T("cheats.admin_no_prefab", "No such object: {0}", prefabName));
                }

                // Objects with no effective edit are neither recorded nor counted.
                if (!(placed || swap))
                {
                    continue;
                }

                ObjectSnap after;
                if (remake || swap)
                {
                    // Made anew from the saved state, so it reloads with the change.
                    after = ObjectSnap.Of(zdo);
                    // Only the prefab hash changes; the rest of the saved state carries over to
                    // the new object.
                    if (swap)
                    {
                        after.Prefab = prefabName.GetStableHashCode();
                    }

                    // The old object goes before its rebuilt copy is created, and undo links the
                    // before snapshot to the new object.
                    AdminUndo.Destroy(zdo.m_uid);
                    change.Edited(before, after.Create());
                }
                else
                {
                    // Edited in place; the live object itself is recorded.
                    change.Edited(before, view);
                }

                changed++;
            }

            // All objects go into one record, so a single undo reverts the whole command.
            AdminUndo.Record(change);
            report.Add(Lang.T("cheats.admin_objects", "Objects: {0}. Changed: {1}.", chosen.Count, changed));
            return string.Join("\n", report);
        }

        internal static string Copy(AdminCall call)
        {
            Player player = Player.m_localPlayer;
            string problem;
            List<ZNetView> chosen = Select(call, out problem);
            if (problem != null)
            {
                return problem;
            }

            Clipboard.Clear();
            // A single object is measured from itself, so Paste without a position puts it exactly
            // at the target point.
            _clipOrigin = chosen.Count == 1 ? chosen[0].transform.position : player.transform.position;
            _clipYaw = player.transform.eulerAngles.y;
            foreach (ZNetView view in chosen)
            {
                // Snapshots come from the saved data, not from the live components.
                Clipboard.Add(ObjectSnap.Of(view.GetZDO()));
            }

            return Lang.T("cheats.admin_copied", "Copied objects: {0}.", Clipboard.Count);
        }

        internal static string Paste(AdminCall call)
        {
            return Clipboard.Count == 0
                ? Lang.T("cheats.admin_nothing_copied", "Nothing copied.")
                : Place(call, Clipboard, _clipOrigin, _clipYaw);
        }

        // How far the group spans along each axis, turned as it was when copied.
        private static Vector3 Size(List<ObjectSnap> sources, Vector3 origin, float sourceYaw)
        {
            // Undoes the copy-time heading, so the extents follow the admin's forward, side and up
            // axes at copy time.
            Quaternion toSource = Quaternion.Inverse(Quaternion.Euler(0f, sourceYaw, 0f));
            Vector3 low = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 high = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (ObjectSnap source in sources)
            {
                GameObject model = ZNetScene.instance.GetPrefab(source.Prefab);
                if (model == null)
                {
                    continue;
                }

                // Every mesh under the prefab, each through that mesh's own transform.
                Matrix4x4 anchor = model.transform.worldToLocalMatrix;
                foreach (MeshFilter filter in model.GetComponentsInChildren<MeshFilter>())
                {
                    if (filter.sharedMesh == null)
                    {
                        continue;
                    }

                    Bounds mesh = filter.sharedMesh.bounds;
                    Matrix4x4 through = anchor * filter.transform.localToWorldMatrix;
                    foreach (Vector3 corner in Corners)
                    {
                        // Each corner goes from mesh space to prefab space, is turned by the
                        // snapshot's rotation, offset by the object's position from the origin,
                        // then brought into the copy-time frame.
                        Vector3 point = toSource * (source.Position - origin +
                                                    source.Rotation *
                                                    through.MultiplyPoint3x4(mesh.center +
                                                                             Vector3.Scale(mesh.extents, corner)));
                        low = Vector3.Min(low, point);
                        high = Vector3.Max(high, point);
                    }
                }
            }

            // When no mesh was found, low is still at MaxValue and the size is zero.
            return low.x > high.x ? Vector3.zero : high - low;
        }

        // The materials an object needs, times the number of copies.
        private static void Cost(int prefab, int times, Dictionary<string, int> tally)
        {
            // Objects that are not building pieces cost nothing.
            GameObject model = ZNetScene.instance.GetPrefab(prefab);
            Piece piece = model != null ? model.GetComponent<Piece>() : null;
            if (piece == null || piece.m_resources == null)
            {
                return;
            }

            foreach (Piece.Requirement resource in piece.m_resources)
            {
                if (resource == null || resource.m_resItem == null || resource.m_amount <= 0)
                {
                    continue;
                }

                string name = resource.m_resItem.gameObject.name;
                tally.TryGetValue(name, out int already);
                // Accumulates per material prefab name. For example, a piece needing 2 of one
                // material with times=3 adds 6 to that material.
                tally[name] = already + resource.m_amount * times;
            }
        }

        // The name the material's inventory entry goes by, in any language.
        private static string SharedName(string item)
        {
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(item) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            // Inventories count items by this shared name, so prefab names are mapped to it; an
            // unknown name is returned unchanged.
            return drop != null ? drop.m_itemData.m_shared.m_name : item;
        }

        private static string MissingText(List<KeyValuePair<string, int>> missing)
        {
            return Lang.T("cheats.admin_cost_missing", "Missing materials: {0}",
                string.Join(", ", missing.ConvertAll(lack =>
                    Localization.instance.Localize(SharedName(lack.Key)) + " x" + lack.Value)));
        }

        // The missing materials, or null when the place can be paid for.
        internal static string CannotPay(Dictionary<string, int> paid)
        {
            Player player = Player.m_localPlayer;
            // No cost, no player, or no-cost mode means nothing is missing.
            if (paid.Count == 0 || player == null || player.NoCostCheat())
            {
                return null;
            }

            List<KeyValuePair<string, int>> missing =
                PlaceCostRules.Missing(paid, item => player.GetInventory().CountItems(SharedName(item), -1, true));
            return missing.Count == 0 ? null : MissingText(missing);
        }

        // Takes the materials from the player's inventory.
        internal static void Pay(Dictionary<string, int> paid)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.NoCostCheat())
            {
                return;
            }

            foreach (KeyValuePair<string, int> cost in paid)
            {
                // Removes each tallied amount by shared name, without checking stock first.
                player.GetInventory().RemoveItem(SharedName(cost.Key), cost.Value, -1, true);
            }
        }

        // Gives the materials back; what does not fit is dropped in front of the player.
        internal static void Refund(Dictionary<string, int> paid)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            Inventory bag = player.GetInventory();
            foreach (KeyValuePair<string, int> cost in paid)
            {
                // Materials ObjectDB does not know are not refunded.
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(cost.Key) : null;
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null)
                {
                    continue;
                }

                // The amount is split by Stacks using the item's maximum stack size. A stack the
                // inventory cannot take is dropped 1 m ahead of and 1 m above the admin.
                foreach (int stack in PlaceCostRules.Stacks(cost.Value, drop.m_itemData.m_shared.m_maxStackSize))
                {
                    if (bag.CanAddItem(prefab, stack) && bag.AddItem(prefab, stack))
                    {
                        continue;
                    }

                    // A clone carries the item data and the stack count into the drop.
                    ItemDrop.ItemData dropped = drop.m_itemData.Clone();
                    dropped.m_dropPrefab = prefab;
                    dropped.m_stack = stack;
                    ItemDrop.DropItem(dropped, stack,
                        player.transform.position + player.transform.forward + Vector3.up,
                        Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Returns a report line, or an error before anything is made: a bad position or step, too
        /// many objects, or missing materials.
        /// </summary>
        private static string Place(AdminCall call, List<ObjectSnap> sources, Vector3 origin, float sourceYaw)
        {
            Player player = Player.m_localPlayer;
            AdminArgs args = call.Args;
            float yaw = player.transform.eulerAngles.y;
            Quaternion yawRotation = Quaternion.Euler(0f, yaw, 0f);

            // The first copy goes two metres ahead of the player unless a position is given.
            float[] offset = { 2f, 0f, float.NaN };
            if (args.Has("pos") && !AdminArgs.TryNumbers(args.Get("pos"), offset))
            {
                return Lang.T("cheats.admin_bad_area", "The area is not valid.");
            }

            // Turned by the admin's heading. For example, pos=5,1 puts the first copy 5 m ahead
            // and 1 m along the admin's x axis.
            Vector3 at = player.transform.position + yawRotation *
                         new Vector3(offset[1], float.IsNaN(offset[2]) ? 0f : offset[2], offset[0]);
            float fx;
            float fz;
            float fy;
            // from replaces the position entirely, and a missing height takes the admin's. A from
            // that fails to parse is ignored and pos stays in effect.
            if (args.Has("from") && AdminRules.TryPoint(args.Get("from"), out fx, out fz, out fy, out bool hasY))
            {
                at = new Vector3(fx, hasY ? fy : player.transform.position.y, fz);
            }

            // Rounded and clamped to 1–100. For example, 250 gives 100, and 0 gives 1.
            int count = Mathf.Clamp(Mathf.RoundToInt(args.Float("amount", 1f)), 1, 100);

            // The step between copies, in metres or measured from the group's size.
            Vector3 step = Vector3.zero;
            if (args.Has("to") && count > 1)
            {
                // The group's size is measured only when the step text asks for it.
                Vector3 groupSize = PlaceStepRules.UsesSize(args.Get("to"))
                    ? Size(sources, origin, sourceYaw)
                    : Vector3.zero;
                float fw;
                float fh;
                float fu;
                if (!PlaceStepRules.TryStep(args.Get("to"), groupSize.z, groupSize.x, groupSize.y, count,
                    out fw, out fh, out fu))
                {
                    return Lang.T("cheats.admin_bad_area", "The area is not valid.");
                }

                // fh is the sideways step, fu the upward step and fw the forward step, all turned
                // by the admin's heading.
                step = yawRotation * new Vector3(fh, fu, fw);
            }

            // Limits the copies so the object total stays within 5000; a result of 0 ends the
            // command.
            int copies = PlaceCostRules.Copies(count, sources.Count, AdminRules.MaxObjects);
            if (copies == 0)
            {
                return Lang.T("cheats.admin_too_many",
                    "Too many objects for one command: {0}. The most is {1}.",
                    sources.Count, AdminRules.MaxObjects);
            }

            // Checked now, paid once they have all been made.
            bool pay = args.Has("cost") && !player.NoCostCheat();
            Inventory bag = player.GetInventory();
            if (pay)
            {
                Dictionary<string, int> need = new Dictionary<string, int>();
                foreach (ObjectSnap source in sources)
                {
                    Cost(source.Prefab, copies, need);
                }

                List<KeyValuePair<string, int>> missing =
                    PlaceCostRules.Missing(need, item => bag.CountItems(SharedName(item), -1, true));
                if (missing.Count != 0)
                {
                    return MissingText(missing);
                }
            }

            float grid = args.Float("grid", 0f);
            // Turns the group by how far the admin has turned since copying, plus rot. For
            // example, copied facing 90 and pasting facing 180 turns it 90°.
            Quaternion turn = Quaternion.Euler(0f, yaw - sourceYaw + args.Float("rot", 0f), 0f);
            float scale = args.Float("scale", 1f);
            WorldChange change = new WorldChange();
            for (int i = 0; i < copies; i++)
            {
                Vector3 target = at + step * i;
                if (grid > 0f)
                {
                    // Snaps each copy's anchor in x and z only. For example, with grid 2, x 3.3
                    // becomes 4.
                    target = new Vector3(Mathf.Round(target.x / grid) * grid, target.y,
                        Mathf.Round(target.z / grid) * grid);
                }

                foreach (ObjectSnap source in sources)
                {
                    // Caps the record at 5000 steps. Once the cap is reached, every later copy
                    // breaks out of this inner loop at once.
                    if (change.Steps.Count >= AdminRules.MaxObjects)
                    {
                        break;
                    }

                    ObjectSnap next = source.Copy();
                    // Offsets from the origin are turned, then scaled, so scale 2 also doubles the
                    // spacing within the group.
                    next.Position = target + turn * (source.Position - origin) * scale;
                    next.Rotation = turn * source.Rotation;

                    // Only an object that syncs its scale gets the scale vector.
                    if (scale != 1f)
                    {
                        GameObject prefab = ZNetScene.instance.GetPrefab(next.Prefab);
                        ZNetView model = prefab != null ? prefab.GetComponent<ZNetView>() : null;
                        if (model != null && model.m_syncInitialScale)
                        {
                            // The snapshot's own scale vector wins over the prefab's, and the
                            // paste scale multiplies it.
                            Vector3 baseScale = prefab.transform.localScale;
                            foreach (KeyValuePair<int, Vector3> vector in next.Vectors)
                            {
                                if (vector.Key == ZDOVars.s_scaleHash)
                                {
                                    baseScale = vector.Value;
                                }
                            }

                            next.SetVector(ZDOVars.s_scaleHash, baseScale * scale);
                        }
                    }

                    ZNetView created = next.Create();
                    // A copy that failed to appear is neither recorded nor charged.
                    if (created == null || !created.IsValid())
                    {
                        continue;
                    }

                    change.Created(created);
                    // The materials of what was actually made, so a refused copy costs nothing.
                    if (pay)
                    {
                        // Tallied on the change from what was actually made.
                        Cost(next.Prefab, 1, change.Paid);
                    }
                }
            }

            // Paid once per item, after everything was made.
            foreach (KeyValuePair<string, int> cost in change.Paid)
            {
                // Taken only after every copy exists, once per material.
                bag.RemoveItem(SharedName(cost.Key), cost.Value, -1, true);
            }

            AdminUndo.Record(change);
            // Counts the steps recorded for this paste.
            return Lang.T("cheats.admin_pasted", "Placed objects: {0}.", change.Steps.Count);
        }
    }
}
