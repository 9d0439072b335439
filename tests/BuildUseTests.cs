/*
 * Drives the example host through placement, the use key, the give and cheat-marks windows,
 * sleeping, the flags strip and the map. Each test runs a feature once with its setting off and
 * once with it on, and compares what the host prints or the state it leaves. Settings go back in
 * finally blocks because the settings are static and the config file keeps them. Items, pieces and
 * drops the test adds are then removed, so later tests find the world as before.
 */
using CyriBex.Core;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>Placement mode, the use, inventory and map keys, and the world's frame, each with the setting off and then on.</summary>
    public class BuildUseTests
    {
        private static Player Ann => Player.m_localPlayer;

        /// <summary>
        /// An empty Host.Run starts the host on first use and runs no frame. T must match the
        /// setting's stored type, for example float for build_range.
        /// </summary>
        private static void Set<T>(string id, T value)
        {
            Host.Run();
            var setting = (Setting<T>)Settings.Find(id);
            Assert.True(setting.TrySetLocal(value, out string reason), reason);
        }

        /// <summary>Puts Ann at the spot facing north.</summary>
        private static void At(float x, float z)
        {
            Host.Run();
            // Identity rotation faces +z, so a piece placed at reach r from (x, 0) lands at (x,
            // r).
            Ann.transform.position = new Vector3(x, 0f, z);
            Ann.transform.rotation = Quaternion.identity;
        }

        [Fact]
        public void PlacementIsRefusedAtALocationAndAgainstAPieceUntilTheSettingsLiftIt()
        {
            At(-26f, 16f);
            // The count comes before the 10 wood is added, so the closing check sees only this
            // test's gain and cost.
            int before = Ann.GetInventory().CountItems("$item_wood");
            Ann.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 10);
            try
            {
                // "build" selects the piece and Mouse0 tries to place it; this spot lies in a
                // no-build zone.
                Assert.Contains("$msg_invalidplacement NoBuildZone", Host.Run("build wood_wall", "key Mouse0"));
                Set("cheats.build_anywhere", true);
                Assert.Contains("$msg_placed wood_wall", Host.Run("key Mouse0"));
                // The first wall is cleared so that only the wall spawned 3 units ahead blocks the
                // next try, which gives MoreSpace instead.
                Host.Run("object remove radius=8");
                Assert.Contains("$msg_invalidplacement MoreSpace", Host.Run("spawn_object wood_wall pos=3", "key Mouse0"));
                Set("cheats.no_build_limits", true);
                // Two walls remain: the spawned one and the one placed once no_build_limits lifted
                // the space check.
                Assert.Contains("Objects: 2.", Host.Run("key Mouse0", "object info radius=8"));
                // 10 added minus two paid placements gives +6, so each placement here costs 2
                // wood; the spawned wall costs nothing.
                Assert.Equal(before + 6, Ann.GetInventory().CountItems("$item_wood"));
            }
            finally { Set("cheats.build_anywhere", false); Set("cheats.no_build_limits", false); Host.Run("build", "object remove radius=8"); }
            Ann.GetInventory().RemoveItem("$item_wood", 6);
        }

        [Fact]
        public void ReachFollowsBuildRangeAndAPlacedPieceIsUnbreakable()
        {
            At(26f, 0f);
            // Free placement keeps the inventory out of this test.
            Ann.m_noPlacementCost = true;
            Set("cheats.unbreakable_builds", true);
            Set("cheats.build_range", 20f);
            string placed;
            try { placed = Host.Run("build wood_wall", "key Mouse0", "object info radius=1 from=26,20"); }
            finally { Set("cheats.unbreakable_builds", false); Set("cheats.build_range", 5f); }
            // With reach 20 from (26, 0) facing north, the wall lands at z 20 and carries the
            // unbreakable health.
            Assert.Contains("wood_wall: x 26, z 20, y 0, health 1000000000000000000000000000000", placed);
            // The trailing newline requires health to be exactly 100 rather than the start of a
            // longer number; reach 5 puts this wall at z 5.
            Assert.Contains("wood_wall: x 26, z 5, y 0, health 100\n", Host.Run("", "key Mouse0", "build", "object info radius=1 from=26,5"));
            Ann.m_noPlacementCost = false;
            Host.Run("object remove radius=1 from=26,20", "object remove radius=1 from=26,5");
        }

        [Fact]
        public void UseKeyPicksUpAStackMultiplied()
        {
            At(26f, 0f);
            int before = Ann.GetInventory().CountItems("$item_wood");
            // The first pickup runs with loot off and the second with it on, so one stack gives 1
            // + 3 = 4.
            Host.Run("spawn_object Wood pos=2", "key E");
            Set("cheats.loot", true); Set("cheats.loot_amount", 3f);
            try { Host.Run("spawn_object Wood pos=2", "key E"); }
            finally { Set("cheats.loot", false); Set("cheats.loot_amount", 2f); }
            Assert.Equal(before + 4, Ann.GetInventory().CountItems("$item_wood"));
            Ann.GetInventory().RemoveItem("$item_wood", 4);
        }

        [Fact]
        public void GiveDropsWhatAFullInventoryRefuses()
        {
            int drops = ItemDrop.s_instances.Count;
            // The second Give of 1000 wood cannot all fit, so part of it must be dropped on the
            // ground.
            string shown = Host.Run("key F6", "type Wo", "click Wood", "click <1>", "type 1000", "click Give", "click Give", "screen", "click Close");
            Assert.Matches(@"Given: \d+\. Dropped: [1-9]\d*\.", shown);
            Assert.True(ItemDrop.s_instances.Count > drops);
            // New drops are taken from the end of s_instances, which relies on each new drop being
            // appended after the earlier count.
            foreach (ItemDrop drop in ItemDrop.s_instances.GetRange(drops, ItemDrop.s_instances.Count - drops)) ZNetScene.instance.Destroy(drop.gameObject);
            Ann.GetInventory().RemoveItem("$item_wood", Ann.GetInventory().CountItems("$item_wood"));
        }

        [Fact]
        public void TheWardedChestOpensOnlyWithWardOverride()
        {
            // This spot faces a chest under a ward the player does not own.
            At(20f, -19f);
            Assert.Contains("$piece_noaccess", Host.Run("key E"));
            Assert.False(InventoryGui.IsVisible());
            Set("cheats.ward_override", true);
            try { Host.Run("key E"); }
            finally { Set("cheats.ward_override", false); }
            Assert.True(InventoryGui.IsVisible() && InventoryGui.instance.m_currentContainer != null);
            // Tab closes the container window again, so later key presses do not go to it.
            Host.Run("key Tab");
            Assert.False(InventoryGui.IsVisible());
        }

        [Fact]
        public void CheatMarksPassClearsTheMarkedStackInAChest()
        {
            // These unmarked settings are switched off so that only the world pass acts.
            Set("unmarked.report_only", false);
            Set("unmarked.carried", false);
            Container chest = Object.FindObjectsOfType<Container>()[0];
            Host.Run("key F6", "click Cheat marks");
            // The first click clears the one marked chest stack and reports it; a later click
            // finds nothing.
            string shown = Host.Run("click Clear marks on world objects", "click Clear marks on world objects", "click Clear marks on world objects", "click Close");
            Set("unmarked.world", false);
            Assert.Matches(@"Cheat marks: 1 items, \d+ objects\.", shown);
            Assert.Contains("No cheat marks found.", shown);
            // The mark is put back and saved so the chest fixture stays the same for other runs.
            chest.GetInventory().GetAllItems()[0].m_cheated = true;
            chest.Save();
        }

        [Fact]
        public void SleepingReleasesAFixedHour()
        {
            Set("cheats.world_controls", true);
            try
            {
                Host.Run("key F6", "click World", "click Apply now", "click Close");
                // Apply now fixes the hour at midday, a day fraction of 0.5.
                Assert.Equal(0.5f, EnvMan.instance.m_smoothDayFraction, 3);
                At(8f, -22f);
                // Two empty frames follow the use key on the bed so the sleep can start and then
                // end.
                Assert.Contains("$msg_sleeping", Host.Run("key E", "", ""));
                // After sleeping, the fixed hour is released and the fraction follows the clock
                // over a 1200-second day, for example 0.5 at 1800 seconds.
                Assert.Equal(ZNet.instance.GetTimeSeconds() % 1200 / 1200, EnvMan.instance.m_smoothDayFraction, 2);
                Assert.False(Ann.m_sleeping);
            }
            finally { Set("cheats.world_controls", false); }
        }

        [Fact]
        public void TheFlagsStripMovesWithTheInventory()
        {
            Set("cheats.loot", true); Set("cheats.flags_tab", true);
            // Finds the strip by its object name and reads its anchored height.
            float Top() => ((RectTransform)System.Array.Find(Object.FindObjectsOfType<Transform>(), t => t.name == "CyriBex.FlagsTab")).anchoredPosition.y;
            try
            {
                // Empty frames let the strip lay out before it is measured.
                Host.Run("", "");
                float alone = Top();
                Host.Run("key Tab", "");
                // With the inventory open the strip sits more than 300 units lower, and after
                // closing it returns exactly.
                Assert.True(Top() < alone - 300f);
                Host.Run("key Tab", "");
                Assert.Equal(alone, Top());
            }
            finally { Set("cheats.flags_tab", false); Set("cheats.loot", false); }
        }

        [Fact]
        public void NoMapHidesTheMapAndRevealShowsItWhole()
        {
            Host.Run();
            Minimap map = Minimap.instance;
            int fog = Shader.PropertyToID("_FogTex");
            Set("cheats.map_reveal", true);
            try
            {
                // With nomap set, M does not open the map and the large map keeps the real fog
                // texture.
                Host.Run("nomap 1", "key M");
                Assert.False(Minimap.IsOpen());
                Assert.Same(map.m_fogTexture, map.m_mapLargeShader.GetTexture(fog));
                Host.Run("nomap 0", "key M");
                Assert.True(Minimap.IsOpen());
                // While the map is open with reveal on, the large map shows a texture other than
                // the fog.
                Assert.NotSame(map.m_fogTexture, map.m_mapLargeShader.GetTexture(fog));
            }
            finally { Set("cheats.map_reveal", false); Host.Run("key M"); }
            Assert.Same(map.m_fogTexture, map.m_mapLargeShader.GetTexture(fog));
        }
    }
}
