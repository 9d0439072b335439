/*
 * Computes where to put a w by h screen panel so that it avoids occupied rectangles. The boxes
 * array is flat, with four floats per box (left, top, right, bottom) and count boxes. Y grows
 * downward, so top is less than bottom. Hits is the overlap test and Free applies it to every box.
 * Place, PlaceOnScreen and PlaceUnderCompass each use these two tests to search for a spot in
 * their own way, and all of them keep Gap as the margin from boxes.
 */
using System;

namespace CyriBex.Cheats
{
    public static class FlagPlaceRules
    {
        /// <summary>
        /// Margin kept between the panel and any box or screen edge it is moved against, in the
        /// same units as the boxes.
        /// </summary>
        public const float Gap = 8f;

        /// <summary>
        /// Centres the panel on centre, then keeps sliding it down below the lowest box it
        /// overlaps. For example, with centre 500, w 100, top 20 and h 30, ox is 450; a box
        /// (400,10,600,50) is hit, so oy becomes 58, the next pass finds no hit and the method
        /// returns true.
        /// </summary>
        public static bool PlaceUnderCompass(float centre, float top, float w, float h,
            float[] boxes, int count, float width, float height, float floor, out float ox, out float oy)
        {
            ox = centre - w * 0.5f;
            oy = top;
            // A positive floor caps the usable bottom; zero or a negative value means the full
            // height.
            float bottom = floor > 0f ? Math.Min(height, floor) : height;
            if (w <= 0f || h <= 0f || ox < 0f || ox + w > width || top < 0f)
            {
                return false;
            }
            // The search is limited to count+1 passes, and it fails if the panel is still moving
            // after that.
            for (int pass = 0; pass <= count; pass++)
            {
                if (oy + h > bottom)
                {
                    return false;
                }
                float lowest = oy;
                for (int i = 0; i < count; i++)
                {
                    int j = i * 4;
                    if (Hits(ox, oy, w, h, boxes[j], boxes[j + 1], boxes[j + 2], boxes[j + 3]))
                    {
                        lowest = Math.Max(lowest, boxes[j + 3] + Gap);
                    }
                }
                // Exact equality is reliable here because lowest only ever takes a value larger
                // than oy.
                if (lowest == oy)
                {
                    return true;
                }
                oy = lowest;
            }
            return false;
        }

        /// <summary>Strict box overlap with touching edges allowed; empty boxes never hit.</summary>
        public static bool Hits(float x, float y, float w, float h,
            float left, float top, float right, float bottom)
        {
            if (w <= 0f || h <= 0f || right <= left || bottom <= top)
            {
                return false;
            }
            return x < right && x + w > left && y < bottom && y + h > top;
        }

        public static bool PlaceOnScreen(float x, float y, float w, float h,
            float[] boxes, int count, float width, float height, float floor,
            out float ox, out float oy)
        {
            // Degenerate sizes fail at once and report (0,0).
            if (w <= 0f || h <= 0f || width <= 0f || height <= 0f)
            {
                ox = oy = 0f;
                return false;
            }
            // Place does not check the screen bottom, so its suggestion is tested against the full
            // bounds below.
            Place(x, y, w, h, boxes, count, width, floor, out ox, out oy);
            float bottom = floor > 0f ? Math.Min(height, floor) : height;
            bool Fits(float cx, float cy)
            {
                return cx >= 0f && cy >= 0f && cx + w <= width && cy + h <= bottom && Free(cx, cy, w, h, boxes, count);
            }
            if (Fits(ox, oy))
            {
                return true;
            }
            // Candidate x values are, in order, centred, the left margin, the right margin, then
            // each box's left side (even i) and right side (odd i), with i/2 as the box index; y
            // uses 96, the top margin, above the bottom, then above or below each box. For
            // example, i=4 gives boxes[8]-w-Gap, left of box 2. The first fitting pair wins, and x
            // varies slowest.
            for (int i = -3; i < count * 2; i++)
            {
                float cx = i == -3 ? (width - w) / 2f : (i == -2 ? Gap : (i == -1 ? width - w - Gap : (i % 2 == 0 ? boxes[(i / 2) * 4] - w - Gap : boxes[(i / 2) * 4 + 2] + Gap)));
                for (int j = -3; j < count * 2; j++)
                {
                    float cy = j == -3 ? 96f : (j == -2 ? Gap : (j == -1 ? bottom - h - Gap : (j % 2 == 0 ? boxes[(j / 2) * 4 + 1] - h - Gap : boxes[(j / 2) * 4 + 3] + Gap)));
                    if (Fits(cx, cy))
                    {
                        ox = cx;
                        oy = cy;
                        return true;
                    }
                }
            }
            return false;
        }

        public static void Place(float x, float y, float w, float h,
            float[] boxes, int count, float limit, out float ox, out float oy)
        {
            // A floor of 0 means no floor.
            Place(x, y, w, h, boxes, count, limit, 0f, out ox, out oy);
        }

        public static void Place(float x, float y, float w, float h,
            float[] boxes, int count, float limit, float floor, out float ox, out float oy)
        {
            ox = x;
            oy = y;

            // Keeps the requested spot if it lies within limit, sits wholly above the topmost box
            // and is free. Otherwise it tries the column at the leftmost box edge. minLeft and
            // minTop may come from different boxes.
            if (count > 0 && limit > 0f)
            {
                float minLeft = boxes[0], minTop = boxes[1];
                for (int i = 1; i < count; i++)
                {
                    minLeft = Math.Min(minLeft, boxes[i * 4]);
                    minTop = Math.Min(minTop, boxes[i * 4 + 1]);
                }
                if (x >= 0f && x + w <= limit && y >= 0f && y + h <= minTop && Free(x, y, w, h, boxes, count))
                {
                    return;
                }
                // Finds the highest top among the boxes that overlap the column [minLeft,
                // minLeft+w), so the panel can sit Gap above them.
                float columnTop = float.PositiveInfinity;
                for (int i = 0; i < count; i++)
                {
                    if (boxes[i * 4] < minLeft + w && boxes[i * 4 + 2] > minLeft)
                    {
                        columnTop = Math.Min(columnTop, boxes[i * 4 + 1]);
                    }
                }
                float dy = columnTop - Gap - h;
                if (minLeft >= 0f && dy >= 0f && minLeft + w <= limit && Free(minLeft, dy, w, h, boxes, count))
                {
                    ox = minLeft;
                    oy = dy;
                    return;
                }
            }

            bool pushed = false;
            // Each overlapping box pushes the panel to its right edge plus Gap. This repeats for
            // at most count passes until a pass moves nothing.
            for (int pass = 0; pass < count; pass++)
            {
                bool moved = false;
                for (int i = 0; i < count; i++)
                {
                    int j = i * 4;
                    if (Hits(ox, oy, w, h, boxes[j], boxes[j + 1], boxes[j + 2], boxes[j + 3]))
                    {
                        ox = boxes[j + 2] + Gap;
                        moved = pushed = true;
                    }
                }
                if (!moved)
                {
                    break;
                }
            }
            // Finishes here when there was no push, when there is no limit, or when the pushed
            // panel still fits inside limit.
            if (!pushed || limit <= 0f || ox + w <= limit)
            {
                return;
            }

            bool wrapped = false;
            float bestX = x, bestY = y;
            // Wrap search over the columns (the original x, or right of each box) and rows (the
            // original y, or below each box). It keeps the smallest free y at or below the
            // requested y and above the floor; on a tie it keeps the x nearest the original.
            for (int i = -1; i < count; i++)
            {
                float cx = i < 0 ? x : boxes[i * 4 + 2] + Gap;
                if (cx < 0f || cx + w > limit)
                {
                    continue;
                }
                // Once a spot exists in the original column, every other column is skipped, so
                // that column wins even when other columns offer a higher spot.
                if (wrapped && bestX == x && cx != x)
                {
                    continue;
                }
                for (int j = -1; j < count; j++)
                {
                    float cy = j < 0 ? y : boxes[j * 4 + 3] + Gap;
                    if (cy < y || (floor > 0f && cy + h > floor) || !Free(cx, cy, w, h, boxes, count))
                    {
                        continue;
                    }
                    if (wrapped && (cy > bestY || (cy == bestY && Math.Abs(cx - x) >= Math.Abs(bestX - x))))
                    {
                        continue;
                    }
                    wrapped = true;
                    bestX = cx;
                    bestY = cy;
                }
            }
            if (wrapped)
            {
                ox = bestX;
                oy = bestY;
                return;
            }

            // Last resort is to place the panel Gap below the lowest box bottom at the original x.
            // If that passes the floor, it is pulled up to floor-h, but never above y; this spot
            // is not tested against the boxes.
            float lowest = y;
            for (int i = 0; i < count; i++)
            {
                if (boxes[i * 4 + 3] > lowest)
                {
                    lowest = boxes[i * 4 + 3];
                }
            }
            ox = x;
            oy = lowest + Gap;
            if (floor > 0f && oy + h > floor)
            {
                oy = Math.Max(y, floor - h);
            }
        }

        /// <summary>
        /// True when no box overlaps; with count 0 it is always true.
        /// </summary>
        private static bool Free(float x, float y, float w, float h, float[] boxes, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (Hits(x, y, w, h, boxes[i * 4], boxes[i * 4 + 1], boxes[i * 4 + 2], boxes[i * 4 + 3]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
