/*
 * Registers every admin command with AdminCommands.Add: its name, one of six group constants,
 * usage text, an AdminSide and a handler, plus optional extra arguments (a name source or null,
 * and a list of bare keys). GroupLabel turns a group constant into a localized label. Init first
 * sets the ServerRunsCommands delegate, then registers the commands, then adds a Ledger entry that
 * resets the shared state of AdminSelf, AdminUndo and AdminObjects.
 */
using System.Collections.Generic;
using CyriBex.Core;

namespace CyriBex.Cheats
{

/// <summary>
/// Group constants are plain strings shared between registration and GroupLabel, so a group is
/// identified by its exact text.
/// </summary>
internal static class AdminTable
{
    internal const string Players = "Players",
        Self = "Player",
        Map = "Map",
        World = "World",
        Objects = "Objects",
        Building = "Building";

    internal static string GroupLabel(string group)
    {
        // Matching is exact and case-sensitive; any string that matches no case, and null too,
        // falls to the default and gets the Building label.
        switch (group)
        {
            case Players: return Lang.T("cheats.admin_group_players", Players);
            case Self: return Lang.T("cheats.admin_group_player", Self);
            case Map: return Lang.T("cheats.admin_group_map", Map);
            case World: return Lang.T("cheats.admin_group_world", World);
            case Objects: return Lang.T("cheats.admin_group_objects", Objects);
            default: return Lang.T("cheats.admin_group_building", Building);
        }
    }

    internal static void Init()
    {
        // Stored as a lambda, so the module presence check runs each time the delegate is invoked,
        // not once during Init.
        AdminCommands.ServerRunsCommands = () => ModuleSetParity.ServerModule("cheats") == CyriBex.Core.ModulePresence.Server;

        // Argument order is name, group, usage text, where the command runs, then the handler that
        // produces its result.
        AdminCommands.Add("broadcast", Players, "[center/side] [message]", AdminSide.Server, AdminPlayers.Broadcast);
        // Commands that take players pass AdminPlayers.Names as an extra argument after the
        // handler.
        AdminCommands.Add("message", Players, "[players] [center/side] [message]", AdminSide.Server,
            AdminPlayers.Message, AdminPlayers.Names);
        AdminCommands.Add("playerlist", Players, "", AdminSide.Server, AdminPlayers.List);
        AdminCommands.Add("pos", Players, "[player]", AdminSide.Server, AdminPlayers.Position, AdminPlayers.Names);
        AdminCommands.Add("dmg", Players, "[players] [amount]", AdminSide.Server, AdminPlayers.Damage, AdminPlayers.Names);
        AdminCommands.Add("tp", Players, "[players] [x,z,y or player] [fast]", AdminSide.Server,
            AdminPlayers.Teleport, AdminPlayers.Names);
        // goto is listed under the Self group but runs with AdminSide.ClientLocal, unlike the
        // Players group, which uses AdminSide.Server.
        AdminCommands.Add("goto", Self, "[x,z,y or height or last or player]", AdminSide.ClientLocal,
            AdminSelf.Goto);
        AdminCommands.Add("hud", Self, "[0/1]", AdminSide.ClientLocal, AdminSelf.Hud);
        AdminCommands.Add("addstatus", Self, "[name] [duration] [intensity]", AdminSide.ClientLocal,
            AdminSelf.AddStatus);
        AdminCommands.Add("inventory", Self, "[clear/refill/repair/upgrade/level] [hand/worn/all] [amount]",
            AdminSide.ClientLocal, AdminSelf.Inventory);
        AdminCommands.Add("pull", Self, "[radius]", AdminSide.ClientLocal, AdminSelf.Pull);
        AdminCommands.Add("calm", Self, "[radius]", AdminSide.ClientLocal, AdminSelf.Calm);
        AdminCommands.Add("env", Self, "", AdminSide.ClientLocal, AdminSelf.Env);
        AdminCommands.Add("wind", Self, "", AdminSide.ClientLocal, AdminSelf.Wind);
        AdminCommands.Add("seed", Self, "", AdminSide.ClientLocal, AdminSelf.Seed);
        AdminCommands.Add("search_id", Self, "[term] [log]", AdminSide.ClientLocal, AdminSelf.SearchId);
        // The handler ignores its call and returns an empty string, so wait does no work in its
        // handler.
        AdminCommands.Add("wait", Self, "[milliseconds]", AdminSide.ClientLocal, call => "");
        AdminCommands.Add("exploremap", Map, "[x] [z] [radius]", AdminSide.ClientLocal, AdminMap.Explore);
        AdminCommands.Add("resetmap", Map, "[x] [z] [radius]", AdminSide.ClientLocal, AdminMap.Hide);
        AdminCommands.Add("resetpins", Map, "[types] [x] [z] [radius]", AdminSide.ClientLocal, AdminMap.ResetPins);
        // Add returns the registration, and here its Received member is set to
        // AdminMap.FindReceived.
        AdminCommands.Add("find", Map, "[id] [limit] [x] [z]", AdminSide.Server, AdminMap.Find).Received = AdminMap.FindReceived;
        AdminCommands.Add("event", World, "[name or stop] [x] [z]", AdminSide.Server, AdminWorld.Event, AdminWorld.EventNames);
        AdminCommands.Add("events", World, "[0/1]", AdminSide.Server, AdminWorld.Events);
        AdminCommands.Add("nomap", World, "[0/1]", AdminSide.Server, AdminWorld.NoMap);
        AdminCommands.Add("move_spawn", World, "[x,z,y]", AdminSide.Server, AdminWorld.MoveSpawn);
        AdminCommands.Add("repair", Objects, "[radius]", AdminSide.ClientLocal, AdminSelf.Repair);
        // null fills the extra-argument slot before the bare key list, which object takes from
        // AdminObjects.BareKeys.
        AdminCommands.Add("object", Objects, "[info] [copy] [remove] [connect] [move=forward,right,up] [rotate=yaw,roll,pitch or reset] [mirror] [scale=] [health=] [fuel=] [level=] [stars=] [wild] [sleep] [respawn] [status=name,seconds] [creator=] [ammo=] [ammoType=] [prefab=] [baby] [chest=] [helmet=] [legs=] [shoulders=] [utility=] [left_hand=] [right_hand=] [visual=item,variant] [origin=player/object/world] [radius= or rect=] [angle=] [height=] [from=x,z,y] [id=] [ignore=] [type=] [filter=type,key,value] [match=entry] [unmatch=entry] [chance=]",
            AdminSide.ClientLocal, AdminObjects.Object, null, AdminObjects.BareKeys);
        AdminCommands.Add("data", Objects, "[print] [set=type,key,value] [remove=key,key] [keep=key,key] [clear] [save=entry] [load=entry] [merge=entry] [dump=entry] [radius= or rect=] [id=] [ignore=] [type=] [filter=type,key,value] [match=entry] [unmatch=entry]",
            AdminSide.ClientLocal, AdminData.Data, null, AdminData.BareKeys);
        // The inline array names the usage words that appear without "=", here only baby.
        AdminCommands.Add("spawn_object", Objects, "[id] [amount=] [radius= or rect=] [pos=forward,right,up] [rot=yaw,roll,pitch] [scale=] [level=] [stars=] [tame=] [hunt=] [health=] [durability=] [variant=] [name=] [ammo=] [ammoType=] [baby] [chest=] [helmet=] [legs=] [shoulders=] [utility=] [left_hand=] [right_hand=] [visual=item,variant] [to=forward,right,up] [from=x,z,y] [refPlayer=name] [refRot=degrees]",
            AdminSide.ClientLocal, AdminSpawn.Object, AdminSpawn.Ids, new[] { "baby" });
        AdminCommands.Add("spawn_location", Objects, "[id] [seed=] [dungeonSeed=] [pos=forward,right,up] [rot=degrees] [center] [from=x,z,y]",
            AdminSide.ClientLocal, AdminSpawn.Location, AdminSpawn.Locations, new[] { "center" });
        AdminCommands.Add("spawn_room", Objects, "[id] [empty] [pos=forward,right,up] [rot=degrees] [from=x,z,y]",
            AdminSide.ClientLocal, AdminSpawn.Room, AdminSpawn.Rooms, new[] { "empty" });
        AdminCommands.Add("spawn_vegetation", Objects, "[id=] [ignore=] [radius= or rect=] [angle=] [seed=number or world] [density=] [from=x,z,y]",
            AdminSide.ClientLocal, AdminSpawn.Vegetation);
        AdminCommands.Add("copy", Building, "[connect] [radius= or rect=] [id=] [ignore=] [type=]",
            AdminSide.ClientLocal, AdminObjects.Copy, null, AdminObjects.BareKeys);
        AdminCommands.Add("paste", Building,
            "[pos=forward,right,up] [rot=degrees] [scale=] [amount=] [to=forward,right,up or auto] [grid=meters] [cost] [from=x,z,y]",
            AdminSide.ClientLocal, AdminObjects.Paste, null, new[] { "cost" });
        // The bare keys come from TerrainRules.BareKeys, which matches the terrain usage words
        // written without a value, such as level, reset and slope.
        AdminCommands.Add("terrain", World, "[level or level=y] [raise=] [lower=] [delta=] [min=] [max=] [within=min-max] [smooth=0-1] [paint=dirt/cultivated/paved/grass/snow/bare or dirt,cultivated,paved,vegetation] [reset] [altitude] [slope or slope=meters,angle] [to=x,z,y] [step=forward,right,up] [path] [arc] [curve] [point=x,z,y] [blockcheck or blockcheck=inverse] [radius= or rect=] [angle=] [from=x,z,y] [offset=forward,right,up] [chance=]",
            AdminSide.ClientLocal, AdminTerrain.Terrain, null, TerrainRules.BareKeys);
        AdminCommands.Add("undo", Building, "", AdminSide.ClientLocal, AdminUndo.Undo);
        AdminCommands.Add("redo", Building, "", AdminSide.ClientLocal, AdminUndo.Redo);

        // The reset lambda calls the three Reset methods in this order each time the ledger entry
        // runs it.
        Ledger.Add("cheats admin state", () =>
        {
            AdminSelf.Reset();
            AdminUndo.Reset();
            AdminObjects.Reset();
        });
    }
}
}
