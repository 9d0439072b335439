/*
 * Builds an ordered list of flag strings from gameplay toggle states, and maps each flag to a
 * display text through a key lookup and to an icon key. It also finds a free screen position for a
 * rectangle of width w and height h among other rectangles. PlaceOnScreen first asks Place for a
 * spot, then falls back to a grid of candidate positions. PlaceUnderCompass centres the rectangle
 * under a point and slides it vertically. All placement methods share Hits and Free for overlap
 * tests, and share Gap as the spacing kept from edges and boxes.
 */
namespace CyriBex.Cheats {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using CyriBex.Core;
  /// <summary>
  /// Every method reads boxes as count runs of four floats (left, top, right, bottom), with y
  /// growing downward, so moving below a box means its bottom plus Gap.
  /// </summary>
  public static class FlagPlaceRules {
    public const float Gap = 8f;
    /// <summary>
    /// The rectangle is centred on centre, so centre 500 with w 200 gives ox 400, and it fails if
    /// that spills past either side. depth is floor when floor is smaller than height. The first
    /// attempt slides downward from top; the second starts no lower than depth - h and slides
    /// upward.
    /// </summary>
    public static bool PlaceUnderCompass(float centre, float top, float w, float h, float[] boxes, int count, float width, float height, float? floor, out float ox, out float oy) {
      ox = centre - w * 0.5f;
      oy = top;
      var depth = Math.Min(height, floor ?? height);
      if(w <= 0f || h <= 0f || ox < 0f || ox + w > width || top < 0f) return false;
      return TryVerticalSeat(ox, top, w, h, boxes, count, depth, false, out oy)
        || TryVerticalSeat(ox, Math.Min(top, depth - h), w, h, boxes, count, depth, true, out oy);
    }
    /// <summary>
    /// Each pass jumps past every box hit at once, and a pass with no hit means the spot is
    /// settled. Example: w 100, h 40 at y 10 against box (0,0,200,30) moves to 30 + 8 = 38, and the
    /// next pass finds no hit, so it returns true. count + 1 passes bound the loop, so chains of
    /// stacked boxes can still fail.
    /// </summary>
    static bool TryVerticalSeat(float x, float y, float w, float h, float[] boxes, int count, float bottom, bool above, out float oy) {
      oy = y;
      for(var p = 0; p <= count; p++) {
        if(oy < 0f || oy + h > bottom) return false;
        var next = oy;
        for(var i = 0; i < count; i++) {
          var n = i * 4;
          if(!Hits(x, oy, w, h, boxes[n], boxes[n + 1], boxes[n + 2], boxes[n + 3])) continue;
          next = above ? Math.Min(next, boxes[n + 1] - h - Gap) : Math.Max(next, boxes[n + 3] + Gap);
        }
        // Exact float comparison is sound here because next differs from oy only when some box was
        // hit.
        if(next == oy) return true;
        oy = next;
      }
      return false;
    }
    public static bool Hits(float x, float y, float w, float h, float left, float top, float right, float bottom) {
      // Empty or inverted rectangles never overlap anything, and the strict comparisons let edges
      // touch without counting as a hit.
      if(w <= 0f || h <= 0f || right <= left || bottom <= top) return false;
      return x < right && x + w > left && y < bottom && y + h > top;
    }
    public static bool PlaceOnScreen(float x, float y, float w, float h, float[] boxes, int count, float width, float height, float floor, out float ox, out float oy) {
      if(w <= 0f || h <= 0f || width <= 0f || height <= 0f) { ox = oy = 0f; return false; }
      Place(x, y, w, h, boxes, count, width, floor, out ox, out oy);
      var bottom = floor > 0f ? Math.Min(height, floor) : height;
      bool Fits(float cx, float cy) { return cx >= 0f && cy >= 0f && cx + w <= width && cy + h <= bottom && Free(cx, cy, w, h, boxes, count); }
      if(Fits(ox, oy)) return true;
      // Columns and rows are tried column by column, and the first pair that fits wins. For k or j
      // of zero or more, the index divided by two picks a box; an even index places the rectangle
      // before that box, an odd one after it.
      for(var k = -3; k < count * 2; k++) {
        // Centre, left edge, right edge, then beside each box; for each, a fixed top, the top edge, the bottom edge, then above or below each box.
        var cx = k == -3 ? (width - w) / 2f : k == -2 ? Gap : k == -1 ? width - w - Gap : k % 2 == 0 ? boxes[k / 2 * 4] - w - Gap : boxes[k / 2 * 4 + 2] + Gap;
        for(var j = -3; j < count * 2; j++) {
          var cy = j == -3 ? 96f : j == -2 ? Gap : j == -1 ? bottom - h - Gap : j % 2 == 0 ? boxes[j / 2 * 4 + 1] - h - Gap : boxes[j / 2 * 4 + 3] + Gap;
          if(!Fits(cx, cy)) continue;
          ox = cx; oy = cy; return true;
        }
      }
      return false;
    }
    public static void Place(float x, float y, float w, float h, float[] boxes, int count, float limit, out float ox, out float oy) {
      // Floorless is the same as a floor of zero.
      Place(x, y, w, h, boxes, count, limit, 0f, out ox, out oy);
    }
    public static void Place(float x, float y, float w, float h, float[] boxes, int count, float limit, float floor, out float ox, out float oy) {
      ox = x;
      oy = y;
      // With no boxes or no positive limit, only the push-right stage below runs.
      if(count > 0 && limit > 0f) {
        float left = boxes[0], top = boxes[1];
        // left and top are minimums taken separately, so they can come from different boxes.
        for(var i = 1; i < count; i++) { left = Math.Min(left, boxes[i * 4]); top = Math.Min(top, boxes[i * 4 + 1]); }
        // Already clear of every box and above all of them: leave it where it is.
        if(x >= 0f && x + w <= limit && y >= 0f && y + h <= top && Free(x, y, w, h, boxes, count)) return;
        var anchor = float.PositiveInfinity;
        for(var i = 0; i < count; i++)
          if(boxes[i * 4] < left + w && boxes[i * 4 + 2] > left) anchor = Math.Min(anchor, boxes[i * 4 + 1]);
        var cy = anchor - Gap - h;
        if(left >= 0f && cy >= 0f && left + w <= limit && Free(left, cy, w, h, boxes, count)) { ox = left; oy = cy; return; }
      }
      // Push right past every box it overlaps.
       var cleared = false;
       // Each pass moves past every box it still hits, and at most count passes run, so the result
       // can still overlap a box.
       for(var pass = 0; pass < count; pass++) {
         var moved = false;
         for(var i = 0; i < count; i++) {
           var n = i * 4;
           if(!Hits(ox, oy, w, h, boxes[n], boxes[n + 1], boxes[n + 2], boxes[n + 3])) continue;
           ox = boxes[n + 2] + Gap;
           moved = cleared = true;
         }
         if(!moved) break;
       }
       // The fallback search runs only when pushing moved the rectangle and left it past a
       // positive limit.
       if(!cleared || limit <= 0f || ox + w <= limit) return;
       var fits = false;
       var bx = x;
       var by = y;
       // Pushed off the right edge: pick the free spot that descends the least, then the one nearest its own column.
       for(var i = -1; i < count; i++) {
         var cx = i < 0 ? x : boxes[i * 4 + 2] + Gap;
         if(cx < 0f || cx + w > limit) continue;
         // Column x is tried first, so once it has any free row, every other column is skipped.
         if(fits && bx == x && cx != x) continue;
         for(var j = -1; j < count; j++) {
           var cy = j < 0 ? y : boxes[j * 4 + 3] + Gap;
           // Rows are the start y or just below some box; rows above y are never used.
           if(cy < y) continue;
           if(floor > 0f && cy + h > floor) continue;
           if(!Free(cx, cy, w, h, boxes, count)) continue;
           // A candidate replaces the best only if it is higher, or on the same row and strictly
           // closer to x.
           if(fits && (cy > by || (cy == by && Math.Abs(cx - x) >= Math.Abs(bx - x)))) continue;
           fits = true; bx = cx; by = cy;
         }
       }
       if(fits) { ox = bx; oy = by; return; }
       // With no free spot, the rectangle keeps x and drops below the lowest box bottom. A
       // positive floor then pulls it back up, but never above y.
       var lowest = y;
       for(var i = 0; i < count; i++) if(boxes[i * 4 + 3] > lowest) lowest = boxes[i * 4 + 3];
       ox = x;
       oy = lowest + Gap;
       if(floor > 0f && oy + h > floor) oy = Math.Max(y, floor - h);
    }
    static bool Free(float x, float y, float w, float h, float[] boxes, int count) {
      for(var i = 0; i < count; i++) if(Hits(x, y, w, h, boxes[i * 4], boxes[i * 4 + 1], boxes[i * 4 + 2], boxes[i * 4 + 3])) return false;
      return true;
    }
  }
  public static class FlagRules {
    // One entry per flag showing.
    public static List<string> Current(bool player, bool wind, bool god, bool ghost, bool fly, bool noCost, bool dev, bool safe, SafeAction actions, bool encumbered, bool loot, int multiplier,
                                       bool noCarry = false, bool noDurability = false, bool delete = false, bool unlimitedAmmo = false) {
      var flags = new List<string>();
      // Every flag except DEVCOMMANDS needs player to be true.
      if(player) {
        if(wind) flags.Add("WIND");
        if(god) flags.Add("GOD");
        if(ghost) flags.Add("GHOST");
        if(fly) flags.Add("FLY");
        if(noCost) flags.Add("NO COST");
        if(noCarry) flags.Add("NO CARRY LIMIT");
        if(noDurability) flags.Add("NO DURABILITY LOSS");
        if(unlimitedAmmo) flags.Add("UNLIMITED AMMO");
        if(delete) flags.Add("DELETE");
        if(safe) {
          flags.Add("SAFE STAMINA");
          if((actions & SafeAction.Sprint) != 0) flags.Add("FREE SPRINT");
          if((actions & SafeAction.Jump) != 0) flags.Add("FREE JUMP");
          if((actions & SafeAction.Build) != 0) flags.Add("FREE BUILD");
          if((actions & SafeAction.Attack) != 0) flags.Add("FREE ATTACKS");
          if((actions & SafeAction.Sneak) != 0) flags.Add("FREE SNEAK");
          // ENCUMBERED shows only when safe is on and at least one action bit is set.
          if(encumbered && actions != 0) flags.Add("ENCUMBERED");
        }
        // Invariant culture keeps the number in plain digits, so multiplier 3 gives LOOT X3, which
        // Label splits at the six-character prefix.
        if(loot) flags.Add("LOOT X" + multiplier.ToString(CultureInfo.InvariantCulture));
      }
      if(dev) flags.Add("DEVCOMMANDS");
      return flags;
    }
    public static string Label(string flag) {
      // Characters after LOOT X become the format argument, so LOOT X3 passes 3. Any string
      // matching no case, including DEVCOMMANDS, takes the dev key.
      if(flag.StartsWith("LOOT X", StringComparison.Ordinal)) return Lang.T("cheats.loot_x", "Loot x{0}", flag.Substring(6));
      switch(flag) {
        case "WIND":                 return Lang.T("cheats.wind", "Wind");
        case "GOD":                  return Lang.T("cheats.god", "God");
        case "GHOST":                return Lang.T("cheats.ghost", "Ghost");
        case "FLY":                  return Lang.T("cheats.fly", "Fly");
        case "NO COST":              return Lang.T("cheats.no_cost", "No cost");
        case "NO CARRY LIMIT":       return Lang.T("cheats.no_carry_limit", "No carry limit");
        case "NO DURABILITY LOSS":   return Lang.T("cheats.no_durability_loss", "No durability loss");
        case "UNLIMITED AMMO":       return Lang.T("cheats.unlimited_ammo", "Unlimited ammo");
        case "DELETE":               return Lang.T("cheats.delete", "Delete");
        case "SAFE STAMINA":         return Lang.T("cheats.safe_stamina", "Safe stamina");
        case "FREE SPRINT":          return Lang.T("cheats.free_sprint", "Free sprint");
        case "FREE JUMP":            return Lang.T("cheats.free_jump", "Free jump");
        case "FREE BUILD":           return Lang.T("cheats.free_build", "Free build");
        case "FREE ATTACKS":         return Lang.T("cheats.free_attacks", "Free attacks");
        case "FREE SNEAK":           return Lang.T("cheats.free_sneak", "Free sneak");
        case "ENCUMBERED":           return Lang.T("cheats.encumbered", "Encumbered");
        default:                     return Lang.T("cheats.dev", "Dev");
      }
    }
    // The icon key for a flag; an unknown flag gets the dev icon.
    public static string Glyph(string flag) {
      if(flag.StartsWith("LOOT X", StringComparison.Ordinal)) return "loot";
      // Prefix checks run before the switch, so every FREE flag, SAFE STAMINA and ENCUMBERED share
      // one icon. Several other flags also share icons, such as NO CARRY LIMIT with loot.
      if(flag.StartsWith("FREE ", StringComparison.Ordinal) || flag == "SAFE STAMINA" || flag == "ENCUMBERED") return "stamina";
      switch(flag) {
        case "WIND":                 return "wind";
        case "GOD":                  return "god";
        case "GHOST":                return "ghost";
        case "FLY":                  return "fly";
        case "NO COST":              return "nocost";
        case "NO CARRY LIMIT":       return "loot";
        case "NO DURABILITY LOSS":   return "god";
        case "UNLIMITED AMMO":       return "arrow";
        case "DELETE":               return "warn";
        default:                     return "dev";
      }
    }
  }
}
