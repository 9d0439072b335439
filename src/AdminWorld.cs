/*
 * Admin command handlers that change world-wide state through the game's zone and random-event
 * singletons. Each handler reads words from an AdminCall and returns a localized reply string;
 * when input is missing or bad it returns usage text rather than throwing. Event and MoveSpawn
 * fall back to the caller's origin when no point is given. Events and NoMap switch global keys on
 * ZoneSystem, and TrySwitch receives the current state as well as the typed word. MoveSpawn
 * re-keys the start location's dictionary entry to its new zone and then sends location icons
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    // The admin commands that change the world: random events, the spawn point, the world-wide
    // switches.
    internal static class AdminWorld
    {
        // Start or stop a random event by name, right where you stand, or at a point you give.
        internal static string Event(AdminCall call)
        {
            RandEventSystem system = RandEventSystem.instance;
            string name = call.Args.Word(0);
            if (system == null || name == null)
            {
                return AdminPlayers.Usage("event");
            }
            // "stop" is matched before the name lookup, so that word always ends the running
            // event.
            if (name == "stop")
            {
                system.ResetRandomEvent();
                return Lang.T("cheats.admin_event_stopped", "Event stopped.");
            }
            // The loop uses |= without a break, so it scans every entry; null entries are skipped
            // by the && short-circuit, and names must match exactly, case included.
            bool known = false;
            foreach (RandomEvent ev in system.m_events)
            {
                known |= ev != null && ev.m_name == name;
            }
            if (!known)
            {
                return Lang.T("cheats.admin_no_event", "No such event: {0}", name);
            }
            Vector3 at = call.Origin;
            // Both coordinates must parse; with only x given, for example "event army 100", the
            // event starts at the caller's origin instead. A given point always gets height 0.
            if (AdminArgs.TryNumber(call.Args.Word(1), out float x)
                && AdminArgs.TryNumber(call.Args.Word(2), out float z))
            {
                at = new Vector3(x, 0f, z);
            }
            system.SetRandomEventByName(name, at);
            return Lang.T("cheats.admin_event", "Event started: {0}", name);
        }

        // Move the point a new player wakes up at, to where you stand or to a point you give.
        internal static string MoveSpawn(AdminCall call)
        {
            ZoneSystem system = ZoneSystem.instance;
            Vector3 to = call.Origin;
            string point = call.Args.Word(0);
            // TryPoint runs only when a word was given; with no word the caller's full position,
            // height included, is used.
            float x = 0f, z = 0f, y = 0f; bool hasY = false;
            if (point != null && !AdminRules.TryPoint(point, out x, out z, out y, out hasY))
            {
                return AdminPlayers.Usage("move_spawn");
            }
            if (point != null)
            {
                // For a point without height, y starts as the caller's height and is replaced by
                // the ground height when that lookup succeeds; otherwise the caller's height
                // stays.
                to = new Vector3(x, hasY ? y : to.y, z);
                if (!hasY && system.GetGroundHeight(to, out float ground))
                {
                    to.y = ground;
                }
            }
            string start = Game.instance.m_StartLocation;
            bool found = false;
            Vector2s from = default;
            // Takes the first location whose prefab name equals the game's start location name and
            // remembers its zone key.
            foreach (KeyValuePair<Vector2s, ZoneSystem.LocationInstance> pair in system.m_locationInstances)
            {
                if (pair.Value.m_location != null && pair.Value.m_location.m_prefab.IsValid
                    && pair.Value.m_location.m_prefab.name == start)
                {
                    from = pair.Key;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return Lang.T("cheats.admin_no_spawn", "This world has no start location.");
            }

            Vector2s zone = ZoneSystem.GetZone(to);
            // The start location's own zone also counts as taken, which is why the same-zone flag
            // goes to the rules alongside it.
            bool taken = system.m_locationInstances.ContainsKey(zone);
            var startLocation = system.m_locationInstances[from];
            // The rules weigh four facts: same zone as now, zone occupied, start already placed,
            // target zone already generated.
            switch (WorldCheatRules.MoveSpawn(zone == from, taken, startLocation.m_placed, system.IsZoneGenerated(zone)))
            {
                case WorldCheatRules.SpawnMove.Taken:
                    return Lang.T("cheats.admin_spawn_taken",
                        "Another location already holds that spot. Pick a spot a little farther away.");
                case WorldCheatRules.SpawnMove.StartNotBuilt:
                    return Lang.T("cheats.admin_spawn_not_built",
                        "The start location has not been built by the world yet, and that spot is already made. "
                        + "Visit the start first, or pick ground nobody has been to.");
                default:
                    break;
            }
            // The changed entry is written back under the new key two lines down.
            startLocation.m_position = to;
            // Removing before inserting matters when the zone is unchanged: the other order would
            // delete the freshly written entry.
            system.m_locationInstances.Remove(from);
            system.m_locationInstances[zone] = startLocation;
            // Location icons are sent again once the dictionary has changed.
            system.SendLocationIcons(0L);
            return Lang.T("cheats.admin_spawn_moved", "The spawn point is now at {0}.",
                AdminRules.Point(to.x, to.y, to.z));
        }

        // Random events on or off for the whole world.
        internal static string Events(AdminCall call)
        {
            ZoneSystem system = ZoneSystem.instance;
            if (system == null || !AdminRules.TrySwitch(call.Args.Word(0),
                WorldCheatRules.EventsOn(Game.m_eventRate), out bool on))
            {
                return AdminPlayers.Usage("events");
            }
            if (on)
            {
                system.RemoveGlobalKey(GlobalKeys.NoRandomEvents);
            }
            else
            {
                // Besides setting the key, the event running now is ended, so switching off takes
                // effect at once.
                system.SetGlobalKey(GlobalKeys.NoRandomEvents, 1000000f);
                if (RandEventSystem.instance != null)
                {
                    RandEventSystem.instance.ResetRandomEvent();
                }
            }
            return on
                ? Lang.T("cheats.admin_events_on", "Random events are on at the normal rate.")
                : Lang.T("cheats.admin_events_off", "Random events are off.");
        }

        // The map on or off for every player.
        internal static string NoMap(AdminCall call)
        {
            ZoneSystem system = ZoneSystem.instance;
            if (system == null || !AdminRules.TrySwitch(call.Args.Word(0),
                system.GetGlobalKey(GlobalKeys.NoMap), out bool off))
            {
                return AdminPlayers.Usage("nomap");
            }
            if (off)
            {
                system.SetGlobalKey(GlobalKeys.NoMap);
            }
            else
            {
                system.RemoveGlobalKey(GlobalKeys.NoMap);
            }
            return off
                ? Lang.T("cheats.admin_nomap_on", "The map is off for everyone.")
                : Lang.T("cheats.admin_nomap_off", "The map is on for everyone.");
        }

        // The events on offer, for the help text and the autocomplete.
        internal static List<string> EventNames()
        {
            // "stop" leads the list to match the word Event handles; without an event system only
            // "stop" is offered, and null events are skipped.
            List<string> names = new List<string> { "stop" };
            if (RandEventSystem.instance != null)
            {
                foreach (RandomEvent ev in RandEventSystem.instance.m_events)
                {
                    if (ev != null)
                    {
                        names.Add(ev.m_name);
                    }
                }
            }
            return names;
        }
    }
}
