/*
 * Turns marked points into a dense chain of points about one unit apart on the ground, either as a
 * smooth spline or as a chain of tangent circular arcs. It then measures a spot against that
 * chain. Both builders return a new list that starts at the first mark and fill it by sampling
 * Spline or Sweep. Nearest walks the resulting pieces to find the closest ground distance, the
 * height at that spot and whether it lies beyond either end. Inside uses those results to test
 * membership in a band around the route.
 */
using System;
using System.Collections.Generic;

namespace CyriBex.Cheats
{
    public struct RoutePoint
    {
        /// <summary>
        /// X and Z are the ground plane and Y is the height; the constructor takes them in this
        /// same X, Z, Y order.
        /// </summary>
        public float X, Z, Y;
        public RoutePoint(float x, float z, float y) { X = x; Z = z; Y = y; }
    }

    public static class RouteRules
    {
        public const int MaxPoints = 64;
        /// <summary>
        /// Target spacing between generated points, in X/Z units; Curve and Sweep divide a length
        /// by it to get their sample counts.
        /// </summary>
        public const float Piece = 1f;

        /// <summary>
        /// Ground distance only: Y is ignored, so a steep segment gets as many samples as a flat
        /// one of the same ground length.
        /// </summary>
        private static float Distance(RoutePoint a, RoutePoint b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        /// <summary>
        /// Builds a Catmull-Rom curve through every mark, using the end mark itself as the missing
        /// neighbour at each end (the Math.Max/Math.Min clamps). An empty input gives an empty
        /// list, and a single mark gives just that mark.
        /// </summary>
        public static List<RoutePoint> Curve(IReadOnlyList<RoutePoint> points)
        {
            var curved = new List<RoutePoint>();
            if (points.Count == 0) return curved;
            curved.Add(points[0]);
            for (var i = 0; i + 1 < points.Count; i++)
            {
                var a = points[Math.Max(0, i - 1)];
                var b = points[i];
                var c = points[i + 1];
                var d = points[Math.Min(points.Count - 1, i + 2)];
                // The sample count follows the ground length: a segment 2.5 long gives ceil(2.5) =
                // 3 samples, at t = 1/3, 2/3 and 1. A zero-length segment still gets one sample.
                var steps = Math.Max(1, (int)Math.Ceiling(Distance(b, c) / Piece));
                // Starting at step 1 skips t = 0, which would repeat the previous segment's last
                // point; t = 1 lands exactly on mark c.
                for (var step = 1; step <= steps; step++)
                {
                    var t = step / (float)steps;
                    curved.Add(new RoutePoint(Spline(a.X, b.X, c.X, d.X, t), Spline(a.Z, b.Z, c.Z, d.Z, t), Spline(a.Y, b.Y, c.Y, d.Y, t)));
                }
            }
            return curved;
        }

        private static float Spline(float a, float b, float c, float d, float t)
        {
            // With uniform Catmull-Rom weights the terms reduce to b at t = 0 and to c at t = 1,
            // so the curve passes through every mark.
            return 0.5f * (2f * b + (c - a) * t + (2f * a - 5f * b + 4f * c - d) * t * t + (3f * b - a - 3f * c + d) * t * t * t);
        }

        // The place is a circle through the first three marks, walked in arcs.
        public static List<RoutePoint> Arcs(IReadOnlyList<RoutePoint> points)
        {
            var curved = new List<RoutePoint>();
            // With fewer than three marks no circle can be fitted, so the marks are returned as
            // they are.
            if (points.Count < 3)
            {
                curved.AddRange(points);
                return curved;
            }
            curved.Add(points[0]);

            float tangentX, tangentZ;
            double cx, cz;
            // Three marks on one line have no circle through them, so they are joined straight and
            // the last chord becomes the heading.
            if (!Circle(points[0], points[1], points[2], out cx, out cz))
            {
                curved.Add(points[1]);
                curved.Add(points[2]);
                tangentX = points[2].X - points[1].X;
                tangentZ = points[2].Z - points[1].Z;
            }
            else
            {
                var angle0 = Math.Atan2(points[0].Z - cz, points[0].X - cx);
                var angle1 = Math.Atan2(points[1].Z - cz, points[1].X - cx);
                var angle2 = Math.Atan2(points[2].Z - cz, points[2].X - cx);
                // Gives the angles of marks 1 and 2 counterclockwise from mark 0, each in [0, 2π).
                // If mark 2 comes first counterclockwise, the path must run clockwise, so both
                // angles are shifted by -2π and become negative.
                var first = Wrap(angle1 - angle0);
                var second = Wrap(angle2 - angle0);
                if (second < first)
                {
                    first -= 2 * Math.PI;
                    second -= 2 * Math.PI;
                }
                var radius = Math.Sqrt((points[0].X - cx) * (points[0].X - cx) + (points[0].Z - cz) * (points[0].Z - cz));
                // Two sweeps, so the height is interpolated separately from mark 0 to 1 and from 1
                // to 2.
                Sweep(curved, cx, cz, radius, angle0, first, points[0].Y, points[1].Y);
                Sweep(curved, cx, cz, radius, angle0 + first, second - first, points[1].Y, points[2].Y);
                var end = angle0 + second;
                // A circle's counterclockwise tangent at angle θ is (-sin θ, cos θ); sense flips
                // it for a clockwise sweep so the heading follows the direction of travel.
                var sense = second >= 0 ? 1d : -1d;
                tangentX = (float)(-Math.Sin(end) * sense);
                tangentZ = (float)(Math.Cos(end) * sense);
            }

            // Each later mark is reached by an arc that leaves the previous mark along the current
            // heading, so the chain has no corners.
            for (var i = 3; i < points.Count; i++)
            {
                var from = points[i - 1];
                var to = points[i];
                var length = Math.Sqrt(tangentX * tangentX + tangentZ * tangentZ);
                var unitX = length > 0 ? tangentX / length : 0.0;
                // A zero heading falls back to +Z.
                var unitZ = length > 0 ? tangentZ / length : 1.0;
                var chordX = to.X - from.X;
                var chordZ = to.Z - from.Z;
                // Takes the dot product of the chord with the left normal (-unitZ, unitX), whose
                // sign gives the side of the mark. Near zero the mark is straight ahead or behind,
                // and a straight piece is used.
                var cross = chordX * -unitZ + chordZ * unitX;
                if (Math.Abs(cross) < 0.001)
                {
                    curved.Add(to);
                    tangentX = chordX;
                    tangentZ = chordZ;
                    continue;
                }
                // Signed radius of the circle that touches the heading at from and passes through
                // to: |chord|² / (2·cross). For example, from (0,0) with heading (0,1) to (2,2)
                // gives cross -2 and turn -2, so the centre is (2,0), on the right.
                var turn = (chordX * chordX + chordZ * chordZ) / (2 * cross);
                var centerX = from.X - unitZ * turn;
                var centerZ = from.Z + unitX * turn;
                var start = Math.Atan2(from.Z - centerZ, from.X - centerX);
                var sweep = Wrap(Math.Atan2(to.Z - centerZ, to.X - centerX) - start);
                // Wrap gives a counterclockwise sweep, but a centre on the right means clockwise
                // travel. In the example, π/2 - π wraps to 3π/2 and becomes -π/2, a quarter turn
                // right.
                if (turn < 0) sweep -= 2 * Math.PI;
                // A tiny sweep counts as none; Sweep then still adds one point, at from's position
                // with to's height.
                if (Math.Abs(sweep) < 1e-6) sweep = 0;
                Sweep(curved, centerX, centerZ, Math.Abs(turn), start, sweep, from.Y, to.Y);
                var normal = turn >= 0 ? 1d : -1d;
                var heading = start + sweep;
                // Heading at the arc's end; in the example it becomes (1, 0), facing +X after the
                // right turn.
                tangentX = (float)(-Math.Sin(heading) * normal);
                tangentZ = (float)(Math.Cos(heading) * normal);
            }
            return curved;
        }

        /// <summary>
        /// Maps any angle into [0, 2π); C#'s % keeps the dividend's sign, so negative remainders
        /// need 2π added.
        /// </summary>
        private static double Wrap(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        private static void Sweep(List<RoutePoint> line, double cx, double cz, double radius, double start, double turn, float fromY, float toY)
        {
            // Takes one sample per unit of arc length (angle times radius): a quarter turn of
            // radius 2 is about 3.14 long and gets 4 samples. The start point is not added, since
            // the line already ends there.
            var steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(turn) * radius / Piece));
            for (var step = 1; step <= steps; step++)
            {
                var t = step / (double)steps;
                var angle = start + turn * t;
                line.Add(new RoutePoint((float)(cx + Math.Cos(angle) * radius), (float)(cz + Math.Sin(angle) * radius), (float)(fromY + (toY - fromY) * t)));
            }
        }

        /// <summary>
        /// Finds the centre of the circle through three marks in the XZ plane. The denominator is
        /// four times the signed triangle area, so near-collinear marks return false with the
        /// centre left at (0,0).
        /// </summary>
        private static bool Circle(RoutePoint a, RoutePoint b, RoutePoint c, out double cx, out double cz)
        {
            cx = cz = 0;
            double ax = a.X, az = a.Z, bx = b.X, bz = b.Z, px = c.X, pz = c.Z;
            var denominator = 2 * (ax * (bz - pz) + bx * (pz - az) + px * (az - bz));
            if (Math.Abs(denominator) < 0.0001) return false;
            var a2 = ax * ax + az * az;
            var b2 = bx * bx + bz * bz;
            var p2 = px * px + pz * pz;
            cx = (a2 * (bz - pz) + b2 * (pz - az) + p2 * (az - bz)) / denominator;
            cz = (a2 * (px - bx) + b2 * (ax - px) + p2 * (bx - ax)) / denominator;
            return true;
        }

        // Every piece is a short straight segment: measuring against the points alone would
        // miss the middle of an arc, whose chord cuts across the climb.
        public static bool Nearest(IReadOnlyList<RoutePoint> line, float x, float z, out float distance, out float height, out bool pastEnd)
        {
            distance = float.MaxValue;
            height = 0;
            pastEnd = false;
            // An empty line returns false, with distance left at float.MaxValue.
            if (line.Count == 0) return false;
            if (line.Count == 1)
            {
                distance = (float)Math.Sqrt((x - line[0].X) * (x - line[0].X) + (z - line[0].Z) * (z - line[0].Z));
                height = line[0].Y;
                return true;
            }
            // Earlier pieces win ties, because only a strictly smaller distance replaces the best.
            for (var i = 0; i + 1 < line.Count; i++)
            {
                var a = line[i];
                var b = line[i + 1];
                var dx = b.X - a.X;
                var dz = b.Z - a.Z;
                var length2 = dx * dx + dz * dz;
                // A repeated mark gives a piece of no length at all.
                var raw = length2 <= 0 ? 0f : ((x - a.X) * dx + (z - a.Z) * dz) / length2;
                // raw is the projection along the piece in piece lengths. Clamping it gives the
                // closest point on the piece, while the unclamped value shows whether the spot
                // lies beyond an end.
                var t = Math.Max(0, Math.Min(1, raw));
                var px = a.X + dx * t - x;
                var pz = a.Z + dz * t - z;
                var d = (float)Math.Sqrt(px * px + pz * pz);
                if (d >= distance) continue;
                distance = d;
                height = a.Y + (b.Y - a.Y) * t;
                // Only the first piece before its start, or the last piece after its end, counts
                // as past the end; a spot beyond a middle joint does not.
                pastEnd = (i == 0 && raw < 0) || (i == line.Count - 2 && raw > 1);
            }
            return true;
        }

        // A route ends where it was drawn, so past an end point there is no region at all —
        // not a cylinder that rounds each end off like a bead.
        public static bool Inside(float distance, bool pastEnd, float inner, float outer, bool flatEnds)
        {
            // Both bounds are inclusive; with flatEnds false, spots past the ends stay in when in
            // range.
            return distance <= outer && distance >= inner && !(flatEnds && pastEnd);
        }
    }
}
