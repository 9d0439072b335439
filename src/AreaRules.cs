/*
 * Holds the footprint the admin tools act in and the rules that read it. TryArea parses arguments
 * into an Area and leaves Given false when no shape is named. Inside tests offsets from the
 * centre, Fraction gives the blend distance, Chosen applies the chance roll and Point turns two
 * random draws into a placement. Rectangles are turned by the area angle in Inside and Fraction,
 * and Point applies the inverse turn, so the two agree.
 */
using System;

namespace CyriBex.Cheats
{
    /// <summary>The shape the administrative terrain tools act in: a circle or ring, or a rectangle with an optional
    /// inner hole, turned by an angle in degrees counter-clockwise from East, with a height band around the centre.</summary>
    public struct Area
    {
        /// <summary>Whether a shape was given at all.</summary>
        public bool Given;
        /// <summary>True for a rectangle, false for a circle.</summary>
        public bool Rect;
        /// <summary>Inner and outer half dimensions; for a circle only the X pair is used as inner and outer radius.</summary>
        public float MinX, MaxX, MinZ, MaxZ;
        /// <summary>Counter-clockwise from East.</summary>
        public float AngleDegrees;
        /// <summary>The tool's height band: only things within this distance above or below the centre take effect.</summary>
        public float Height;
        /// <summary>The chance each thing inside the footprint has to take the effect.</summary>
        public float Chance;

        /// <summary>The farthest distance from the centre a thing may lie and still be inside the footprint.</summary>
        public float Reach => Rect ? (float)Math.Sqrt((MaxX * MaxX) + (MaxZ * MaxZ)) : MaxX;
    }

    /// <summary>The geometry of the administrative terrain and environment tools: which things lie inside the area
    /// and how far each is from the centre.</summary>
    public static class AreaRules
    {
        /// <summary>The height band used when none is given.</summary>
        public const float DefaultHeight = 1000f;

        /// <summary>Reads the tool's own arguments into one footprint: circle or rectangle, an optional angle and a
        /// chance between nothing and everything inside it.</summary>
        public static bool TryArea(CyriBex.Core.AdminArgs args, out Area area)
        {
            // Defaults are the 1000 height band and a chance of 1.
            area = new Area { Height = args.Float("height", DefaultHeight), Chance = 1f };
            if (args.Has("chance"))
            {
                float first, second;
                // Only the first number of the range is kept, and it must lie between 0 and 1.
                if (!CyriBex.Core.AdminArgs.TryRange(args.Get("chance"), out first, out second) || first < 0f || first > 1f) { return false; }
                area.Chance = first;
            }

            // An angle given as a compass direction turns into the equivalent counter-clockwise angle.
            if (args.Has("angle") && !args.TryFloat("angle", out area.AngleDegrees) && !SlopeRules.TryCompass(args.Get("angle"), out area.AngleDegrees))
            { return false; }

            // Either circle, radius or rect followed by one or two ranges of half dimensions.
            string circle = args.Get("radius") ?? args.Get("circle");
            string rect = args.Get("rect");
            // Naming both a circle and a rectangle fails.
            if (circle != null && rect != null) { return false; }
            if (circle != null)
            {
                // The inner radius must be at least 0 and the outer above 0. Equal values give a
                // solid circle, e.g. 5 to 5 becomes 0 to 5, and the outer radius is capped at 500.
                if (!CyriBex.Core.AdminArgs.TryRange(circle, out area.MinX, out area.MaxX) || area.MinX < 0f || area.MaxX <= 0f) { return false; }
                if (area.MinX == area.MaxX) { area.MinX = 0f; }
                area.MaxX = Math.Min(area.MaxX, AdminRules.MaxRadius);
                area.Given = true;
            }
            else if (rect != null)
            {
                // One range makes a square using the same bounds on both axes; more than two
                // comma-separated parts fail.
                string[] parts = rect.Split(',');
                if (parts.Length > 2 || !CyriBex.Core.AdminArgs.TryRange(parts[0], out area.MinX, out area.MaxX)) { return false; }
                if (parts.Length == 2) { if (!CyriBex.Core.AdminArgs.TryRange(parts[1], out area.MinZ, out area.MaxZ)) { return false; } }
                else { area.MinZ = area.MinX; area.MaxZ = area.MaxX; }
                if (area.MinX < 0f || area.MinZ < 0f || area.MaxX <= 0f || area.MaxZ <= 0f) { return false; }
                if (area.MinX == area.MaxX) { area.MinX = 0f; }
                if (area.MinZ == area.MaxZ) { area.MinZ = 0f; }
                area.MaxX = Math.Min(area.MaxX, AdminRules.MaxRadius);
                area.MaxZ = Math.Min(area.MaxZ, AdminRules.MaxRadius);
                area.Rect = area.Given = true;
            }
            // Returns true even when no shape was named; callers check Given.
            return true;
        }

        /// <summary>True when the offset lies inside the footprint and the height band. For the rectangle the
        /// offset is turned by the area angle; for the circle MinX and MaxX are the inner and outer radius.</summary>
        public static bool Inside(Area area, float dx, float dz, float dy)
        {
            // An area with no shape contains nothing.
            if (!area.Given || Math.Abs(dy) > area.Height) { return false; }
            if (!area.Rect)
            {
                // Both ring bounds are inclusive.
                double reach = Math.Sqrt((dx * dx) + (dz * dz));
                return reach <= area.MaxX && reach >= area.MinX;
            }

            double angle = area.AngleDegrees * Math.PI / 180.0;

            // Distance along the rectangle's first axis, rounded: quarter turns are not exact.
            double along = Math.Round(Math.Abs((dx * Math.Cos(angle)) - (dz * Math.Sin(angle))), 4);

            // Distance along its second axis.
            double across = Math.Round(Math.Abs((dx * Math.Sin(angle)) + (dz * Math.Cos(angle))), 4);
            if (along > area.MaxX || across > area.MaxZ) { return false; }
            // With a hole, a point counts when either axis reaches its inner half-size. With inner
            // halves 2 and 2, offsets of 1 and 1 fall in the hole, while 3 and 1 are inside.
            return area.MinX <= 0f && area.MinZ <= 0f || along >= area.MinX || across >= area.MinZ;
        }

        /// <summary>The distance fraction used for blending at the footprint's border.</summary>
        public static float Fraction(Area area, float dx, float dz)
        {
            if (!area.Rect)
            {
                // Distance over the outer radius, capped at 1: radius 10 and distance 5 give 0.5.
                return area.MaxX <= 0f ? 0f : (float)Math.Min(1.0, Math.Sqrt((dx * dx) + (dz * dz)) / area.MaxX);
            }

            double angle = area.AngleDegrees * Math.PI / 180.0;
            double along = Math.Abs((dx * Math.Cos(angle)) - (dz * Math.Sin(angle)));
            double across = Math.Abs((dx * Math.Sin(angle)) + (dz * Math.Cos(angle)));
            // The larger of the two axis fractions, capped at 1: halves 4 and 2 with offsets 2 and
            // 1.5 give 0.75.
            return (float)Math.Min(1.0, Math.Max(area.MaxX <= 0f ? 0.0 : along / area.MaxX, area.MaxZ <= 0f ? 0.0 : across / area.MaxZ));
        }

        /// <summary>True when a thing takes the effect at the chances roll: a draw below the chance.</summary>
        public static bool Chosen(Area area, double roll)
        {
            // A chance of 1 or more passes every roll; otherwise the roll must be strictly below
            // it.
            return area.Chance >= 1f || roll < area.Chance;
        }

        /// <summary>A placement inside the footprint for two uniform random draws between 0 and 1.</summary>
        public static void Point(Area area, double a, double b, out float dx, out float dz)
        {
            if (!area.Rect)
            {
                float inner = area.MinX, outer = area.MaxX;
                // Taking the square root spreads draws evenly over the ring's area: inner 0, outer
                // 10 and a draw of 0.25 give distance 5.
                double distance = Math.Sqrt(inner * inner + (a * ((outer * outer) - (inner * inner))));
                double turn = b * Math.PI * 2.0;
                dx = (float)(Math.Sin(turn) * distance);
                dz = (float)(Math.Cos(turn) * distance);
                return;
            }

            // Each draw maps to the range from minus to plus the half size, e.g. 0.75 with half
            // size 4 gives 2.
            double x = ((a * 2.0) - 1.0) * area.MaxX, z = ((b * 2.0) - 1.0) * area.MaxZ;

            // A draw inside the inner hole is pushed out to the hole's nearest edge.
            if (area.MinX > 0f || area.MinZ > 0f)
            {
                if (Math.Abs(x) < area.MinX && Math.Abs(z) < area.MinZ)
                {
                    // The point moves along the axis whose hole edge is nearer: with inner halves
                    // 2 and 2, x 1.5 and z 0.5 becomes x 2.
                    if (area.MinX - Math.Abs(x) < area.MinZ - Math.Abs(z)) { x = x < 0f ? -area.MinX : area.MinX; }
                    else { z = z < 0f ? -area.MinZ : area.MinZ; }
                }
            }
            double angle = area.AngleDegrees * Math.PI / 180.0;
            // This is the inverse of the turn in Inside, so Inside measures exactly x and z for
            // the returned offset.
            dx = (float)((x * Math.Cos(angle)) + (z * Math.Sin(angle)));
            dz = (float)((-x * Math.Sin(angle)) + (z * Math.Cos(angle)));
        }
    }
}
