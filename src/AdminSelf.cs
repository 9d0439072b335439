/*
 * Runs the commands that act from the local player: teleporting oneself by point, altitude or
 * player name, switching the HUD, reporting weather, wind and seed, searching prefab ids, adding
 * status effects, editing carried items, and pulling items, repairing pieces and calming creatures
 * within a radius. Goto shares one remembered position, _last, which each successful jump
 * overwrites and Reset clears. The radius commands read their range through AdminRules.Radius and
 * act on a copy of the game's instance lists, counting what actually changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    // The commands that act from the player who typed them: their position, their
    // view, what they are carrying, and what lies around them.
    internal static class AdminSelf
    {
        // Where the player was before the last "goto", so "goto last" is a way back
        // rather than a second teleport to the same place. Null until one has
        // happened.
        private static Vector3? _last;

        /// <summary>
        /// Clears the remembered position, so "goto last" is refused until another jump has
        /// happened.
        /// </summary>
        internal static void Reset() => _last = null;

        // The ground a teleport lands on, never below the water level. Where the
        // ground is not loaded, the world generator's height is used, and a margin
        // is added so the player is dropped rather than buried.
        internal static float GroundHeight(float x, float z)
        {
            float height;
            // Loaded ground is raised to at least 30 and then given one more unit: height 12 gives
            // 31, and height 50 gives 51.
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(new Vector3(x, 0f, z), out height))
                return Mathf.Max(height, TerrainRules.OceanLevel) + 1f;

            var world = WorldGenerator.instance;
            // With neither system present the result is still 31.
            return Mathf.Max(world != null ? world.GetHeight(x, z) : TerrainRules.OceanLevel, TerrainRules.OceanLevel) + 1f;
        }

        internal static bool TryPlayer(string name, out Vector3 position)
        {
            position = Vector3.zero;
            var names = new List<string>();
            // Works from the server's player list, so the names and positions seen here are that
            // list's values, not Players() snapshots.
            var players = ZNet.instance.GetPlayerList();
            foreach (var p in players) names.Add(p.m_name);

            var found = AdminRules.Find(names, name);
            // Only the first match is used. A player who hides their position and reports the zero
            // vector is refused, while a hidden but nonzero position is still accepted.
            if (found.Count == 0 || (!players[found[0]].m_publicPosition && players[found[0]].m_position == Vector3.zero)) return false;

            position = players[found[0]].m_position;
            return true;
        }

        internal static string Goto(AdminCall call)
        {
            var player = Player.m_localPlayer;
            var words = call.Args.Words;
            var here = player.transform.position;

            Vector3 target;
            // With no words the player stays at the same x and z but is dropped to the ground
            // height there.
            if (words.Count == 0) target = new Vector3(here.x, GroundHeight(here.x, here.z), here.z);
            else if (words[0] == "last")
            {
                // Because _last is overwritten below with the current spot, repeated "goto last"
                // alternates between two places.
                if (!_last.HasValue) return Lang.T("cheats.admin_no_last", "No earlier position.");
                target = _last.Value;
            }
            else
            {
                // x,z or x z find the ground; a third number is the height. A lone
                // number is an altitude, so "goto 500" works without naming both
                // horizontals again.
                float x, z, y; bool hasY;
                // The forms are tried in order: "100,200" or "100,200,50" as one word; "100 200"
                // with an optional third number, where a non-number falls back to ground height; a
                // lone number such as "500" as an altitude at the current x and z, which also
                // covers "500 abc"; anything else as a player name.
                if (AdminRules.TryPoint(words[0], out x, out z, out y, out hasY))
                    target = new Vector3(x, hasY ? y : GroundHeight(x, z), z);
                else if (words.Count >= 2 && AdminArgs.TryNumber(words[0], out x) && AdminArgs.TryNumber(words[1], out z))
                    target = new Vector3(x, words.Count > 2 && AdminArgs.TryNumber(words[2], out y) ? y : GroundHeight(x, z), z);
                else if (AdminArgs.TryNumber(words[0], out y))
                    target = new Vector3(here.x, y, here.z);
                else if (!TryPlayer(words[0], out target))
                    return Lang.T("cheats.admin_no_player", "No matching player.");
            }

            // The starting position is saved only once a target is settled, so a refused call
            // leaves the earlier saved position in place.
            _last = here;
            player.TeleportTo(target, player.transform.rotation, true);
            return Lang.T("cheats.admin_goto", "Going to {0}.", AdminRules.Point(target.x, target.y, target.z));
        }

        internal static string Hud(AdminCall call)
        {
            var hud = global::Hud.instance;
            bool value;
            // The current value passed in is "shown", so with no word the HUD's visibility flips;
            // an unknown word or a missing HUD gives the usage line.
            if (hud == null || !AdminRules.TrySwitch(call.Args.Word(0), !hud.m_userHidden, out value))
                return AdminPlayers.Usage("hud");

            hud.m_userHidden = !value;
            return value ? Lang.T("cheats.admin_hud_on", "HUD shown.") : Lang.T("cheats.admin_hud_off", "HUD hidden.");
        }

        internal static string Env(AdminCall call)
        {
            var env = EnvMan.instance?.GetCurrentEnvironment();
            return env != null ? Lang.T("cheats.admin_env", "Weather: {0}", env.m_name) : "";
        }

        // Direction is reported as a compass bearing; strength is the raw 0..1
        // value.
        internal static string Wind(AdminCall call)
        {
            var env = EnvMan.instance;
            if (env == null) return "";

            var dir = env.GetWindDir();
            // Atan2 of x over z measures from the +z axis and returns values from -180 to 180: a
            // wind toward +x reads 90, toward -z reads 180, and toward -x reads -90.
            var degrees = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            return Lang.T("cheats.admin_wind", "Wind: {0} degrees, strength {1}.",
                degrees.ToString("0", CultureInfo.InvariantCulture),
                env.GetWindIntensity().ToString("0.00", CultureInfo.InvariantCulture));
        }

        internal static string Seed(AdminCall call)
            => Lang.T("cheats.admin_seed", "World seed: {0}", ZNet.World != null ? ZNet.World.m_seedName : "");

        // Prints everything matching, unless the second word is "log", which goes
        // to the log instead: a wildcard can match hundreds of entries.
        internal static string SearchId(AdminCall call)
        {
            var scene = ZNetScene.instance;
            // No pattern lists every prefab.
            var pattern = call.Args.Word(0, "*");
            if (scene == null) return "";

            var all = new List<string>();
            foreach (var prefab in scene.m_prefabs)
                if (prefab != null) all.Add(prefab.name);

            var found = AdminRules.Find(all, pattern).ConvertAll(i => all[i]);
            // Sorted ignoring case so the list reads alphabetically, whatever the order of the
            // prefab table.
            found.Sort(StringComparer.OrdinalIgnoreCase);

            if (call.Args.Word(1) == "log")
            {
                MwLog.Info("[Admin] ids matching " + pattern + ": " + string.Join(", ", found));
                return Lang.T("cheats.admin_logged", "Wrote {0} ids to the log.", found.Count);
            }

            // On screen the list stops at MaxListed entries, while the count after it reports
            // every match.
            var shown = found.Count > AdminRules.MaxListed ? found.GetRange(0, AdminRules.MaxListed) : found;
            return string.Join(", ", shown) + "\n" + Lang.T("cheats.admin_found", "Found: {0}.", found.Count);
        }

        // Adds a status effect by name, with an optional duration and level.
        internal static string AddStatus(AdminCall call)
        {
            var player = Player.m_localPlayer;
            var name = call.Args.Word(0);
            if (name == null) return AdminPlayers.Usage("addstatus");

            // The effect is looked up by the stable hash of the name as typed.
            var hash = name.GetStableHashCode();
            // When adding gives nothing back, an effect with that hash that is already on the
            // player is taken instead, so its time and level can still be changed.
            StatusEffect status = player.GetSEMan().AddStatusEffect(hash, true)
                ?? player.GetSEMan().GetStatusEffect(hash);
            if (status == null) return Lang.T("cheats.admin_no_status", "No such status effect: {0}", name);

            float ttl;
            // The duration is set only when it is positive; zero, negative or missing values leave
            // the effect's own duration.
            if (AdminArgs.TryNumber(call.Args.Word(1), out ttl) && ttl > 0f) status.m_ttl = ttl;

            float level;
            // The level is passed both rounded, as the whole level, and as the raw number.
            if (AdminArgs.TryNumber(call.Args.Word(2), out level))
                status.SetLevel(Mathf.RoundToInt(level), level);

            return Lang.T("cheats.admin_status", "Status added: {0}", name);
        }

        internal static string Inventory(AdminCall call)
        {
            var player = Player.m_localPlayer;
            var inventory = player.GetInventory();

            // Word 0 is the action, word 1 the target (all, hand or worn), and word 2 the amount.
            var action = call.Args.Word(0, "");
            var what = call.Args.Word(1, "all");
            var amount = call.Args.Word(2);
            float number;

            // A number in place of the target is the amount, for everything carried.
            if (AdminArgs.TryNumber(what, out number))
            {
                // Example: "upgrade 3" becomes target "all" with amount "3".
                amount = what;
                what = "all";
            }
            int level;
            // The amount must be a whole number; "2.5" leaves hasAmount false, and level then
            // holds 0.
            var hasAmount = int.TryParse(amount, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out level);

            var items = new List<ItemDrop.ItemData>();
            foreach (var i in inventory.GetAllItems())
            {
                if (i == null || i.m_shared == null) continue;
                // An item counts as in hand when it is the right-hand or the left-hand item.
                var hand = i == player.GetRightItem() || i == player.GetLeftItem();
                // An unknown target selects no items, so the action runs on nothing and reports 0.
                if (what == "all" || (what == "hand" && hand) || (what == "worn" && i.m_equipped)) items.Add(i);
            }

            switch (action)
            {
                case "clear":
                    foreach (var i in items)
                    {
                        // Equipped items are taken off before removal, so nothing stays equipped
                        // that is no longer carried.
                        if (i.m_equipped) player.UnequipItem(i, false);
                        inventory.RemoveItem(i);
                    }
                    break;

                case "refill":
                    // Stacks are raised to their maximum size and never lowered; an oversized
                    // stack stays as it is.
                    foreach (var i in items) i.m_stack = Math.Max(i.m_stack, i.m_shared.m_maxStackSize);
                    break;

                case "repair":
                    foreach (var i in items)
                        if (i.m_shared.m_useDurability) i.m_durability = i.GetMaxDurability();
                    break;

                case "upgrade":
                case "level":
                    // An upgrade with no amount skips items whose maximum quality is 1; a level,
                    // or an upgrade with an amount, touches every selected item.
                    foreach (var i in items)
                        if (i.m_shared.m_maxQuality > 1 || action != "upgrade" || hasAmount)
                        {
                            i.m_quality = AdminRules.ItemLevel(action == "upgrade", hasAmount, level, i.m_quality, i.m_shared.m_maxQuality);
                            // Durability is refilled after the quality change, so it matches the
                            // maximum for the new quality.
                            if (i.m_shared.m_useDurability) i.m_durability = i.GetMaxDurability();
                        }
                    break;

                default:
                    return AdminPlayers.Usage("inventory");
            }

            // Reached only by a known action; the usage branch returns before this notice is sent.
            inventory.Changed(false, false);
            return Lang.T("cheats.admin_items", "Items changed: {0}.", items.Count);
        }

        // Draws every loose item within the radius to just above the player.
        internal static string Pull(AdminCall call)
        {
            var player = Player.m_localPlayer;
            var radius = AdminRules.Radius(call.Args, 0, AdminRules.DefaultRadius);
            // Items are gathered one unit above the player's position, and the radius is measured
            // from there as well.
            var center = player.transform.position + Vector3.up;
            var count = 0;

            foreach (var item in ItemDrop.s_instances.ToArray())
            {
                if (item == null || Vector3.Distance(item.transform.position, center) > radius) continue;

                var view = item.GetComponent<ZNetView>();
                // Objects without a valid network view are skipped, and so are placed building
                // pieces.
                if (view == null || !view.IsValid() || item.GetComponent<Piece>() != null) continue;

                // Ownership is claimed before the move, so the position is changed on the copy
                // this client owns.
                view.ClaimOwnership();
                // Each item lands somewhere within half a unit of the centre, so the pulled items
                // do not all sit on one point.
                item.transform.position = center + UnityEngine.Random.insideUnitSphere * 0.5f;
                var body = item.GetComponent<Rigidbody>();
                // Velocity is cleared, so an item that was falling or sliding stays where it was
                // put.
                if (body != null) body.linearVelocity = Vector3.zero;
                count++;
            }
            return Lang.T("cheats.admin_pulled", "Pulled items: {0}.", count);
        }

        internal static string Repair(AdminCall call)
        {
            var radius = AdminRules.Radius(call.Args, 0, AdminRules.DefaultRadius);
            var here = Player.m_localPlayer.transform.position;
            var count = 0;

            foreach (var piece in WearNTear.GetAllInstances().ToArray())
            {
                if (piece == null || Vector3.Distance(piece.transform.position, here) > radius) continue;
                // Only pieces for which Repair() returns true are counted.
                if (piece.Repair()) count++;
            }
            return Lang.T("cheats.admin_repaired", "Repaired structures: {0}.", count);
        }

        // Only creatures that were angry or alerted are counted, but every one in
        // range is settled.
        internal static string Calm(AdminCall call)
        {
            var radius = AdminRules.Radius(call.Args, 0, AdminRules.DefaultRadius);
            var here = Player.m_localPlayer.transform.position;
            var count = 0;

            foreach (var ai in BaseAI.GetAllInstances().ToArray())
            {
                if (ai == null || Vector3.Distance(ai.transform.position, here) > radius) continue;

                // Read before anything is reset, since the count depends on the state before
                // calming.
                var angry = ai.IsAggravated() || ai.IsAlerted();
                // Aggravation is cleared for every creature in range, even one without a valid
                // network view.
                ai.SetAggravated(false, BaseAI.AggravatedReason.Damage);

                var view = ai.GetComponent<ZNetView>();
                if (view != null && view.IsValid())
                {
                    // The alert, the hunt flag and the monster's targets are reset only after
                    // taking ownership of a valid view.
                    view.ClaimOwnership();
                    ai.SetAlerted(false);
                    ai.SetHuntPlayer(false);
                    var monster = ai as MonsterAI;
                    if (monster != null)
                    {
                        monster.m_targetCreature = null;
                        monster.m_targetStatic = null;
                    }
                }
                if (angry) count++;
            }
            return Lang.T("cheats.admin_calmed", "Calmed creatures: {0}.", count);
        }
    }
}
