/*
 * Runs admin commands through Host.Run from the local player's position and checks their printed
 * results together with the objects, stored data and terrain they change, including undo and redo
 * where a command records history. Each scenario is moved by At to coordinates of its own, so
 * objects from one test stay outside another's radius, and most end by removing what they spawned.
 * The remaining tests feed chosen values to the static rule classes the commands build on: areas,
 * routes, slopes, spawns, terrain edits, placement steps, costs, undo history and object data.
 */
using System.Collections.Generic;
using CyriBex.Cheats;
using CyriBex.Core;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>The admin commands that edit the world, each on a spot of its own, then the rules they rest on.</summary>
    public class WorldEditTests
    {
        /// <summary>Puts Ann at the spot facing north, as the commands measure from her.</summary>
        private static void At(float x, float z)
        {
            Host.Run();
            // The height is fixed at 0 rather than taken from the ground, which is why spawns
            // below report y 0.
            Player.m_localPlayer.transform.position = new Vector3(x, 0f, z);
            // Identity rotation points forward along +z, so spawns placed ahead land at larger z.
            Player.m_localPlayer.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Rounds to three decimals so float noise from turn and arc math does not break exact
        /// comparisons.
        /// </summary>
        private static float R(float value) => (float)System.Math.Round(value, 3);

        private static float Ground(float x, float z)
        {
            // The bool result is discarded; only the out height is returned.
            ZoneSystem.instance.GetGroundHeight(new Vector3(x, 0f, z), out float height);
            return height;
        }

        [Fact]
        public void SpawnObjectWritesCreatureAndItemValues()
        {
            At(4000f, 0f);
            // data print lists the stored values of every object within radius 3, where both
            // spawns lie.
            string shown = Host.Run("spawn_object Boar level=3 tame=on", "spawn_object Wood durability=5 name=a_b pos=0,1", "data print radius=3");
            // Removal runs before the assertions so a failing one still leaves the spot empty.
            Host.Run("object remove radius=3");
            Assert.Contains("int level = 3", shown);
            Assert.Contains("int tamed = 1", shown);
            Assert.Contains("float durability = 5", shown);
            // The underscore in name=a_b is stored as a space.
            Assert.Contains("string crafterName = a b", shown);
            Assert.Contains("No such object: Nothing", Host.Run("spawn_object Nothing"));
        }

        [Fact]
        public void ObjectEditsTheHoveredObjectAndUndoRedoIt()
        {
            At(4100f, 0f);
            // Without a radius, object acts on what is under the crosshair: the wall just placed
            // ahead.
            Host.Run("spawn_object wood_wall", "object health=40");
            // The wall lands two units ahead of the player, at z 2.
            Assert.Contains("wood_wall: x 4100, z 2, y 0, health 40", Host.Run("object info"));
            // Undo restores the health from before the edit, 100.
            Assert.Contains("Undone: objects 1 of 1", Host.Run("undo"));
            Assert.Contains("health 100", Host.Run("object info"));
            Assert.Contains("Redone: objects 1 of 1", Host.Run("redo"));
            Assert.Contains("health 40", Host.Run("object info"));
            Host.Run("object remove");
            Assert.Contains("No object under the crosshair.", Host.Run("object info"));
        }

        [Fact]
        public void ObjectEditsEveryPickInTheArea()
        {
            At(4200f, 0f);
            Host.Run("spawn_object Boar tame=on", "spawn_object wood_wall pos=0,3");
            // id= limits each edit to one prefab; move=1,0,0 shifts the boar one unit ahead, from
            // z 2 to z 3.
            string shown = Host.Run("object stars=2 wild sleep move=1,0,0 radius=5 id=Boar",
                "object fuel=3 creator=7 ammo=2 ammoType=arrow scale=2 radius=5 id=wood_wall",
                "object rotate=90,0,0 radius=5 type=creature", "object info radius=5", "data print radius=5");
            Assert.Contains("Objects: 1. Changed: 1.", shown);
            Assert.Contains("Boar: x 4200, z 3, y 0", shown);
            // stars=2 is stored as level 3, and wild undoes the tame=on from its spawn.
            Assert.Contains("int level = 3", shown);
            Assert.Contains("int tamed = 0", shown);
            Assert.Contains("int sleeping = 1", shown);
            Assert.Contains("float fuel = 3", shown);
            Assert.Contains("long creator = 7", shown);
            Assert.Contains("int ammo = 2", shown);
            Assert.Contains("string ammoType = arrow", shown);
            // scale=2 writes all three axes.
            Assert.Contains("vec3 scaleHash = x 2, z 2, y 2", shown);
            // The prefab swap carries the saved values over to the new object.
            shown = Host.Run("object prefab=Greydwarf radius=5 id=Boar", "data print radius=5 id=Greydwarf");
            Assert.Contains("Greydwarf:\n", shown);
            Assert.Contains("int level = 3", shown);
            // An unknown prefab name is reported.
            Assert.Contains("No such object: Bear", Host.Run("object prefab=Bear radius=5 id=Greydwarf"));
            // Both the Greydwarf and the wall are removed.
            Assert.Contains("Objects: 2. Changed: 2.", Host.Run("object remove radius=5"));
            Assert.Contains("No matching objects in the area.", Host.Run("object info radius=5"));
            Assert.Contains("Undone: objects 2 of 2", Host.Run("undo"));
            // After undo both are back, and info counts them without changing any.
            Assert.Contains("Objects: 2. Changed: 0.", Host.Run("object info radius=5"));
            Host.Run("object remove radius=5");
        }

        [Fact]
        public void GearSlotsAndStatusGoOnTheCreature()
        {
            At(4600f, 0f);
            // The chest and left-hand items are stored as stable hashes of their names, which the
            // next two assertions look for.
            string shown = Host.Run("spawn_object Greydwarf chest=Wood", "object left_hand=Stone,2 status=Rested,10 radius=3", "data print radius=3");
            Assert.Contains("Objects: 1. Changed: 1.", shown);
            Assert.Contains("= " + "Wood".GetStableHashCode() + "\n", shown);
            Assert.Contains("= " + "Stone".GetStableHashCode() + "\n", shown);
            // The creature is found by its exact spawn spot, two units ahead.
            Character dwarf = Character.GetAllCharacters().Find(c => c.transform.position == new Vector3(4600f, 0f, 2f));
            // The number after the status name becomes the effect's time to live.
            Assert.Equal(10f, dwarf.GetSEMan().GetStatusEffect("Rested".GetStableHashCode()).m_ttl);
            // Repeating the same status and naming an unknown item changes nothing.
            Assert.Contains("Objects: 1. Changed: 0.", Host.Run("object status=Rested chest=Nothing radius=3"));
            Host.Run("object remove radius=3");
        }

        [Fact]
        public void VisualOnAStandAndRespawnOfABush()
        {
            At(4700f, 0f);
            // visual=Wood,1 stores the item hash and variant 1 on the stand.
            string shown = Host.Run("spawn_object itemstand", "object visual=Wood,1 radius=3", "data print radius=3");
            Assert.Contains("int item = " + "Wood".GetStableHashCode() + "\n  int variant = 1", shown);
            Host.Run("object remove radius=3", "spawn_object RaspberryBush", "object respawn radius=3");
            // Passes when any bush in the world is unpicked after the respawn.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Pickable>(), bush => !bush.m_picked);
            Host.Run("object remove radius=3");
        }

        [Fact]
        public void ConnectGrowsThroughTouchingPiecesAndRepairMendsThem()
        {
            At(4300f, 0f);
            // The fourth wall, placed at 8, is too far from the others to touch them, so connect
            // reaches only three.
            Host.Run("spawn_object wood_wall", "spawn_object wood_wall pos=2.8", "spawn_object wood_wall pos=3.6", "spawn_object wood_wall pos=8");
            // connect grows from the hovered wall through touching pieces; the same three are then
            // repaired and copied.
            Assert.Contains("Objects: 3. Changed: 3.", Host.Run("object health=10 connect"));
            Assert.Contains("Repaired structures: 3.", Host.Run("repair 20"));
            Assert.Contains("Copied objects: 3.", Host.Run("copy connect"));
            Host.Run("object remove radius=10");
        }

        [Fact]
        public void DataSetsSavesLoadsAndFilters()
        {
            At(4400f, 0f);
            Host.Run("spawn_object Boar", "spawn_object Greydwarf pos=0,2");
            // set= writes typed values, save= stores the boar's data under a name, dump= prints
            // that entry, and filter= and match= limit info to objects whose data fit.
            string shown = Host.Run("data set=int,level,4 set=string,tag,x radius=5 id=Boar", "data save=wetest_boar radius=5 id=Boar",
                "data dump=wetest_boar radius=5", "object info radius=5 filter=int,level,4", "object info radius=5 match=wetest_boar");
            Assert.Contains("Saved data entry wetest_boar.", shown);
            // The saved entry holds the cheated mark of the spawned boar alongside the values set.
            Assert.Contains("wetest_boar:\n  int cheated = 1\n  int level = 4\n  string -", shown);
            // The Greydwarf has no level 4, so neither filter lists it.
            Assert.DoesNotContain("Greydwarf:", shown);
            shown = Host.Run("data clear radius=5 id=Boar", "data print radius=5 id=Boar");
            Assert.Contains("Boar:\n", shown);
            Assert.DoesNotContain("int level", shown);
            // merge= copies the saved entry onto the Greydwarf, then keep=level removes every
            // other key, cheated included.
            shown = Host.Run("data merge=wetest_boar radius=5 id=Greydwarf", "data keep=level radius=5 id=Greydwarf", "data print radius=5 id=Greydwarf");
            Assert.Contains("Greydwarf:\n  int level = 4\n", shown);
            Assert.DoesNotContain("cheated", shown);
            // Loading a name that was never saved is reported.
            Assert.Contains("No such data entry: nothing_here", Host.Run("data load=nothing_here radius=5"));
            Assert.Contains("int level = 4", Host.Run("data load=wetest_boar radius=5 id=Boar", "data print radius=5 id=Boar"));
            Host.Run("object remove radius=5");
        }

        [Fact]
        public void PasteRepeatsChargesAndUndoRefunds()
        {
            At(4500f, 0f);
            Inventory bag = Player.m_localPlayer.GetInventory();
            // copy radius=3 takes the wall just spawned.
            Host.Run("spawn_object wood_wall", "copy radius=3");
            Assert.Contains("Placed objects: 3.", Host.Run("paste pos=4 amount=3 to=0,4,0"));
            Assert.Contains("wood_wall: x 4502, z 4", Host.Run("object info radius=3 from=4502,4"));
            // All Wood is taken away so the charged paste must fail.
            bag.RemoveItem("$item_wood", bag.CountItems("$item_wood"));
            // cost charges the copy's materials: two Wood for this wall.
            Assert.Contains("Missing materials: Wood x2", Host.Run("paste pos=8 cost"));
            // Five Wood cover one charged paste.
            bag.AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 5);
            int before = bag.CountItems("$item_wood");
            Assert.Contains("Placed objects: 1.", Host.Run("paste pos=8 cost"));
            Assert.Equal(before - 2, bag.CountItems("$item_wood"));
            Host.Run("undo");
            // Undoing the charged paste refunds the two Wood.
            Assert.Equal(before, bag.CountItems("$item_wood"));
            // Removes the refunded Wood and the five added, leaving none.
            bag.RemoveItem("$item_wood", before);
            Host.Run("object remove radius=12");
        }

        [Fact]
        public void SpawnLocationRoomAndVegetation()
        {
            At(-10f, 10f);
            // seed and rot fix the layout, so the single wall lands at x -7.
            Assert.Contains("Spawned Ruin with seed 7: 1 objects.", Host.Run("spawn_location Ruin seed=7 rot=90"));
            Assert.Contains("wood_wall: x -7, z 10", Host.Run("object info radius=4"));
            Assert.Contains("Undone: objects 1 of 1", Host.Run("undo"));
            Assert.Contains("No such location: Castle", Host.Run("spawn_location Castle"));
            // from=0,1000 reaches a loaded dungeon, while from the player's spot none is found.
            Assert.Contains("Added room Hall: 1 objects.", Host.Run("spawn_room Hall from=0,1000"));
            Assert.Contains("Undone: objects 2 of 2", Host.Run("undo"));
            Assert.Contains("Added room Hall: 1 objects.", Host.Run("spawn_room Hall from=0,1000"));
            Assert.Contains("Objects: 1. Changed: 1.", Host.Run("object remove radius=1 from=0,1000"));
            Assert.Contains("No dungeon is loaded", Host.Run("spawn_room Hall"));
            // The vegetation count varies, so only a nonzero count is checked.
            string shown = Host.Run("spawn_vegetation radius=40", "undo");
            Assert.Matches(@"Spawned vegetation: [1-9]", shown);
            // The back-reference requires undo to revert as many objects as it recorded.
            Assert.Matches(@"Undone: objects (\d+) of \1,", shown);
            Assert.Contains("No matching vegetation.", Host.Run("spawn_vegetation id=Birch"));
        }

        [Fact]
        public void TerrainChangesHeightsAndPaintAndUndoesThem()
        {
            At(-20f, -20f);
            // 13 grid points lie within distance 2 of the centre: the centre, 4 at distance 1, 4
            // diagonals and 4 at distance 2.
            Assert.Contains("Terrain points changed: 13.", Host.Run("terrain raise=2 radius=2"));
            // The point 2 away is raised fully, while one 3 away is untouched.
            Assert.Equal((2f, 2f, 0f), (Ground(-20f, -20f), Ground(-20f, -18f), Ground(-20f, -17f)));
            Host.Run("terrain level=1 radius=1", "terrain paint=dirt radius=1");
            // level=1 radius=1 sets the centre to 1 while the point 2 away keeps its 2.
            Assert.Equal((1f, 2f), (Ground(-20f, -20f), Ground(-20f, -18f)));
            TerrainComp compiler = Heightmap.s_heightmaps[0].GetAndCreateTerrainCompiler();
            // The fixed index names one paint mask entry that is watched through the paint and its
            // undo.
            int index = 12 * 65 + 12;
            Assert.Equal(new Color(1f, 0f, 0f, 1f), compiler.m_paintMask[index]);
            // Undo takes back the paint alone: no objects and one terrain patch.
            Assert.Contains("Undone: objects 0 of 0, terrain patches 1 of 1.", Host.Run("undo"));
            Assert.Equal(default(Color), compiler.m_paintMask[index]);
            // The two further undos revert the level and then the raise.
            Host.Run("undo", "undo");
            Assert.Equal(0f, Ground(-20f, -20f));
            Host.Run("redo");
            Assert.Equal(2f, Ground(-20f, -20f));
            Host.Run("undo");
            // A path raises a band along its line and nothing past its ends.
            Host.Run("terrain path point=-25,-25 point=-15,-25 radius=1 raise=1");
            // The line runs from x -25 to -15; a point 2 units aside and one 2 units past the end
            // stay at 0.
            Assert.Equal((1f, 0f, 0f), (Ground(-20f, -25f), Ground(-20f, -23f), Ground(-13f, -25f)));
            Host.Run("undo");
            Assert.Equal(0f, Ground(-20f, -25f));
            // reset cannot be combined with paint, so the usage text comes back.
            Assert.Contains("terrain [level", Host.Run("terrain reset paint=dirt radius=2"));
            // The blocked check skips, or keeps only, the points under a piece.
            Host.Run("spawn_object wood_wall");
            // With the wall over the centre, blockcheck skips the one point under it, leaving 12
            // of 13; inverse changes only that point.
            Assert.Contains("Terrain points changed: 12.", Host.Run("terrain raise=1 radius=2 blockcheck"));
            Assert.Contains("Terrain points changed: 1.", Host.Run("terrain raise=1 radius=2 blockcheck=inverse"));
            // The two undos revert both blocked raises before the wall is removed.
            Host.Run("undo", "undo", "object remove radius=3");
            Assert.Equal(0f, Ground(-20f, -18f));
        }

        [Fact]
        public void AreaRulesReadShapesAndPlacePointsInside()
        {
            // Splits the text on spaces and passes no bare keys.
            AdminArgs Args(string line) => new AdminArgs(line.Split(' '), new string[0]);
            // radius=2-5 reads as a ring from 2 to 5, kept in MinX and MaxX.
            Assert.True(AreaRules.TryArea(Args("radius=2-5"), out Area ring) && ring.Given && !ring.Rect);
            Assert.Equal((2f, 5f), (ring.MinX, ring.MaxX));
            // A radius with a rect, a rect of three parts and a chance above 1 are each refused.
            Assert.False(AreaRules.TryArea(Args("radius=2 rect=3"), out _));
            Assert.False(AreaRules.TryArea(Args("rect=1,2,3"), out _));
            Assert.False(AreaRules.TryArea(Args("radius=3 chance=2"), out _));
            // Text without area keys still succeeds, with Given false.
            Assert.True(AreaRules.TryArea(Args("x"), out Area none) && !none.Given);
            // angle=e reads as 90 degrees.
            Assert.True(AreaRules.TryArea(Args("rect=2-4,0.5-1 angle=e"), out Area box) && box.Rect && box.AngleDegrees == 90f);
            // Turned east, the x halves (2-4) lie along z and the z halves (0.5-1) along x.
            Assert.True(AreaRules.Inside(box, 0.2f, 3f, 0f) && AreaRules.Inside(box, 0.7f, 1f, 0f));
            Assert.False(AreaRules.Inside(box, 0.2f, 1f, 0f));
            Assert.False(AreaRules.Inside(box, 2f, 3f, 0f));
            // The ring excludes distance 1 and a point 2000 units above.
            Assert.True(AreaRules.Inside(ring, 3f, 0f, 0f) && !AreaRules.Inside(ring, 1f, 0f, 0f) && !AreaRules.Inside(ring, 3f, 0f, 2000f));
            Assert.Equal(0.75f, AreaRules.Fraction(new Area { Given = true, Rect = true, MaxX = 4f, MaxZ = 2f }, 2f, 1.5f), 3);
            // At three samples, Point turns two unit values into an offset that Inside accepts,
            // for both the turned box and the ring.
            foreach (double a in new[] { 0.1, 0.5, 0.9 })
            {
                AreaRules.Point(box, a, 1 - a, out float dx, out float dz);
                Assert.True(AreaRules.Inside(box, dx, dz, 0f));
                AreaRules.Point(ring, a, a, out dx, out dz);
                Assert.True(AreaRules.Inside(ring, dx, dz, 0f));
            }
            // Chosen passes a roll below Chance and fails at exactly Chance.
            Assert.True(AreaRules.Chosen(new Area { Chance = 0.5f }, 0.4) && !AreaRules.Chosen(new Area { Chance = 0.5f }, 0.5));
        }

        [Fact]
        public void PasteToAutoSpacesCopiesBySize()
        {
            At(4800f, 0f);
            // to=0,auto steps the wall copies aside by the wall's size, 2 in x; to=auto steps the
            // stands ahead by theirs, 1 in z.
            Host.Run("spawn_object wood_wall", "copy", "paste amount=3 to=0,auto");
            string shown = Host.Run("object info radius=6");
            Host.Run("object remove radius=6", "spawn_object itemstand", "copy", "paste amount=3 to=auto");
            shown += Host.Run("object info radius=6");
            Host.Run("object remove radius=6");
            Assert.Contains("wood_wall: x 4802, z 2", shown);
            Assert.Contains("wood_wall: x 4804, z 2", shown);
            Assert.Contains("itemstand: x 4800, z 3", shown);
            Assert.Contains("itemstand: x 4800, z 4", shown);
        }

        [Fact]
        public void TurnedRectKeepsItsBorderPoints()
        {
            int Count(float angle)
            {
                // At 0 degrees the integer points with |x| at most 4 and |z| at most 1 give 9 × 3
                // = 27; each quarter turn must keep the same count, border points included.
                var area = new Area { Given = true, Rect = true, MaxX = 4f, MaxZ = 1f, AngleDegrees = angle, Height = 1f };
                int n = 0;
                for (int x = -5; x <= 5; x++) for (int z = -5; z <= 5; z++) if (AreaRules.Inside(area, x, z, 0f)) n++;
                return n;
            }
            Assert.Equal((27, 27, 27, 27), (Count(0f), Count(90f), Count(180f), Count(270f)));
        }

        [Fact]
        public void RouteRulesFollowArcsCurvesAndEnds()
        {
            var marks = new List<RoutePoint> { new RoutePoint(0f, 0f, 0f), new RoutePoint(0f, 4f, 2f), new RoutePoint(2f, 6f, 4f) };
            // Curve passes through the middle mark and ends on the last one.
            List<RoutePoint> curve = RouteRules.Curve(marks);
            Assert.Equal((2f, 6f, 4f), (curve[^1].X, curve[^1].Z, curve[^1].Y));
            Assert.Contains(curve, p => p.X == 0f && p.Z == 4f && p.Y == 2f);
            // Three marks on a line are joined straight; a fourth to the right turns clockwise.
            var line = new List<RoutePoint> { new RoutePoint(0f, -2f, 0f), new RoutePoint(0f, -1f, 0f), new RoutePoint(0f, 0f, 0f), new RoutePoint(2f, 2f, 0f) };
            List<RoutePoint> arcs = RouteRules.Arcs(line);
            Assert.Equal((2f, 2f), (R(arcs[^1].X), R(arcs[^1].Z)));
            // The points after the first three lie on a circle of radius 2 around (2, 0).
            foreach (RoutePoint p in arcs.GetRange(3, arcs.Count - 3))
                Assert.Equal(2f, Mathf.Sqrt((p.X - 2f) * (p.X - 2f) + p.Z * p.Z), 3);
            // The point (5, 1) is 1 from the segment, and the height halfway along is 5.
            Assert.True(RouteRules.Nearest(new List<RoutePoint> { new RoutePoint(0f, 0f, 0f), new RoutePoint(10f, 0f, 10f) }, 5f, 1f, out float at, out float height, out bool past));
            Assert.Equal((1f, 5f, false), (at, height, past));
            // A point at x 11 lies past the end: Inside refuses it with the true flag and accepts
            // it with false.
            RouteRules.Nearest(new List<RoutePoint> { new RoutePoint(0f, 0f, 0f), new RoutePoint(10f, 0f, 0f) }, 11f, 0f, out at, out _, out past);
            Assert.True(past && !RouteRules.Inside(at, past, 0f, 2f, true) && RouteRules.Inside(at, past, 0f, 2f, false));
        }

        [Fact]
        public void SlopeRulesFollowTheBearing()
        {
            // Compass letters map to degrees, SW to 225; other words are refused.
            Assert.True(SlopeRules.TryCompass("SW", out float sw) && sw == 225f);
            Assert.False(SlopeRules.TryCompass("up", out _));
            // At 90 degrees, Along picks the first component, 3.
            Assert.Equal(3f, SlopeRules.Along(3f, 4f, 90f), 3);
            Assert.Equal(1f, SlopeRules.Rise(4f, 3f, 6f), 3);
            Assert.Equal(-2f, SlopeRules.Rise(4f, -9f, 6f), 3);
            Area box = new Area { Rect = true, MaxX = 2f, MaxZ = 5f, AngleDegrees = 0f };
            // The box's extent is 5 along 0 degrees and 2 along 90.
            Assert.Equal((5f, 2f), (R(SlopeRules.Extent(box, 0f)), R(SlopeRules.Extent(box, 90f))));
            Area between = SlopeRules.Between(new Area { MinX = 9f, MaxX = 10f }, 6f, 0f);
            Assert.Equal((90f, 3f, 3f), (between.AngleDegrees, between.MaxX, between.MinX));
            SlopeRules.Step(box, 1f, 0f, 0f, 4f, out float dx, out float dz, out float dy);
            Assert.Equal((0f, 10f, 4f), (dx, dz, dy));
            SlopeRules.Step(new Area { Rect = true, MaxX = 2f, MaxZ = 5f, AngleDegrees = 90f }, 0f, 1f, 0f, 0f, out dx, out dz, out _);
            Assert.Equal((0f, -4f), (R(dx), R(dz)));
        }

        [Fact]
        public void SpawnRulesCountPassesRoomsAndLevels()
        {
            // Passes rounds 2.3 up to 3, gives at least 1 and caps at 10.
            Assert.Equal((3, 1, 10), (SpawnRules.Passes(2.3f), SpawnRules.Passes(0f), SpawnRules.Passes(50f)));
            Assert.True(SpawnRules.Kept(2.3f, 3, 0.7) && !SpawnRules.Kept(2.3f, 3, 0.8) && !SpawnRules.Kept(0f, 1, 0.0));
            // Amount drops the fraction, gives at least 1, caps at 1000 and treats NaN as 1.
            Assert.Equal((2, 1, 1000, 1), (SpawnRules.Amount(2.7f), SpawnRules.Amount(-3f), SpawnRules.Amount(float.PositiveInfinity), SpawnRules.Amount(float.NaN)));
            // With one item the position along is 0.
            Assert.Equal((0.5f, 0f), (SpawnRules.Along(2, 5), SpawnRules.Along(0, 1)));
            Assert.Equal((3, 1, 2), (SpawnRules.Level(true, 2f), SpawnRules.Level(false, 0f), SpawnRules.Level(false, 2f)));
            Assert.Equal((86f, 42f, 64f), (SpawnRules.InsideZone(100f, 64f, 10f), SpawnRules.InsideZone(30f, 64f, 10f), SpawnRules.InsideZone(30f, 64f, 150f)));
            short x = 0, y = 0;
            SpawnRules.Roll(1, 0, ref x, ref y);
            short x2 = 0, y2 = 0;
            SpawnRules.Roll(1, 1, ref x2, ref y2);
            // Different seeds must move both coordinates.
            Assert.True(x != x2 && y != y2);
            // A 4-byte block grows to 32 bytes: count 1 first, then the room 77, with the 90
            // rotation at byte 24.
            byte[] rooms = SpawnRules.WithRoom(new byte[4], 77, 1f, 2f, 3f, 0f, 90f, 0f);
            Assert.Equal(32, rooms.Length);
            Assert.Equal((1, 77, 90f), (System.BitConverter.ToInt32(rooms, 0), System.BitConverter.ToInt32(rooms, 4), System.BitConverter.ToSingle(rooms, 24)));
            // A block of 5 bytes or null gives null.
            Assert.Null(SpawnRules.WithRoom(new byte[5], 1, 0f, 0f, 0f, 0f, 0f, 0f));
            Assert.Null(SpawnRules.WithRoom(null, 1, 0f, 0f, 0f, 0f, 0f, 0f));
        }

        [Fact]
        public void TerrainRulesReadEditsAndShapeHeights()
        {
            // Builds an edit over ground 10 unless told otherwise, failing the test with the line
            // when parsing fails.
            TerrainEdit Edit(string line, float ground = 10f)
            {
                Assert.True(TerrainRules.TryEdit(new AdminArgs(line.Split(' '), TerrainRules.BareKeys), ground, out TerrainEdit edit), line);
                return edit;
            }
            bool Fails(string line) => !TerrainRules.TryEdit(new AdminArgs(line.Split(' '), TerrainRules.BareKeys), 10f, out _);
            // level without a value levels at the ground, 10.
            Assert.Equal((true, 10f), (Edit("level").Level, Edit("level").LevelY));
            Assert.Equal(35f, Edit("level=5 altitude").LevelY);
            // raise and lower combine into a net raise of 2.
            Assert.Equal(2f, Edit("raise=3 lower=1").Raise);
            // Equal raise and lower, level with altitude, reset with paint or raise, smooth with
            // raise, within with smooth, and a two-part paint are refused.
            Assert.True(Fails("raise=2 lower=2") && Fails("level altitude") && Fails("reset paint=dirt") && Fails("reset raise=1") && Fails("smooth=2 raise=1") && Fails("within=1 smooth=0.5") && Fails("paint=1,2"));
            Assert.True(Edit("reset smooth=0.5").Reset);
            TerrainEdit slope = Edit("slope=4,ne");
            Assert.Equal((4f, 45f), (slope.SlopeHeight, slope.SlopeAngle));
            // slope without a value leaves its height as NaN.
            Assert.True(float.IsNaN(Edit("slope").SlopeHeight));
            TerrainEdit custom = Edit("paint=1,*,0,0.5");
            TerrainRules.Paint(custom, 0.1f, 0.2f, 0.3f, 0.4f, out float r, out float g, out float b, out float a);
            // The * channel keeps the existing green, 0.2.
            Assert.Equal((1f, 0.2f, 0f, 0.5f), (r, g, b, a));
            TerrainRules.Paint(Edit("paint=bare"), 1f, 1f, 1f, 1f, out r, out g, out b, out a);
            Assert.Equal((0f, 0f, 0f, 0f), (r, g, b, a));
            // BlockCheck gives 0 when absent, 1 when bare, 2 for inverse and -1 for anything else.
            Assert.Equal((0, 1, 2, -1), (TerrainRules.BlockCheck(null), TerrainRules.BlockCheck(""), TerrainRules.BlockCheck("inverse"), TerrainRules.BlockCheck("x")));
            Assert.Equal((1f, 0.4f, 1f), (TerrainRules.Weight(0.9f, 0f), R(TerrainRules.Weight(0.8f, 0.5f)), TerrainRules.Weight(0.2f, 0.5f)));
            // From 10 at weight 0.5, level=14 raise=2 gives 13, halfway to 16.
            Assert.Equal(13f, TerrainRules.Height(Edit("level=14 raise=2"), 10f, 10f, 0.5f));
            Assert.Equal(18f, TerrainRules.Height(Edit("raise=20"), 10f, 10f, 1f));
            Assert.Equal(12f, TerrainRules.Height(Edit("delta=2"), 5f, 10f, 1f));
            // min=11 lifts 10 to 11, while max=11 leaves 10 as it is.
            Assert.Equal(11f, TerrainRules.Height(Edit("min=11"), 10f, 10f, 1f));
            Assert.Equal(10f, TerrainRules.Height(Edit("max=11"), 10f, 10f, 1f));
            // within includes its upper bound, 12, and excludes 13.
            Assert.True(TerrainRules.Included(Edit("within=5-12 raise=1"), 12f) && !TerrainRules.Included(Edit("within=5-12 raise=1"), 13f));
        }

        [Fact]
        public void PlaceRulesStepCountAndCharge()
        {
            Assert.True(PlaceStepRules.TryStep("6,0,0", 1f, 1f, 1f, 4, out float ahead, out float aside, out float up));
            // 6 spread over 4 copies gives three gaps of 2.
            Assert.Equal((2f, 0f, 0f), (ahead, aside, up));
            Assert.True(PlaceStepRules.TryStep("0.5*auto,3", 4f, 1f, 1f, 4, out ahead, out aside, out _));
            // 0.5*auto takes half of the size 4.
            Assert.Equal((2f, 3f), (ahead, aside));
            // An empty middle part reads as 0.
            Assert.True(PlaceStepRules.TryStep("3,,1", 1f, 1f, 1f, 1, out ahead, out aside, out up) && ahead == 3f && aside == 0f && up == 1f);
            Assert.False(PlaceStepRules.TryStep("x*auto", 1f, 1f, 1f, 2, out _, out _, out _));
            Assert.False(PlaceStepRules.TryStep("1,2,3,4", 1f, 1f, 1f, 2, out _, out _, out _));
            Assert.True(PlaceStepRules.UsesSize("AUTO") && !PlaceStepRules.UsesSize(null));
            Assert.Equal((3, 2, 0), (PlaceCostRules.Copies(5, 30, 100), PlaceCostRules.Copies(2, 30, 100), PlaceCostRules.Copies(1, 0, 100)));
            // A stack size of 0 puts each unit in a stack of its own.
            Assert.Equal(new[] { 100, 100, 50 }, PlaceCostRules.Stacks(250, 100));
            Assert.Equal(new[] { 1, 1 }, PlaceCostRules.Stacks(2, 0));
            var missing = PlaceCostRules.Missing(new Dictionary<string, int> { ["Wood"] = 10, ["Stone"] = 2 }, item => item == "Wood" ? 4 : -5);
            // Wood needs 10 and has 4, leaving 6 missing; a negative count for Stone still leaves
            // the full 2 missing.
            Assert.Equal(new[] { new KeyValuePair<string, int>("Wood", 6), new KeyValuePair<string, int>("Stone", 2) }, missing);
            var history = new UndoStack<int>(2);
            // A limit of 2 drops the oldest entry, 1, when 3 is pushed.
            history.Push(1); history.Push(2); history.Push(3);
            Assert.True(history.TryUndo(out int last) && last == 3 && history.CanUndo == 1);
            // Pushing after an undo clears the redo entry.
            history.Push(4);
            Assert.False(history.TryRedo(out _));
            Assert.True(history.TryUndo(out last) && last == 4 && history.TryUndo(out last) && last == 2 && !history.TryUndo(out _));
        }

        [Fact]
        public void ObjectDataRulesSplitMatchAndKeepEntries()
        {
            Assert.True(ObjectDataRules.TrySplit("VEC3,pos,1,2,3", out string type, out string key, out string value));
            // The type is lowercased, and the value keeps its commas.
            Assert.Equal(("vec3", "pos", "1,2,3"), (type, key, value));
            // An empty key is refused.
            Assert.False(ObjectDataRules.TrySplit("int,,5", out _, out _, out _));
            // Listed trims and ignores case, and empty parts match nothing.
            Assert.True(ObjectDataRules.Listed("health, Stamina", "stamina") && !ObjectDataRules.Listed("health,,", "mana"));
            // Float values match within a small tolerance.
            Assert.True(ObjectDataRules.Same("float", "1.5", 1.5004f, 0, null, null));
            // on matches a stored 1, while an empty bool text does not match 0.
            Assert.True(ObjectDataRules.Same("bool", "on", 0f, 1, null, null) && !ObjectDataRules.Same("bool", "", 0f, 0, null, null));
            Assert.True(ObjectDataRules.Same("hash", "Wood", 0f, "Wood".GetStableHashCode(), null, null));
            // An empty expected string matches, while * does not match an empty value.
            Assert.True(ObjectDataRules.Same("string", "", 0f, 0, null, null) && !ObjectDataRules.Same("string", "*", 0f, 0, "", null));
            Assert.True(ObjectDataRules.Same("vec3", "1,2,3", 0f, 0, null, new[] { 1f, 2f, 3f }));
            // Entry names allow letters, digits, - and _, up to 64 characters.
            Assert.True(ObjectDataRules.EntryName("a-b_9") && !ObjectDataRules.EntryName("a b") && !ObjectDataRules.EntryName(new string('a', 65)));
            // Lines without a space or with an invalid name are dropped; keys ignore case, so b
            // three replaces b two.
            var entries = ObjectDataRules.ReadEntries("b two\r\nnospace\nbad! x\nA one\nb three\n");
            Assert.Equal(2, entries.Count);
            Assert.Equal("three", entries["B"]);
            // A is written before b, not in the order the lines were read.
            Assert.Equal("A one\nb three\n", ObjectDataRules.WriteEntries(entries));
        }
    }
}
