/*
 * Runs the admin terrain command: it works out a centre, shape, optional slope or step, and
 * optional routes from the arguments, and returns the usage text before any map is touched if an
 * argument is bad. It then walks each loaded heightmap whose square overlaps the edit bounds and
 * claims its TerrainComp. It snapshots the TerrainComp into a Tile, rewrites every grid vertex
 * that passes the shape, chance, block and height tests, then publishes the map. Each changed map
 * adds a Step with its before and after Tiles to one WorldChange handed to AdminUndo. Restore
 * later finds a map by the recorded id and writes one of the two Tiles back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyriBex.Cheats
{
    /// <summary>The administrative terrain tool: raises, lowers, levels, slopes, resets and paints the ground inside
    /// an area or along a route, writing into every loaded height map that the edit touches.</summary>
    internal static class AdminTerrain
    {
        /// <summary>The edited terrain patch, its undo record and its redo record.</summary>
        internal sealed class Step
        {
            /// <summary>
            /// Restore finds the terrain object again through this id instead of holding a
            /// reference to the component.
            /// </summary>
            internal ZDOID Compiler;
            internal Tile Before;
            internal Tile After;
        }

        /// <summary>What the brush can change in a map, heights and paint together.</summary>
        internal sealed class Tile
        {
            internal bool[] ModifiedHeight;
            internal bool[] ModifiedPaint;
            internal float[] LevelDelta;
            internal float[] SmoothDelta;
            internal Color[] Paint;

            /// <summary>
            /// Clones all five arrays, so the snapshot keeps its values when the live map is edited
            /// afterwards.
            /// </summary>
            internal static Tile Of(TerrainComp compiler)
            {
                return new Tile
                {
                    ModifiedHeight = (bool[])compiler.m_modifiedHeight.Clone(),
                    ModifiedPaint = (bool[])compiler.m_modifiedPaint.Clone(),
                    LevelDelta = (float[])compiler.m_levelDelta.Clone(),
                    SmoothDelta = (float[])compiler.m_smoothDelta.Clone(),
                    Paint = (Color[])compiler.m_paintMask.Clone(),
                };
            }

            /// <summary>
            /// Copies into the component's existing arrays from index 0, so each target must be at
            /// least as long as the tile's array; Restore checks this only for the level deltas.
            /// </summary>
            internal void Write(TerrainComp compiler)
            {
                ModifiedHeight.CopyTo(compiler.m_modifiedHeight, 0);
                ModifiedPaint.CopyTo(compiler.m_modifiedPaint, 0);
                LevelDelta.CopyTo(compiler.m_levelDelta, 0);
                SmoothDelta.CopyTo(compiler.m_smoothDelta, 0);
                Paint.CopyTo(compiler.m_paintMask, 0);
            }
        }

        /// <summary>Saves a changed map, repaints its patch and resets the grass over the changed area.</summary>
        private static void Publish(TerrainComp compiler, Vector3 center, float reach)
        {
            // The operation count and last-operation point and radius are updated before Save is
            // called, and grass is reset only when a clutter system exists.
            compiler.m_operations++;
            compiler.m_lastOpPoint = center;
            compiler.m_lastOpRadius = reach;
            compiler.Save(false);
            compiler.m_hmap.Poke(1, false);
            if (ClutterSystem.instance != null) { ClutterSystem.instance.ResetGrass(center, reach); }
        }

        /// <summary>Writes back the whole recorded state of one patch, before or after the edit.</summary>
        internal static bool Restore(Step step, bool undo)
        {
            // Returns false without writing anything when the scene, object, component or
            // heightmap is missing or uninitialised, or when the stored tile's size differs from
            // the map's.
            GameObject instance = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(step.Compiler) : null;
            TerrainComp compiler = instance != null ? instance.GetComponent<TerrainComp>() : null;
            if (compiler == null || !compiler.m_initialized || compiler.m_hmap == null) { return false; }
            compiler.m_nview.ClaimOwnership();
            Tile tile = undo ? step.Before : step.After;
            if (tile.LevelDelta.Length != compiler.m_levelDelta.Length) { return false; }
            tile.Write(compiler);
            Publish(compiler, compiler.transform.position, compiler.m_size);
            return true;
        }

        /// <summary>The ground height at a point, or the fallback where the zone system gives none.</summary>
        private static float Ground(float x, float z, float fallback)
        {
            // The query point has height 0; the fallback is returned whenever GetGroundHeight
            // reports failure.
            return ZoneSystem.instance.GetGroundHeight(new Vector3(x, 0f, z), out float height) ? height : fallback;
        }

        /// <summary>
        /// Returns the usage text on any bad or conflicting argument, otherwise a localised count
        /// of the vertices changed across all maps.
        /// </summary>
        internal static string Terrain(CyriBex.Core.AdminCall call)
        {
            CyriBex.Core.AdminArgs args = call.Args;
            Player player = Player.m_localPlayer;
            ZoneSystem zones = ZoneSystem.instance;
            string usage = AdminPlayers.Usage("terrain");

            Area area;
            if (!AreaRules.TryArea(args, out area) || !area.Given) { return usage; }

            // Without "from" the centre is the ground under the player; with it, a non-absolute
            // point takes the ground height there, falling back to the player's height.
            Vector3 center = player.transform.position;
            bool explicitCenter = args.Has("from");
            if (explicitCenter)
            {
                float ax, az, ay;
                bool absolute;
                if (!AdminRules.TryPoint(args.Get("from"), out ax, out az, out ay, out absolute)) { return usage; }
                center = new Vector3(ax, absolute ? ay : Ground(ax, az, center.y), az);
            }
            else { center.y = Ground(center.x, center.z, center.y); }

            float[] numbers = new float[3];
            if (args.Has("offset"))
            {
                if (!CyriBex.Core.AdminArgs.TryNumbers(args.Get("offset"), numbers)) { return usage; }
                // The first number moves ahead along the player's yaw, the second sideways, and
                // the third is added straight to height; at yaw 90 an offset "5,0,0" moves the
                // centre 5 units along +X.
                Vector3 offset = Quaternion.Euler(0f, player.transform.eulerAngles.y, 0f) * new Vector3(numbers[1], 0f, numbers[0]);
                center += new Vector3(offset.x, numbers[2], offset.z);
            }

            // With no angle given the player's yaw is rounded to the nearest 45 degrees, e.g. 100
            // becomes 90.
            if (!args.Has("angle")) { area.AngleDegrees = Mathf.Round(player.transform.eulerAngles.y / 45f) * 45f; }

            bool routed = args.Has("path") || args.Has("arc") || args.Has("curve");
            // Routes cannot be combined with slope, step, offset or a target point.
            if (routed && (args.Has("slope") || args.Has("step") || args.Has("offset") || args.Has("to"))) { return usage; }
            float drop = float.NaN;
            if (args.Has("to"))
            {
                float ax, az, ay;
                bool absolute;
                if (!AdminRules.TryPoint(args.Get("to"), out ax, out az, out ay, out absolute)) { return usage; }
                if (!absolute) { ay = Ground(ax, az, center.y); }
                area = SlopeRules.Between(area, ax - center.x, az - center.z);
                // The drop is the target height minus the centre height, and the centre moves to
                // the midpoint: centre height 10 and target 16 give a drop of 6 and a centre
                // height of 13.
                drop = ay - center.y;
                center = new Vector3((center.x + ax) * 0.5f, (center.y + ay) * 0.5f, (center.z + az) * 0.5f);
            }

            TerrainEdit edit;
            if (!TerrainRules.TryEdit(args, center.y, out edit)) { return usage; }
            if (edit.Slope)
            {
                // A slope with no height of its own takes the drop from "to"; with neither, the
                // command fails. Its angle defaults to the area angle.
                if (float.IsNaN(edit.SlopeHeight)) { edit.SlopeHeight = drop; }
                if (float.IsNaN(edit.SlopeHeight)) { return usage; }
                if (float.IsNaN(edit.SlopeAngle)) { edit.SlopeAngle = area.AngleDegrees; }
            }

            if (args.Has("step"))
            {
                float[] direction = new float[3];
                if (!CyriBex.Core.AdminArgs.TryNumbers(args.Get("step"), direction)) { return usage; }
                float ahead, across, rise;
                SlopeRules.Step(area, direction[0], direction[1], direction[2], edit.Slope ? edit.SlopeHeight : 0f,
                    out ahead, out across, out rise);
                // The forward result is added to X, the sideways result to Z and the rise to
                // height. A level with no value follows the rise, and a level cancels the slope.
                center += new Vector3(ahead, rise, across);
                if (edit.Level && args.Get("level").Length == 0) { edit.LevelY += rise; }
                if (edit.Level) { edit.Slope = false; }
            }

            List<List<RoutePoint>> routes = null;
            // Without routes the bounds are the square around the centre padded by the reach plus
            // 1.
            float boundsX0 = center.x - area.Reach - 1f, boundsX1 = center.x + area.Reach + 1f,
                boundsZ0 = center.z - area.Reach - 1f, boundsZ1 = center.z + area.Reach + 1f;
            if (routed)
            {
                List<RoutePoint> route = new List<RoutePoint>();
                // A given "from" point starts the route, followed by every "point" value and then
                // every "p" value. The check runs before each add, so a route can hold at most 64
                // points.
                if (explicitCenter) { route.Add(new RoutePoint(center.x, center.z, center.y)); }
                List<string> definitions = new List<string>(args.All("point"));
                definitions.AddRange(args.All("p"));
                foreach (string definition in definitions)
                {
                    float x, z, y;
                    bool absolute;
                    if (!AdminRules.TryPoint(definition, out x, out z, out y, out absolute) || route.Count >= RouteRules.MaxPoints) { return usage; }
                    route.Add(new RoutePoint(x, z, absolute ? y : Ground(x, z, center.y)));
                }
                if (route.Count < 2) { return usage; }
                routes = new List<List<RoutePoint>>();
                // Each of path, arc and curve adds its own route, so several can be given
                // together.
                if (args.Has("path")) { routes.Add(route); }
                if (args.Has("arc")) { routes.Add(RouteRules.Arcs(route)); }
                if (args.Has("curve")) { routes.Add(RouteRules.Curve(route)); }
                // Route bounds are rebuilt from every point of every route, padded by MaxX plus 1.
                boundsX0 = boundsZ0 = float.MaxValue;
                boundsX1 = boundsZ1 = float.MinValue;
                foreach (List<RoutePoint> one in routes)
                {
                    foreach (RoutePoint point in one)
                    {
                        boundsX0 = Mathf.Min(boundsX0, point.X - area.MaxX - 1f); boundsX1 = Mathf.Max(boundsX1, point.X + area.MaxX + 1f);
                        boundsZ0 = Mathf.Min(boundsZ0, point.Z - area.MaxX - 1f); boundsZ1 = Mathf.Max(boundsZ1, point.Z + area.MaxX + 1f);
                    }
                }
            }

            // With routes and an empty level value, each vertex levels to the height of its
            // nearest qualifying route.
            bool levelAtPoints = routed && edit.Level && args.Get("level").Length == 0;
            int block = TerrainRules.BlockCheck(args.Get("blockcheck"));
            if (block < 0) { return usage; }

            WorldChange record = new WorldChange();
            int edited = 0;
            // The static list is copied first, so changes to it during the edits do not disturb
            // the loop.
            foreach (Heightmap hmap in new List<Heightmap>(Heightmap.s_heightmaps))
            {
                if (hmap == null || hmap.IsDistantLod || hmap.m_buildData == null) { continue; }
                // Span is half the map's side in world units; maps whose square misses the bounds
                // are skipped.
                float span = hmap.m_width * hmap.m_scale * 0.5f;
                Vector3 origin = hmap.transform.position;
                if (origin.x + span < boundsX0 || origin.x - span > boundsX1 ||
                    origin.z + span < boundsZ0 || origin.z - span > boundsZ1) { continue; }

                TerrainComp compiler = hmap.GetAndCreateTerrainCompiler();
                if (compiler == null || !compiler.m_initialized || compiler.m_nview == null || !compiler.m_nview.IsValid()) { continue; }
                compiler.m_nview.ClaimOwnership();
                Tile before = Tile.Of(compiler);
                // Vertices per row are width plus 1, so with width 64 the vertex at column 2, row
                // 1 has index 67.
                int side = hmap.m_width + 1;
                bool any = false;
                for (int iz = 0; iz < side; iz++)
                {
                    for (int ix = 0; ix < side; ix++)
                    {
                        // The middle vertex sits on the map origin; with width 64 and scale 1,
                        // column 0 lies 32 units west of it.
                        float x = origin.x + ((ix - hmap.m_width * 0.5f) * hmap.m_scale);
                        float z = origin.z + ((iz - hmap.m_width * 0.5f) * hmap.m_scale);
                        float dx = x - center.x, dz = z - center.z;
                        TerrainEdit vertexEdit = edit;
                        float fraction;
                        if (routes != null)
                        {
                            // Among routes that pass the inside test, the closest wins and ties
                            // keep the earlier route. A vertex outside every route is skipped.
                            float nearest = float.MaxValue;
                            foreach (List<RoutePoint> route in routes)
                            {
                                float at, height;
                                bool follows;
                                RouteRules.Nearest(route, x, z, out at, out height, out follows);
                                if (at >= nearest || !RouteRules.Inside(at, follows, area.MinX, area.MaxX, area.Rect)) { continue; }
                                nearest = at;
                                if (levelAtPoints) { vertexEdit.LevelY = height; }
                            }
                            if (nearest == float.MaxValue) { continue; }
                            // The blend fraction is distance over MaxX, e.g. 1 over 4 gives 0.25.
                            fraction = area.MaxX <= 0f ? 0f : nearest / area.MaxX;
                        }
                        else
                        {
                            // The height band is not applied to vertices, since the offset is
                            // tested with zero height.
                            if (!AreaRules.Inside(area, dx, dz, 0f)) { continue; }
                            fraction = AreaRules.Fraction(area, dx, dz);
                            if (edit.Slope)
                            {
                                // A slope is carried out as a level to a height that varies with
                                // each vertex's position along the slope angle.
                                vertexEdit.Level = true;
                                vertexEdit.LevelY = center.y + SlopeRules.Rise(edit.SlopeHeight,
                                    SlopeRules.Along(dx, dz, edit.SlopeAngle), SlopeRules.Extent(area, edit.SlopeAngle));
                            }
                        }
                        // The chance is rolled once per vertex that is inside the shape.
                        if (!AreaRules.Chosen(area, Random.value)) { continue; }
                        // Block 1 skips blocked points; any other positive value skips unblocked
                        // ones.
                        if (block != 0 && zones.IsBlocked(new Vector3(x, 0f, z)) == (block == 1)) { continue; }

                        int index = iz * side + ix;
                        // Current height is clamped to within 8 of the base: base 20 with level
                        // delta 10 reads as 28.
                        float baseHeight = hmap.m_buildData.m_baseHeights[index] + origin.y;
                        float current = Mathf.Clamp(baseHeight + compiler.m_levelDelta[index] + compiler.m_smoothDelta[index],
                            baseHeight - TerrainRules.DigLimit, baseHeight + TerrainRules.DigLimit);
                        if (!TerrainRules.Included(edit, current)) { continue; }
                        // Reset clears deltas and flags first, so a height or paint change in the
                        // same command is written over the cleared state.
                        if (edit.Reset)
                        {
                            compiler.m_levelDelta[index] = 0f; compiler.m_smoothDelta[index] = 0f;
                            compiler.m_modifiedHeight[index] = false; compiler.m_modifiedPaint[index] = false;
                        }
                        if (edit.ChangesHeight)
                        {
                            float weight = TerrainRules.Weight(fraction, edit.Smooth);
                            // The new height is stored wholly in the level delta, and the smooth
                            // delta is zeroed.
                            compiler.m_levelDelta[index] = TerrainRules.Height(vertexEdit, current, baseHeight, weight) - baseHeight;
                            compiler.m_smoothDelta[index] = 0f;
                            compiler.m_modifiedHeight[index] = true;
                        }
                        if (edit.Paint != 0)
                        {
                            Color existing = compiler.m_paintMask[index];
                            float red, green, blue, alpha;
                            TerrainRules.Paint(edit, existing.r, existing.g, existing.b, existing.a, out red, out green, out blue, out alpha);
                            compiler.m_paintMask[index] = new Color(red, green, blue, alpha);
                            compiler.m_modifiedPaint[index] = true;
                        }
                        // Every vertex that passed all tests is counted, whichever changes the
                        // edit makes.
                        any = true;
                        edited++;
                    }
                }
                // Maps with no changed vertex are neither published nor recorded.
                if (!any) { continue; }
                // Route edits refresh a square of 1.5 times the half side around the map origin.
                // Area edits refresh the reach plus 1 around the centre.
                if (routes != null) { Publish(compiler, origin, span * 1.5f); }
                else { Publish(compiler, center, area.Reach + 1f); }
                record.Terrain.Add(new Step { Compiler = compiler.m_nview.GetZDO().m_uid, Before = before, After = Tile.Of(compiler) });
            }
            // The record is handed on even when no map was changed.
            AdminUndo.Record(record);
            return CyriBex.Core.Lang.T("cheats.admin_terrain", "Terrain points changed: {0}.", edited);
        }
    }
}
