using System;
using System.Collections.Generic;
using CyriBex.Cheats;
using CyriBex.Core;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    public class ModuleTests
    {
        /// <summary>Sets cheats.id as the settings window does; the config file keeps it, so tests put it back.</summary>
        private static void Set<T>(string id, T value)
        {
            var setting = (Setting<T>)Settings.Find("cheats." + id);
            Assert.True(setting.TrySetLocal(value, out string reason), reason);
        }

        private static Player Ann { get { Host.Run(); return Player.m_localPlayer; } }

        private static GameObject Spawn(string prefab, Vector3 at)
        {
            GameObject source = ZNetScene.instance.GetPrefab(prefab);
            return UnityEngine.Object.Instantiate(source, at, Quaternion.identity);
        }

        [Fact]
        public void LootMultiplierAddsCopiesOfAPickedUpStack()
        {
            Player ann = Ann;
            GameObject stack = Spawn("Wood", ann.transform.position);
            stack.GetComponent<ItemDrop>().m_itemData.m_stack = 3;
            Set("loot", true); Set("loot_amount", 3f);
            try { Assert.True(ann.Pickup(stack)); }
            finally { Set("loot", false); Set("loot_amount", 2f); }
            Assert.Equal(9, ann.GetInventory().CountItems("$item_wood"));
            ann.GetInventory().RemoveItem("$item_wood", 9);
        }

        [Fact]
        public void SafeStaminaSkipsTheCostWithNoEnemyNear()
        {
            Player ann = Ann;
            ann.m_stamina = 50f;
            Set("safe_stamina", true);
            try { ann.CheckRun(Vector3.forward, 1f); }
            finally { Set("safe_stamina", false); }
            Assert.Equal(50f, ann.m_stamina);
            ann.CheckRun(Vector3.forward, 1f);
            Assert.Equal(40f, ann.m_stamina);
        }

        [Fact]
        public void WardOverrideOpensWardsAndChests()
        {
            Player ann = Ann;
            var ward = new GameObject("guard_stone").AddComponent<PrivateArea>();
            var chest = ward.gameObject.AddComponent<Container>();
            ward.gameObject.AddComponent<Piece>().m_creator = 99L;
            Assert.False(ward.HaveLocalAccess() || chest.CheckAccess(ann.GetPlayerID()));
            Set("ward_override", true);
            try { Assert.True(ward.HaveLocalAccess()); Assert.True(chest.CheckAccess(ann.GetPlayerID())); }
            finally { Set("ward_override", false); }
        }

        [Fact]
        public void BuildAnywhereAndNoBuildLimitsLiftTheirStatuses()
        {
            Player ann = Ann;
            var temple = new GameObject("temple");
            temple.AddComponent<Location>();
            ann.m_placementGhost = new GameObject("ghost");
            try
            {
                ann.UpdatePlacementGhost(false);
                Assert.Equal(Player.PlacementStatus.NoBuildZone, ann.m_placementStatus);
                Set("build_anywhere", true);
                ann.m_placementStatus = Player.PlacementStatus.Valid;
                ann.UpdatePlacementGhost(false);
                Assert.Equal(Player.PlacementStatus.Valid, ann.m_placementStatus);
                UnityEngine.Object.Destroy(temple);
                var wall = new GameObject("wall").AddComponent<Piece>();
                ann.UpdatePlacementGhost(false);
                Assert.Equal(Player.PlacementStatus.MoreSpace, ann.m_placementStatus);
                Set("no_build_limits", true);
                ann.UpdatePlacementGhost(false);
                Assert.Equal(Player.PlacementStatus.Valid, ann.m_placementStatus);
                UnityEngine.Object.Destroy(wall.gameObject);
            }
            finally { Set("build_anywhere", false); Set("no_build_limits", false); UnityEngine.Object.Destroy(ann.m_placementGhost); }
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
                Host.Run("key F6", "click World", "click Back to natural", "click Close");
                Assert.Equal(ZNet.instance.GetTimeSeconds() % 1200 / 1200, EnvMan.instance.m_smoothDayFraction, 2);
            }
            finally { Set("world_controls", false); }
        }

        [Fact]
        public void BoatWindBlowsFromBehindTheSteeredShip()
        {
            Player ann = Ann;
            var hull = new GameObject("Karve");
            hull.AddComponent<ZNetView>();
            var controls = new GameObject("controls");
            controls.transform.SetParent(hull.transform);
            AccessTools.Field(typeof(ShipControlls), "m_user").SetValue(controls.AddComponent<ShipControlls>(), ann.GetPlayerID());
            Ship ship = hull.AddComponent<Ship>();
            hull.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            EnvMan.instance.m_windDir = Vector3.forward;
            ann.m_controlledShip = ship;
            Set("boat_wind", true);
            try
            {
                Assert.Equal(1f, ship.GetWindAngleFactor(), 3);
                Assert.Equal(0f, ship.GetWindAngle(), 3);
                Assert.Equal(2f, ship.GetSailForce(2f, 0.1f).x, 3);
            }
            finally { Set("boat_wind", false); ann.m_controlledShip = null; }
        }

        [Fact]
        public void UnbreakableBuildsAndBuildRange()
        {
            Player ann = Ann;
            GameObject wall = Spawn("wood_wall", ann.transform.position);
            Set("unbreakable_builds", true); Set("build_range", 20f);
            try
            {
                wall.GetComponent<Piece>().SetCreator(ann.GetPlayerID());
                Host.Run("");
                Assert.Equal(20f, ann.m_maxPlaceDistance);
            }
            finally { Set("unbreakable_builds", false); Set("build_range", 5f); }
            Host.Run("");
            Assert.Equal(5f, ann.m_maxPlaceDistance);
            Assert.Equal(BuildCheatRules.UnbreakableHealth, wall.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_health, 0f));
        }

        [Fact]
        public void MapRevealClearsTheFogOnStart()
        {
            Host.Run();
            Minimap map = Minimap.instance;
            int fog = Shader.PropertyToID("_FogTex");
            Set("map_reveal", true);
            try
            {
                map.Start();
                Assert.NotSame(map.m_fogTexture, map.m_mapLargeShader.GetTexture(fog));
            }
            finally { Set("map_reveal", false); }
            Assert.Same(map.m_fogTexture, map.m_mapSmallShader.GetTexture(fog));
        }

        [Fact]
        public void BlockedWorldKeysAreNotSet()
        {
            Host.Run();
            var config = UnityEngine.Object.FindObjectsOfType<CheatsPlugin>()[0].Config;
            Assert.True(config.TryGetEntry("Settings", "blocked_world_keys", out BepInEx.Configuration.ConfigEntry<string> blocked));
            blocked.Value = "nomap";
            try { ZoneSystem.instance.SetGlobalKey(GlobalKeys.NoMap); }
            finally { blocked.Value = ""; }
            Assert.False(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap));
        }

        [Fact]
        public void MovementSpeedScalesTheRunFactor()
        {
            Player ann = Ann;
            Set("movement_speed", 1.5f);
            try { Assert.Equal(1.5f, ann.GetRunSpeedFactor(), 3); }
            finally { Set("movement_speed", 1f); }
            Assert.Equal(1f, ann.GetRunSpeedFactor(), 3);
        }

        [Fact]
        public void UnlimitedStaminaEitrAndAmmo()
        {
            Player ann = Ann;
            ann.m_maxEitr = ann.m_eitr = 30f;
            ann.m_stamina = ann.m_maxStamina;
            var arrows = new ItemDrop.ItemData { m_stack = 5 };
            ann.GetInventory().AddItem(arrows);
            var shot = new Attack { m_character = ann, m_ammoItem = arrows };
            Set("unlimited_stamina", true); Set("unlimited_eitr", true); Set("unlimited_ammo", true);
            try
            {
                ann.UseStamina(10f);
                Assert.Equal(ann.m_maxStamina, ann.m_stamina);
                ann.UseEitr(10f);
                Assert.True(shot.UseAmmo(out ItemDrop.ItemData used) && used == arrows);
            }
            finally { Set("unlimited_stamina", false); Set("unlimited_eitr", false); Set("unlimited_ammo", false); }
            Assert.Equal((30f, 5), (ann.m_eitr, arrows.m_stack));
            shot.UseAmmo(out _);
            Assert.Equal(4, arrows.m_stack);
            ann.GetInventory().RemoveItem(arrows);
        }

        [Fact]
        public void FlagsTabShowsActiveCheats()
        {
            Host.Run();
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
            ann.transform.position = new Vector3(3000f, 0f, -3000f);
            Set("creature_controls", true);
            string shown;
            try { shown = Host.Run("spawn_object Boar", "spawn_object Greydwarf", "key F6", "click Creatures", "click Tame nearby", "click Kill enemies", "screen", "click Close"); }
            finally { Set("creature_controls", false); ann.transform.position = home; }
            Assert.Contains("$enemy_boar $hud_tamedone", shown);
            Assert.Contains("Killed: 1.", shown);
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
            Vector3 ahead = ann.transform.position + ann.transform.forward * 3f;
            GameObject wall = Spawn("wood_wall", ahead);
            wall.AddComponent<Collider>();
            Set("delete_tool", true);
            string deleted, kept;
            try
            {
                deleted = Host.Run("key Delete");
                GameObject grave = Spawn("wood_wall", ahead);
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
            try { shown = Host.Run("spawn_object Stone amount=2", "key F6", "click Map & Building", "click Count nearby drops", "screen", "click Remove drops (2)", "screen", "click Close"); }
            finally { Set("drop_removal", false); ann.transform.position = home; }
            Assert.Contains("Nearby drops: 2.", shown);
            Assert.Contains("Removed ground items: 2.", shown);
            Assert.DoesNotContain(ItemDrop.s_instances, d => d.transform.position.x < -2000f);
        }

        [Fact]
        public void VeinMiningBreaksTheConnectedOre()
        {
            Player ann = Ann;
            var vein = new GameObject("rock4_copper");
            vein.transform.position = ann.transform.position + ann.transform.forward * 1.5f;
            vein.AddComponent<ZNetView>();
            foreach (Vector3 offset in new[] { Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(0f, 2f, 0f) })
            {
                var part = new GameObject("area");
                part.transform.SetParent(vein.transform);
                part.transform.localPosition = offset;
                part.AddComponent<Collider>();
            }
            MineRock5 deposit = vein.AddComponent<MineRock5>();
            deposit.m_dropItems.m_drops.Add(new DropTable.DropData());
            deposit.m_damageModifiers.m_chop = HitData.DamageModifier.Immune;
            var pickaxe = new ItemDrop.ItemData();
            pickaxe.m_shared.m_skillType = Skills.SkillType.Pickaxes;
            pickaxe.m_shared.m_damages.m_pickaxe = 20f;
            var swing = new Attack { m_character = ann, m_weapon = pickaxe };
            Set("vein_mining", true);
            try
            {
                swing.DoMeleeAttack();
                Host.Run("", "", "");
                Assert.Equal(new[] { 0f, 0f, 0f }, deposit.m_hitAreas.ConvertAll(a => Math.Max(0f, a.m_health)));
            }
            finally { Set("vein_mining", false); ZNetScene.instance.Destroy(vein); }
        }

        [Fact]
        public void LootRules()
        {
            var never = Cheats.LootRules.ParseNever("Coins");
            Assert.True(Cheats.LootRules.NeverMultiply("Wishbone", false, never));
            Assert.True(Cheats.LootRules.NeverMultiply("TrophyEikthyr", true, never));
            Assert.False(Cheats.LootRules.NeverMultiply("TrophyEikthyr", false, never));
            Assert.True(Cheats.LootRules.NeverMultiply("Fish12", false, never));
            Assert.False(Cheats.LootRules.NeverMultiply("FishingRod", false, never));
            Assert.True(Cheats.LootRules.NeverMultiply("MW_Gem_Red", false, never));
            Assert.Equal((10, 7, 0), (Cheats.LootRules.Taken(10, 3, true), Cheats.LootRules.Taken(10, 3, false), Cheats.LootRules.Taken(10, 12, false)));
            Assert.Equal((10, 0), (Cheats.LootRules.Extra(5, 3), Cheats.LootRules.Extra(5, 1)));
        }

        [Fact]
        public void VeinMiningRules()
        {
            Assert.True(Cheats.VeinMiningRules.CanStart(true, true, true, 1f, 1f, 1f));
            Assert.False(Cheats.VeinMiningRules.CanStart(true, true, false, 1f, 1f, 1f));
            Assert.True(Cheats.VeinMiningRules.Accepted(50f, 40f, 10f));
            Assert.False(Cheats.VeinMiningRules.Accepted(50f, 40.5f, 10f));
            Assert.Equal((8, 2), (Cheats.VeinMiningRules.BatchSize(8, true), Cheats.VeinMiningRules.BatchSize(8, false)));
            var normal = HitData.DamageModifier.Normal; var immune = HitData.DamageModifier.Immune;
            Assert.True(Cheats.VeinMiningRules.MineableDeposit(false, true, normal, immune));
            Assert.False(Cheats.VeinMiningRules.MineableDeposit(false, true, normal, normal));
            Assert.False(Cheats.VeinMiningRules.MineableDeposit(true, true, normal, immune));
            Assert.False(Cheats.VeinMiningRules.MineableDeposit(false, true, immune, normal));
            Assert.True(Cheats.VeinMiningRules.MineableSolid(false, true, true, false, normal, normal, normal));
            Assert.False(Cheats.VeinMiningRules.MineableSolid(false, false, true, false, normal, normal, normal));
            Assert.False(Cheats.VeinMiningRules.MineableSolid(false, true, false, false, normal, immune, normal));
            Assert.True(Cheats.VeinMiningRules.IsSuccessor(false, true, true, 0.0001f, 0.5f));
            Assert.False(Cheats.VeinMiningRules.IsSuccessor(true, true, true, 0f, 0f));
            Assert.Equal(70.001f, Cheats.VeinMiningRules.SolidBonus(100f, 30f), 4);
            Assert.Equal(0f, Cheats.VeinMiningRules.SolidBonus(30f, 30f));
        }

        [Fact]
        public void BoatWindAndBuildCheatRules()
        {
            Assert.True(BoatWindRules.Applies(true, 5L, 5L));
            Assert.False(BoatWindRules.Applies(true, 0L, 0L));
            Assert.False(BoatWindRules.Applies(true, 5L, 6L));
            Assert.Equal((50f, 5f, 5f, 20f), (BuildCheatRules.Reach(80f, true), BuildCheatRules.Reach(3f, true), BuildCheatRules.Reach(20f, false), BuildCheatRules.Reach(20f, true)));
            Assert.Equal(5f, BuildCheatRules.Reach(float.NaN, true));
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
            Assert.True(Cheats.WorldCheatRules.Blocked(" alpha , nomap", "NoMap 5"));
            Assert.False(Cheats.WorldCheatRules.Blocked("alpha", "alphabet"));
            Assert.False(Cheats.WorldCheatRules.Blocked("", "alpha"));
            Assert.True(Cheats.WorldCheatRules.TryHour("-1", out int hour) && hour == -1);
            Assert.False(Cheats.WorldCheatRules.TryHour("24", out _));
            Assert.True(Cheats.WorldCheatRules.IsAfternoon(0.75f) && Cheats.WorldCheatRules.IsNight(0.75f));
            Assert.False(Cheats.WorldCheatRules.IsNight(0.5f));
            Assert.False(Cheats.WorldCheatRules.EventsOn(Cheats.WorldCheatRules.EventsOffRate));
            Assert.Equal(Cheats.WorldCheatRules.SpawnMove.Taken, Cheats.WorldCheatRules.MoveSpawn(false, true, true, true));
            Assert.Equal(Cheats.WorldCheatRules.SpawnMove.StartNotBuilt, Cheats.WorldCheatRules.MoveSpawn(false, false, false, true));
            Assert.False(Cheats.WorldCheatRules.ValidRequest(new string('x', 97)));
        }

        [Fact]
        public void FlagMapRevealAndFlagPlaceRules()
        {
            Assert.Equal(new[] { "WIND", "SAFE STAMINA", "FREE JUMP", "ENCUMBERED", "LOOT X3", "DEVCOMMANDS" },
                FlagRules.Current(true, true, false, false, false, false, true, true, SafeAction.Jump, true, true, 3));
            Assert.Equal(new[] { "DEVCOMMANDS" }, FlagRules.Current(false, true, true, false, false, false, true, true, SafeAction.Jump, true, true, 3));
            Assert.DoesNotContain("ENCUMBERED", FlagRules.Current(true, false, false, false, false, false, false, true, SafeAction.None, true, false, 2));
            Assert.Equal(("Loot x3", "loot", "stamina"), (FlagRules.Label("LOOT X3"), FlagRules.Glyph("LOOT X3"), FlagRules.Glyph("ENCUMBERED")));
            Assert.Equal(("clear", "fog"), (MapRevealRules.DisplayFog(true, "fog", "clear"), MapRevealRules.DisplayFog(false, "fog", "clear")));
            Assert.True(FlagPlaceRules.PlaceUnderCompass(50f, 30f, 20f, 20f, new[] { 0f, 20f, 100f, 60f }, 1, 100f, 200f, 0f, out float x, out float y));
            Assert.Equal((40f, 68f), (x, y));
            Assert.False(FlagPlaceRules.PlaceUnderCompass(50f, 30f, 20f, 20f, new[] { 0f, 20f, 100f, 60f }, 1, 100f, 200f, 80f, out _, out _));
            Assert.False(FlagPlaceRules.Hits(10f, 0f, 10f, 10f, 20f, 0f, 30f, 10f));
        }
    }
}
