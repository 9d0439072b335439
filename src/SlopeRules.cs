/*
 * Works out the geometry of a sloped area, using bearings in degrees measured clockwise from +Z,
 * with 90° along +X. A compass word becomes a bearing, and an offset is projected onto it. The
 * area's reach in that direction scales the projection into a height offset within half the slope
 * height either way. The remaining methods orient, resize and move the area using the same bearing
 * convention.
 */
using System;

namespace CyriBex.Cheats
{
    public static class SlopeRules
    {
        public static bool TryCompass(string text, out float degrees)
        {
            degrees = 0;
            // Matching ignores case; null is read as an empty string, falls to the default and
            // returns false.
            switch ((text ?? "").ToLowerInvariant())
            {
                case "n": degrees = 0; return true;
                case "ne": degrees = 45; return true;
                case "e": degrees = 90; return true;
                case "se": degrees = 135; return true;
                case "s": degrees = 180; return true;
                case "sw": degrees = 225; return true;
                case "w": degrees = 270; return true;
                case "nw": degrees = 315; return true;
                default: return false;
            }
        }

        public static float Along(float dx, float dz, float degrees)
        {
            var radians = degrees * Math.PI / 180.0;
            // Bearing 0 is +Z and 90 is +X, so 90° with dx 3 and dz 4 gives 3.
            return (float)(dx * Math.Sin(radians) + dz * Math.Cos(radians));
        }

        public static float Extent(Area area, float degrees)
        {
            // A non-rectangular area returns MaxX for any bearing.
            if (!area.Rect) return area.MaxX;
            var offAxis = (degrees - area.AngleDegrees) * Math.PI / 180.0;
            // Gives the rectangle's reach along the bearing, with MaxZ along its own angle and
            // MaxX across it. A bearing 90° off the area's angle gives MaxX, and one equal to it
            // gives MaxZ.
            return (float)(Math.Abs(Math.Cos(offAxis)) * area.MaxZ + Math.Abs(Math.Sin(offAxis)) * area.MaxX);
        }

        // The edges sit symmetrically about the middle: +/-height/2 at the extremes.
        public static float Rise(float height, float along, float extent)
        {
            // along is clamped to the extent: height 4, along 3 and extent 6 give a rise of 1. A
            // zero or negative extent gives no rise instead of dividing by zero.
            return extent <= 0 ? 0f : height * 0.5f * Math.Max(-1, Math.Min(1, along / extent));
        }

        public static Area Between(Area area, float dx, float dz)
        {
            // Half the span, since the max values are measured from the middle; a zero span
            // returns the area as given.
            var spread = (float)Math.Sqrt(dx * dx + dz * dz) * 0.5f;
            if (spread <= 0) return area;
            // atan2(dx, dz) matches Along's bearing convention.
            area.AngleDegrees = (float)(Math.Atan2(dx, dz) * 180.0 / Math.PI);
            if (area.Rect)
            {
                area.MaxZ = Math.Min(spread, AdminRules.MaxRadius);
                area.MinZ = 0;
            }
            else
            {
                area.MaxX = Math.Min(spread, AdminRules.MaxRadius);
                // Keeps MinX from exceeding the new MaxX.
                area.MinX = Math.Min(area.MinX, area.MaxX);
            }
            return area;
        }

        public static void Step(Area area, float forward, float right, float up, float slopeHeight, out float dx, out float dz, out float dy)
        {
            var size = (area.Rect ? area.MaxZ : area.MaxX) * 2f;
            var along = size * forward;
            var across = area.MaxX * 2f * right;
            var radians = area.AngleDegrees * Math.PI / 180.0;
            // forward moves along (sin, cos) and right along (cos, -sin), 90° clockwise from the
            // bearing. With angle 0, a size of 10 and forward 1, this gives dz 10.
            dx = (float)(along * Math.Sin(radians) + across * Math.Cos(radians));
            dz = (float)(along * Math.Cos(radians) - across * Math.Sin(radians));
            // A full step forward rises one slope height, so the next slope starts where this one
            // ends: with slopeHeight 4, forward 1 and up 0, dy is 4.
            dy = slopeHeight * (forward + up);
        }
    }
}
