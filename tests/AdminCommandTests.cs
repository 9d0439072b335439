/*
 * Runs the admin console commands of the Players, Player, Map and World groups through Host.Run,
 * which takes one or more command lines and returns the text the host would show, then checks that
 * text together with the game singletons the commands change. Ann is the host's local player, and
 * Bob is a second player whose position is listed as x 40, z -40, y 30. All tests share one host
 * world, so several set up or restore the health, wind, pins or map state they touch.
 */
using System.Threading;
using CyriBex.Cheats;
using CyriBex.Core;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>The admin commands of the Players, Player, Map and World groups, typed into the example host's console.</summary>
    public class AdminCommandTests
    {
        private static Player Ann => Player.m_localPlayer;
        /// <summary>
        /// Flat index of texel row 128, column 128 in the row-major explored array;
        /// ExploreAndHideTheMap relies on it lying inside a radius of 100 around the world origin,
        /// while index 0, a corner, lies outside it.
        /// </summary>
        private static int Center => 128 * Minimap.instance.m_textureSize + 128;

        [Fact]
        public void BroadcastAndMessageShowOnTheHostsScreen()
        {
            // Broadcast counts both players, so it reports 2, and a targeted message reports 1. A
            // message with a target but no text gets the usage line instead.
            string shown = Host.Run("broadcast side hello all", "message Ann center hi there", "message Nobody hi", "message Ann");
            Assert.Contains("hello all\nMessage sent to 2.", shown);
            Assert.Contains("hi there\nMessage sent to 1.", shown);
            Assert.Contains("No matching player.", shown);
            Assert.Contains("Usage: message", shown);
        }

        [Fact]
        public void PlayerListAndPositions()
        {
            // Positions print as x, z and then height, while Vector3 stores height second. The
            // pattern "b*" matches Bob despite the lower-case b.
            string shown = Host.Run("tp Ann 10,20,5", "playerlist", "pos", "pos b*");
            Assert.Contains("Ann / host (x 10, z 20, y 5)\nBob / 76561190000000002 (x 40, z -40, y 30)", shown);
            Assert.Contains("\nx 10, z 20, y 5\n", shown);
            Assert.Contains("Bob: x 40, z -40, y 30", shown);
        }

        [Fact]
        public void DamageAndHealTheHostsCharacter()
        {
            Ann.SetHealth(100f);
            // Worked case: 100 minus 25 leaves 75, and a negative amount heals, so 75 plus 10
            // gives 85. An amount of 0 is rejected with the usage line.
            Assert.Contains("Damaged 1 players.", Host.Run("dmg Ann 25"));
            Assert.Equal(75f, Ann.GetHealth());
            Assert.Contains("Healed 1 players.", Host.Run("dmg Ann -10"));
            Assert.Equal(85f, Ann.GetHealth());
            Assert.Contains("Usage: dmg", Host.Run("dmg Ann 0"));
            // Restores full health for later tests that use the same player.
            Ann.SetHealth(100f);
        }

        [Fact]
        public void TeleportToAPlayer()
        {
            Host.Run("tp Ann Bob fast");
            // Ann lands exactly on Bob's listed spot, with his height as the Vector3 y.
            Assert.Equal(new Vector3(40f, 30f, -40f), Ann.transform.position);
            Assert.Contains("No matching player.", Host.Run("tp Ann Nobody"));
        }

        [Fact]
        public void FindAnswersWithPinsOnTheMap()
        {
            Host.Run("goto 600,600,0", "spawn_object Coins");
            string shown = Host.Run("find Coins 1");
            Assert.Contains("Coins: x 600", shown);
            // The reply text carries no "@pin|" marker, yet a pin is still placed on the map.
            Assert.DoesNotContain("@pin|", shown);
            Minimap.PinData pin = Minimap.instance.m_pins.FindLast(p => p.m_name == "Coins");
            // The pin must be unsaved and within 5 units of the spawn point.
            Assert.True(pin != null && !pin.m_save && Vector3.Distance(pin.m_pos, new Vector3(600f, 0f, 600f)) < 5f);
        }

        [Fact]
        public void EventsStartStopAndSwitchOff()
        {
            RandEventSystem events = RandEventSystem.instance;
            Assert.Contains("Event started: army_boars", Host.Run("event army_boars 100 200"));
            Assert.Equal(("army_boars", new Vector3(100f, 0f, 200f)), (events.m_forcedEvent.m_name, events.m_forcedEvent.m_pos));
            // Event names are matched case-sensitively, so the capitalised name is refused.
            Assert.Contains("No such event: Army_boars", Host.Run("event Army_boars"));
            Host.Run("event stop");
            Assert.Null(events.m_forcedEvent);

            // "events 0" turns random events off through the global key and also ends the forced
            // event that was just started; a bare "events" then turns them back on.
            Host.Run("event army_boars", "events 0");
            Assert.True(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoRandomEvents));
            Assert.Null(events.m_forcedEvent);
            Assert.Contains("Random events are on", Host.Run("events"));
            Assert.False(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoRandomEvents));
        }

        [Fact]
        public void MoveSpawnRekeysTheStartLocation()
        {
            // The reply keeps the x, z, height order of the input, and height 7 becomes the stored
            // y.
            Assert.Contains("The spawn point is now at x 300, z 400, y 7.", Host.Run("move_spawn 300,400,7"));
            // The start location is looked up under the zone of the new point, so it has been
            // re-keyed there and not only moved.
            var start = ZoneSystem.instance.m_locationInstances[ZoneSystem.GetZone(new Vector3(300f, 0f, 400f))];
            Assert.Equal("StartTemple", start.m_location.m_prefabName);
            Assert.Equal(new Vector3(300f, 7f, 400f), start.m_position);
            Assert.Contains("Usage: move_spawn", Host.Run("move_spawn north"));
        }

        [Fact]
        public void GotoPointHeightLastAndPlayer()
        {
            Assert.Contains("Going to x 100, z 200,", Host.Run("goto 100,200"));
            // A single number sets only the height and keeps the x and z of the previous goto.
            Host.Run("goto 50");
            Assert.Equal(new Vector3(100f, 50f, 200f), Ann.transform.position);
            Host.Run("goto last");
            // Height 31 differs from the 50 just set, so "last" returns to the spot before the
            // height-only goto rather than repeating it.
            Assert.Equal(new Vector3(100f, 31f, 200f), Ann.transform.position);
            Host.Run("goto 7 8 9");
            // Space-separated numbers read as x, z, height: "7 8 9" becomes the Vector3 (7, 9, 8).
            Assert.Equal(new Vector3(7f, 9f, 8f), Ann.transform.position);
            Host.Run("goto bob");
            Assert.Equal(new Vector3(40f, 30f, -40f), Ann.transform.position);
            Assert.Contains("No matching player.", Host.Run("goto Nobody"));
        }

        [Fact]
        public void HudHidesAndFlips()
        {
            Assert.Contains("HUD hidden.", Host.Run("hud 0"));
            Assert.True(Hud.instance.m_userHidden);
            // A bare "hud" flips the hidden state, so here it shows the HUD again.
            Assert.Contains("HUD shown.", Host.Run("hud"));
            Assert.False(Hud.instance.m_userHidden);
        }

        [Fact]
        public void AddStatusSetsDurationAndLevel()
        {
            Assert.Contains("Status added: Rested", Host.Run("addstatus Rested 100 2"));
            StatusEffect status = Ann.GetSEMan().GetStatusEffect("Rested".GetStableHashCode());
            // The two trailing numbers become the effect's time to live and its level.
            Assert.Equal((100f, 2), (status.m_ttl, status.m_level));
            Assert.Contains("No such status effect: Nope", Host.Run("addstatus Nope"));
        }

        [Fact]
        public void InventoryActionsOnTheirTargets()
        {
            Inventory inventory = Ann.GetInventory();
            Host.Run("inventory clear");
            var wood = new ItemDrop.ItemData { m_stack = 3 };
            wood.m_shared.m_maxStackSize = 50;
            var axe = new ItemDrop.ItemData { m_durability = 10f, m_equipped = true };
            axe.m_shared.m_useDurability = true;
            axe.m_shared.m_maxQuality = 4;
            inventory.AddItem(wood);
            inventory.AddItem(axe);
            Ann.m_rightItem = axe;

            // Refill fills the wood to its max stack size of 50, and both items count as changed.
            Assert.Contains("Items changed: 2.", Host.Run("inventory refill"));
            Assert.Equal(50, wood.m_stack);
            // The "hand" target limits the repair to the equipped axe, so only one item changes.
            Assert.Contains("Items changed: 1.", Host.Run("inventory repair hand"));
            Assert.Equal(100f, axe.m_durability);
            Host.Run("inventory upgrade");
            // A plain upgrade raises each item to its own max quality: 4 for the axe, 1 for the
            // wood, which has no max set.
            Assert.Equal((4, 1), (axe.m_quality, wood.m_quality));
            Host.Run("inventory level worn 2");
            Assert.Equal((2, 150f), (axe.m_quality, axe.m_durability));
            Host.Run("inventory upgrade 3");
            // Adding 3 goes past the max quality: 2 + 3 = 5 for the axe and 1 + 3 = 4 for the
            // wood.
            Assert.Equal((5, 4), (axe.m_quality, wood.m_quality));
            Assert.Contains("Usage: inventory", Host.Run("inventory polish"));
            Host.Run("inventory clear");
            Assert.Empty(inventory.GetAllItems());
            // Clearing also unequips the axe and empties the right hand.
            Assert.True(!axe.m_equipped && Ann.GetRightItem() == null);
        }

        [Fact]
        public void PullAndCalmActWithinTheRadius()
        {
            // The spot is far from the other tests' spawns, so the 50-unit check below only sees
            // these two stones.
            Host.Run("goto 2000,2000,0", "spawn_object Stone amount=2 radius=5", "spawn_object Boar");
            Vector3 center = Ann.transform.position + Vector3.up;
            Assert.Contains("Pulled items: 2.", Host.Run("pull 15"));
            foreach (ItemDrop drop in ItemDrop.s_instances)
                if (Vector3.Distance(drop.transform.position, Ann.transform.position) < 50f)
                    Assert.True(Vector3.Distance(drop.transform.position, center) <= 0.5f);

            BaseAI boar = BaseAI.GetAllInstances().FindLast(ai => Vector3.Distance(ai.transform.position, center) < 15f);
            boar.SetAggravated(true, BaseAI.AggravatedReason.Damage);
            boar.SetAlerted(true);
            Assert.Contains("Calmed creatures: 1.", Host.Run("calm 15"));
            Assert.False(boar.IsAggravated() || boar.IsAlerted());
        }

        [Fact]
        public void EnvWindAndSeedAreReported()
        {
            EnvMan.instance.m_windDir = new Vector3(-1f, 0f, 0f);
            EnvMan.instance.m_windIntensity = 0.5f;
            string shown = Host.Run("env", "wind", "seed");
            // A wind direction of (-1, 0, 0) reads as -90 degrees, and strength prints with two
            // decimals.
            Assert.Contains("Weather: Clear\nWind: -90 degrees, strength 0.50.\nWorld seed: ExampleSeed", shown);
            EnvMan.instance.m_windDir = Vector3.forward;
        }

        [Fact]
        public void SearchIdListsOrLogs()
        {
            // The pattern matches case-insensitively, lists matches comma-separated, and then
            // gives their count.
            Assert.Contains("Wood, wood_wall\nFound: 2.", Host.Run("search_id wo*"));
            // With "log", the ids go to the log rather than the reply, and only their count is
            // shown.
            Assert.Contains("Wrote 18 ids to the log.", Host.Run("search_id * log"));
        }

        [Fact]
        public void WaitHoldsTheRestOfTheLine()
        {
            // Everything after "wait 200;" is held, so the seed is not in this reply.
            Assert.DoesNotContain("World seed", Host.Run("wait 200; seed"));
            Thread.Sleep(250);
            // An empty run after the delay returns the held output of the rest of the line.
            Assert.Contains("World seed", Host.Run(""));
        }

        [Fact]
        public void ExploreAndHideTheMap()
        {
            Minimap map = Minimap.instance;
            Host.Run("resetmap", "exploremap 0 0 100");
            Assert.True(map.m_explored[Center] && !map.m_explored[0]);
            // Resetmap with an area hides only that area and reports it.
            Assert.Contains("Map hidden.", Host.Run("resetmap 0 0 100"));
            Assert.False(map.m_explored[Center]);
            Host.Run("exploremap");
            Assert.True(map.m_explored[Center] && map.m_explored[0]);
            Host.Run("resetmap");
            Assert.DoesNotContain(true, map.m_explored);
            // Two numbers are neither a full area nor none, so exploremap prints its usage.
            Assert.Contains("Usage: exploremap", Host.Run("exploremap 0 0"));
        }

        [Fact]
        public void ResetPinsByTypeAndArea()
        {
            Minimap map = Minimap.instance;
            map.m_pins.Clear();
            map.AddPin(Vector3.zero, Minimap.PinType.Icon0, "near", true, false, 0L, default);
            map.AddPin(new Vector3(1000f, 0f, 1000f), Minimap.PinType.Icon1, "far", true, false, 0L, default);
            // This pin is added with save set to false, and it survives both resets below.
            map.AddPin(Vector3.zero, Minimap.PinType.Icon3, "found", false, false, 0L, default);
            // The only Icon1 pin lies about 1400 units from the origin, outside radius 100, so
            // none are removed.
            Assert.Contains("Pins removed: 0.", Host.Run("resetpins Icon1 0 0 100"));
            Assert.Contains("Pins removed: 1.", Host.Run("resetpins * 0 0 100"));
            // With no arguments, every remaining saved pin goes, which here is "far".
            Assert.Contains("Pins removed: 1.", Host.Run("resetpins"));
            Assert.Equal("found", Assert.Single(map.m_pins).m_name);
            map.m_pins.Clear();
        }

        [Fact]
        public void RadiusAndItemLevels()
        {
            AdminArgs args = new AdminArgs(new[] { "30", "radius=900" }, null);
            // A named radius= overrides the positional value and is capped at MaxRadius.
            Assert.Equal(AdminRules.MaxRadius, AdminRules.Radius(args, 0, 20f));
            Assert.Equal(30f, AdminRules.Radius(new AdminArgs(new[] { "30" }, null), 0, 20f));
            // A negative radius falls back to the default of 20, just as a missing one does.
            Assert.Equal(20f, AdminRules.Radius(new AdminArgs(new[] { "-4" }, null), 0, 20f));
            Assert.Equal(20f, AdminRules.Radius(new AdminArgs(new string[0], null), 0, 20f));

            // From the expected values: with the first flag alone, a level of 2 rises to the max
            // of 4, and a level of 5 above the max is kept.
            Assert.Equal(4, AdminRules.ItemLevel(true, false, 0, 2, 4));
            Assert.Equal(5, AdminRules.ItemLevel(true, false, 0, 5, 4));
            // With both flags, the third value is added past the max: 3 + 3 = 6. A sum below 1 is
            // raised to 1: 3 - 3 gives 1.
            Assert.Equal(6, AdminRules.ItemLevel(true, true, 3, 3, 4));
            Assert.Equal(3, AdminRules.ItemLevel(false, false, 0, 3, 4));
            Assert.Equal(1, AdminRules.ItemLevel(false, true, -3, 3, 4));
        }
    }
}
