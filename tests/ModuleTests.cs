/*
 * Tests the cheat modules in two ways: through the example host's keys and F6 window, and through
 * their static rule classes with literal inputs. Host tests first call Set, which starts the host
 * and edits the setting as the settings window does, then restore it in finally because the config
 * file keeps the value. Tests that spawn things move Ann to a far corner first, so only what the
 * test spawned is near her, then move her home.
 */
using System;
using System.Collections.Generic;
using CyriBex.Cheats;
using CyriBex.Core;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    public class ModuleTests
    {
        /// <summary>Sets cheats.id as the settings window does; the config file keeps it, so tests put it back.</summary>
        internal static void Set<T>(string id, T value)
        {
            Host.Run();
            var setting = (Setting<T>)Settings.Find("cheats." + id);
            Assert.True(setting.TrySetLocal(value, out string reason), reason);
        }

        /// <summary>
        /// Reading Ann first runs an empty frame, which starts the host if needed.
        /// </summary>
        private static Player Ann { get { Host.Run(); return Player.m_localPlayer; } }

        /// <summary>
        /// Instantiates the prefab directly, bypassing the host's spawn command and any collider
        /// the command might add.
        /// </summary>
        private static GameObject Spawn(string prefab, Vector3 at)
        {
            GameObject source = ZNetScene.instance.GetPrefab(prefab);
            return UnityEngine.Object.Instantiate(source, at, Quaternion.identity);
        }

        [Fact]
        public void WorldControlsFixTheHourFromTheWindow()
        {
            Set("world_controls", true);
            try
            {
                string applied = Host.Run("key F6", "click World", "click Apply now", "click Close");
                Assert.Contains("World change applied.", applied);
                Assert.Equal(0.5f, EnvMan.instance.m_smoothDayFraction, 3);
                // Back to natural releases the fixed hour, so the fraction follows the clock again
                // over a 1200-second day.
                Host.Run("key F6", "click World", "click Back to natural", "click Close");
                Assert.Equal(ZNet.instance.GetTimeSeconds() % 1200 / 1200, EnvMan.instance.m_smoothDayFraction, 2);
            }
            finally { Set("world_controls", false); }
        }

        [Fact]
        public void BlockedWorldKeysAreNotSet()
        {
            Host.Run();
            // Reaches the block list through the plugin's config, as the config file would set it.
            var config = UnityEngine.Object.FindObjectsOfType<CheatsPlugin>()[0].Config;
            Assert.True(config.TryGetEntry("Settings", "blocked_world_keys", out BepInEx.Configuration.ConfigEntry<string> blocked));
            blocked.Value = "nomap";
            // The set runs while "nomap" is listed; the list is cleared before the key is checked,
            // so the result shows that the earlier set had no effect.
            try { ZoneSystem.instance.SetGlobalKey(GlobalKeys.NoMap); }
            finally { blocked.Value = ""; }
            Assert.False(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap));
        }

        [Fact]
        public void FlagsTabShowsActiveCheats()
        {
            Host.Run();
            // Loot at its default amount of 2 shows as "Loot x2".
            Set("flags_tab", true); Set("loot", true); Set("unlimited_ammo", true);
            string screen;
            try { screen = Host.Run("", "screen"); }
            finally { Set("flags_tab", false); Set("loot", false); Set("unlimited_ammo", false); }
            Assert.Contains("Loot x2", screen);
            Assert.Contains("Unlimited ammo", screen);
        }

        [Fact]
        public void CreatureControlsTameAndKillNearby()
        {
            Player ann = Ann;
            Vector3 home = ann.transform.position;
            // A far corner keeps the creatures there apart from those near home.
            ann.transform.position = new Vector3(3000f, 0f, -3000f);
            Set("creature_controls", true);
            string shown;
            try { shown = Host.Run("spawn_object Boar", "spawn_object Greydwarf", "key F6", "click Creatures", "click Tame nearby", "click Kill enemies", "screen", "click Close"); }
            finally { Set("creature_controls", false); ann.transform.position = home; }
            Assert.Contains("$enemy_boar $hud_tamedone", shown);
            Assert.Contains("Killed: 1.", shown);
            // Of the boar and the greydwarf, only the boar is left near, and it is tamed, so the
            // kill took the greydwarf and spared the tame.
            var near = Character.GetAllCharacters().FindAll(c => c.transform.position.z < -2000f);
            Character boar = Assert.Single(near);
            Assert.True(boar.m_name == "$enemy_boar" && boar.IsTamed());
            ZNetScene.instance.Destroy(boar.gameObject);
        }

        [Fact]
        public void DeleteKeyRemovesTheAimedPieceButKeepsGraves()
        {
            Player ann = Ann;
            Vector3 home = ann.transform.position;
            ann.transform.position = new Vector3(3000f, 0f, 3000f);
            // The spot follows Ann's facing, whatever it is, so the aim meets the wall.
            Vector3 ahead = ann.transform.position + ann.transform.forward * 3f;
            GameObject wall = Spawn("wood_wall", ahead);
            // A collider lets the aim hit the spawned wall.
            wall.AddComponent<Collider>();
            Set("delete_tool", true);
            string deleted, kept;
            try
            {
                deleted = Host.Run("key Delete");
                GameObject grave = Spawn("wood_wall", ahead);
                // The TombStone marks this wall as a grave, which the delete key must keep.
                grave.AddComponent<Collider>(); grave.AddComponent<TombStone>();
                kept = Host.Run("key Delete");
                Assert.True(grave != null);
                ZNetScene.instance.Destroy(grave);
            }
            finally { Set("delete_tool", false); ann.transform.position = home; }
            Assert.Contains("Deleted:", deleted);
            Assert.True(wall == null);
            Assert.Contains("This cannot be deleted.", kept);
        }

        [Fact]
        public void DropRemovalCountsAndRemovesNearbyDrops()
        {
            Player ann = Ann;
            Vector3 home = ann.transform.position;
            ann.transform.position = new Vector3(-3000f, 0f, 3000f);
            Set("drop_removal", true);
            string shown;
            // The button label carries the counted number, so "Remove drops (2)" matches only
            // after a count of two.
            try { shown = Host.Run("spawn_object Stone amount=2", "key F6", "click Map & Building", "click Count nearby drops", "screen", "click Remove drops (2)", "screen", "click Close"); }
            finally { Set("drop_removal", false); ann.transform.position = home; }
            Assert.Contains("Nearby drops: 2.", shown);
            Assert.Contains("Removed ground items: 2.", shown);
            Assert.DoesNotContain(ItemDrop.s_instances, d => d.transform.position.x < -2000f);
        }

        [Fact]
        public void LootRules()
        {
            // The never list "Coins" is parsed once and passed to each check.
            var never = Cheats.LootRules.ParseNever("Coins");
            Assert.True(Cheats.LootRules.NeverMultiply("Wishbone", false, never));
            // The trophy is kept from multiplying only when the second argument is true.
            Assert.True(Cheats.LootRules.NeverMultiply("TrophyEikthyr", true, never));
            Assert.False(Cheats.LootRules.NeverMultiply("TrophyEikthyr", false, never));
            Assert.True(Cheats.LootRules.NeverMultiply("Fish12", false, never));
            // Fish12 is refused while FishingRod is not, so a name that merely starts with "Fish"
            // is not enough.
            Assert.False(Cheats.LootRules.NeverMultiply("FishingRod", false, never));
            Assert.True(Cheats.LootRules.NeverMultiply("MW_Gem_Red", false, never));
            // Taken keeps all 10 when the third argument is true, else takes away 3 to leave 7,
            // and goes no lower than 0 when 12 exceeds 10.
            Assert.Equal((10, 7, 0), (Cheats.LootRules.Taken(10, 3, true), Cheats.LootRules.Taken(10, 3, false), Cheats.LootRules.Taken(10, 12, false)));
            // Extra is the amount times one less than the multiplier: 5 × (3 − 1) = 10, and a
            // multiplier of 1 adds nothing.
            Assert.Equal((10, 0), (Cheats.LootRules.Extra(5, 3), Cheats.LootRules.Extra(5, 1)));
        }

        [Fact]
        public void VeinMiningRules()
        {
            Assert.True(Cheats.VeinMiningRules.CanStart(true, true, true, 1f, 1f, 1f));
            Assert.False(Cheats.VeinMiningRules.CanStart(true, true, false, 1f, 1f, 1f));
            Assert.True(Cheats.VeinMiningRules.Accepted(50f, 40f, 10f));
            // Accepted holds while the second and third values together reach no more than the
            // first: 40 + 10 = 50 passes, 40.5 + 10 = 50.5 fails.
            Assert.False(Cheats.VeinMiningRules.Accepted(50f, 40.5f, 10f));
            Assert.Equal((8, 2), (Cheats.VeinMiningRules.BatchSize(8, true), Cheats.VeinMiningRules.BatchSize(8, false)));
            var normal = HitData.DamageModifier.Normal; var immune = HitData.DamageModifier.Immune;
            // A deposit counts only with the first flag off, the second on, the first modifier not
            // immune and the second immune.
            Assert.True(Cheats.VeinMiningRules.MineableDeposit(false, true, normal, immune));
            Assert.False(Cheats.VeinMiningRules.MineableDeposit(false, true, normal, normal));
            Assert.False(Cheats.VeinMiningRules.MineableDeposit(true, true, normal, immune));
            Assert.False(Cheats.VeinMiningRules.MineableDeposit(false, true, immune, normal));
            Assert.True(Cheats.VeinMiningRules.MineableSolid(false, true, true, false, normal, normal, normal));
            Assert.False(Cheats.VeinMiningRules.MineableSolid(false, false, true, false, normal, normal, normal));
            Assert.False(Cheats.VeinMiningRules.MineableSolid(false, true, false, false, normal, immune, normal));
            Assert.True(Cheats.VeinMiningRules.IsSuccessor(false, true, true, 0.0001f, 0.5f));
            Assert.False(Cheats.VeinMiningRules.IsSuccessor(true, true, true, 0f, 0f));
            // 100 − 30 = 70 plus 0.001, while equal values give exactly 0 without that addition.
            Assert.Equal(70.001f, Cheats.VeinMiningRules.SolidBonus(100f, 30f), 4);
            Assert.Equal(0f, Cheats.VeinMiningRules.SolidBonus(30f, 30f));
        }

        [Fact]
        public void BoatWindAndBuildCheatRules()
        {
            Assert.True(BoatWindRules.Applies(true, 5L, 5L));
            // Matching zero ids do not count; the two ids must be equal and nonzero.
            Assert.False(BoatWindRules.Applies(true, 0L, 0L));
            Assert.False(BoatWindRules.Applies(true, 5L, 6L));
            // With the cheat on, reach is clamped between 5 and 50; with it off, it stays 5
            // whatever the setting, and NaN also gives 5.
            Assert.Equal((50f, 5f, 5f, 20f), (BuildCheatRules.Reach(80f, true), BuildCheatRules.Reach(3f, true), BuildCheatRules.Reach(20f, false), BuildCheatRules.Reach(20f, true)));
            Assert.Equal(5f, BuildCheatRules.Reach(float.NaN, true));
            // Only location refusals such as NoBuildZone fall under build_anywhere; MoreSpace
            // belongs to no_build_limits.
            Assert.True(BuildCheatRules.LocationRestriction((int)Player.PlacementStatus.NoBuildZone));
            Assert.False(BuildCheatRules.LocationRestriction((int)Player.PlacementStatus.MoreSpace));
        }

        [Fact]
        public void CreatureSafeAndDestroyRules()
        {
            Assert.True(CreatureCheatRules.Eligible(false, false, false, false));
            Assert.False(CreatureCheatRules.Eligible(false, false, false, true));
            Assert.True(CreatureCheatRules.CanKill(true, true, false));
            Assert.False(CreatureCheatRules.CanKill(true, true, true));
            Assert.False(CreatureCheatRules.CanKill(false, true, false));
            Assert.True(SafeRules.Covers(SafeAction.Sprint | SafeAction.Jump, SafeAction.Jump, false, false, false));
            Assert.False(SafeRules.Covers(SafeAction.Sprint, SafeAction.Jump, false, false, false));
            Assert.False(SafeRules.Covers(SafeAction.Sprint, SafeAction.Sprint, true, false, false));
            Assert.False(SafeRules.Covers(SafeAction.Sprint, SafeAction.Sprint, false, false, true));
            Assert.True(SafeRules.Within(25f, 5f));
            Assert.True(SafeRules.MoveActionDefaults(false, new[] { false, false }));
            Assert.False(SafeRules.MoveActionDefaults(false, new[] { false, true }));
            Assert.False(SafeRules.RegenCovered(SafeAction.Sprint, false, true, false, false));
            Assert.True(SafeRules.ExtraRegen(true, 50f, 100f, 0f));
            Assert.False(SafeRules.ExtraRegen(false, 50f, 100f, 0f));
            Assert.Equal(DeleteAim.Kept, DestroyRules.Aim(true, true, false, false, false));
            Assert.Equal(DeleteAim.Nothing, DestroyRules.Aim(false, false, false, false, false));
            Assert.False(DestroyRules.InReach(6f, 5f, 1f));
            Assert.False(DestroyRules.LooseDrop(true, false, false, true, false, 1f));
            Assert.False(DestroyRules.GroundItem(true, false, false, 30.5f));
        }

        [Fact]
        public void WorldCheatRules()
        {
            // The list is split on commas and trimmed, names compare without case, and only the
            // first word of the key counts.
            Assert.True(Cheats.WorldCheatRules.Blocked(" alpha , nomap", "NoMap 5"));
            // Names must match whole, so "alpha" does not block "alphabet"; an empty list blocks
            // nothing.
            Assert.False(Cheats.WorldCheatRules.Blocked("alpha", "alphabet"));
            Assert.False(Cheats.WorldCheatRules.Blocked("", "alpha"));
            // -1 is a valid hour, while 24 is out of range.
            Assert.True(Cheats.WorldCheatRules.TryHour("-1", out int hour) && hour == -1);
            Assert.False(Cheats.WorldCheatRules.TryHour("24", out _));
            // A fraction of 0.75 counts as both afternoon and night, and 0.5 is not night.
            Assert.True(Cheats.WorldCheatRules.IsAfternoon(0.75f) && Cheats.WorldCheatRules.IsNight(0.75f));
            Assert.False(Cheats.WorldCheatRules.IsNight(0.5f));
            Assert.False(Cheats.WorldCheatRules.EventsOn(Cheats.WorldCheatRules.EventsOffRate));
            Assert.Equal(Cheats.WorldCheatRules.SpawnMove.Taken, Cheats.WorldCheatRules.MoveSpawn(false, true, true, true));
            Assert.Equal(Cheats.WorldCheatRules.SpawnMove.StartNotBuilt, Cheats.WorldCheatRules.MoveSpawn(false, false, false, true));
            // A request of 97 characters is too long.
            Assert.False(Cheats.WorldCheatRules.ValidRequest(new string('x', 97)));
        }

        [Fact]
        public void FlagMapRevealAndFlagPlaceRules()
        {
            // Labels come in a fixed order, and the loot label carries the multiplier, here 3.
            Assert.Equal(new[] { "WIND", "SAFE STAMINA", "FREE JUMP", "ENCUMBERED", "LOOT X3", "DEVCOMMANDS" },
                FlagRules.Current(true, true, false, false, false, false, true, true, SafeAction.Jump, true, true, 3));
            Assert.Equal(new[] { "DEVCOMMANDS" }, FlagRules.Current(false, true, true, false, false, false, true, true, SafeAction.Jump, true, true, 3));
            Assert.DoesNotContain("ENCUMBERED", FlagRules.Current(true, false, false, false, false, false, false, true, SafeAction.None, true, false, 2));
            Assert.Equal(("Loot x3", "loot", "stamina"), (FlagRules.Label("LOOT X3"), FlagRules.Glyph("LOOT X3"), FlagRules.Glyph("ENCUMBERED")));
            // DisplayFog returns the second texture while revealing and the first otherwise.
            Assert.Equal(("clear", "fog"), (MapRevealRules.DisplayFog(true, "fog", "clear"), MapRevealRules.DisplayFog(false, "fog", "clear")));
            Assert.True(FlagPlaceRules.PlaceUnderCompass(50f, 30f, 20f, 20f, new[] { 0f, 20f, 100f, 60f }, 1, 100f, 200f, 0f, out float x, out float y));
            Assert.Equal((40f, 68f), (x, y));
            // The same layout fails once the last argument is 80.
            Assert.False(FlagPlaceRules.PlaceUnderCompass(50f, 30f, 20f, 20f, new[] { 0f, 20f, 100f, 60f }, 1, 100f, 200f, 80f, out _, out _));
            Assert.False(FlagPlaceRules.Hits(10f, 0f, 10f, 10f, 20f, 0f, 30f, 10f));
        }
    }
}
