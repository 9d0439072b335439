/*
 * Parses terrain command arguments into a TerrainEdit, and supplies per-point helpers that apply
 * it. TryEdit fails on a malformed value, on an empty request, or when reset is combined with
 * height or paint changes. For each point, Weight gives a falloff factor and Included filters by
 * current height. Height then applies level, delta, raise, min and max in that order and clamps
 * the result to DigLimit around the natural height. Paint produces the four color channels.
 */
using System;
using CyriBex.Core;

namespace CyriBex.Cheats
{

/// <summary>
/// Holds parsed options; the Has flags record whether a value was given, because zero is itself a
/// valid value.
/// </summary>
public struct TerrainEdit
{
    public bool Level;
    public bool HasDelta;
    public bool HasMin;
    public bool HasMax;
    public bool HasWithin;
    public bool Reset;
    public bool Slope;
    public float LevelY;
    public float Delta;
    /// <summary>
    /// Net of raise minus lower, e.g. raise=3 lower=1 stores 2.
    /// </summary>
    public float Raise;
    public float Min;
    public float Max;
    public float WithinLow;
    public float WithinHigh;
    public float Smooth;
    public float SlopeHeight;
    public float SlopeAngle;
    /// <summary>
    /// 0 means no paint, 1 to 6 are the named presets in the order TryEdit checks them, and 7 means
    /// custom layers.
    /// </summary>
    public int Paint;
    /// <summary>
    /// NaN in a layer field means keep the old channel value, as produced by "*".
    /// </summary>
    public float PaintDirt;
    public float PaintCultivated;
    public float PaintPaved;
    public float PaintVegetation;

    public bool ChangesHeight
    {
        // Raise is tested for being nonzero, so raise=2 lower=2 is not a height change; smooth and
        // within never count on their own.
        get { return Level || Slope || HasDelta || HasMin || HasMax || Raise != 0f; }
    }

    public bool Any
    {
        get { return ChangesHeight || Reset || Paint != 0; }
    }
}

public static class TerrainRules
{
    /// <summary>
    /// Maximum distance in either direction a result may move from the natural height.
    /// </summary>
    public const float DigLimit = 8f;
    public const float OceanLevel = 30f;

    public static bool TryEdit(AdminArgs args, float groundY, out TerrainEdit edit)
    {
        edit = default(TerrainEdit);
        // With altitude, given heights are relative to OceanLevel, so level=5 becomes LevelY 35.
        float offset = args.Has("altitude") ? OceanLevel : 0f;
        if (args.Has("level"))
        {
            edit.Level = true;
            // A bare level flattens to groundY, the height passed in by the caller.
            edit.LevelY = groundY;
            if (args.Get("level", null).Length != 0)
            {
                if (!AdminArgs.TryNumber(args.Get("level", null), out edit.LevelY)) return false;
                edit.LevelY += offset;
            }
            else if (args.Has("altitude")) return false;
        }
        if (args.Has("delta"))
        {
            if (!args.TryFloat("delta", out edit.Delta)) return false;
            edit.HasDelta = true;
        }
        if (args.Has("raise"))
        {
            float raise;
            if (!args.TryFloat("raise", out raise)) return false;
            // Adds instead of assigning, so raise and lower combine.
            edit.Raise += raise;
        }
        if (args.Has("lower"))
        {
            float lower;
            if (!args.TryFloat("lower", out lower)) return false;
            edit.Raise -= lower;
        }
        if (args.Has("min"))
        {
            if (!args.TryFloat("min", out edit.Min)) return false;
            edit.Min += offset;
            edit.HasMin = true;
        }
        if (args.Has("max"))
        {
            if (!args.TryFloat("max", out edit.Max)) return false;
            edit.Max += offset;
            edit.HasMax = true;
        }
        if (args.Has("within"))
        {
            if (!AdminArgs.TryRange(args.Get("within", null), out edit.WithinLow, out edit.WithinHigh)) return false;
            edit.WithinLow += offset;
            edit.WithinHigh += offset;
            edit.HasWithin = true;
        }
        if (args.Has("smooth"))
        {
            // smooth must lie within 0 to 1 inclusive.
            if (!args.TryFloat("smooth", out edit.Smooth) || edit.Smooth < 0f || edit.Smooth > 1f) return false;
        }
        edit.Reset = args.Has("reset");
        if (args.Has("paint"))
        {
            // Preset names are matched case-insensitively.
            switch ((args.Get("paint", null) ?? "").ToLowerInvariant())
            {
                case "dirt": edit.Paint = 1; break;
                case "cultivated": edit.Paint = 2; break;
                case "paved": edit.Paint = 3; break;
                case "grass": edit.Paint = 4; break;
                case "snow": edit.Paint = 5; break;
                case "bare": edit.Paint = 6; break;
                default:
                    // Custom paint needs exactly four comma-separated values (dirt, cultivated,
                    // paved, vegetation), e.g. "1,*,0,0.5".
                    string[] layers = args.Get("paint", null).Split(',');
                    if (layers.Length != 4 || !Layer(layers[0], out edit.PaintDirt) || !Layer(layers[1], out edit.PaintCultivated)
                        || !Layer(layers[2], out edit.PaintPaved) || !Layer(layers[3], out edit.PaintVegetation))
                        return false;
                    edit.Paint = 7;
                    break;
            }
        }
        if (args.Has("slope"))
        {
            edit.Slope = true;
            // NaN marks a slope part that was not given; an empty first part keeps the height NaN.
            edit.SlopeHeight = edit.SlopeAngle = float.NaN;
            string[] parts = args.Get("slope", null).Split(',');
            if (parts.Length > 2 || parts[0].Length != 0 && !AdminArgs.TryNumber(parts[0], out edit.SlopeHeight)) return false;
            // The angle is read as a number first, then as a compass name through
            // SlopeRules.TryCompass.
            if (parts.Length == 2 && !AdminArgs.TryNumber(parts[1], out edit.SlopeAngle)
                && !SlopeRules.TryCompass(parts[1], out edit.SlopeAngle))
                return false;
        }
        // Something must be requested, and reset must stand alone, so "reset paint=dirt" fails
        // while reset with smooth or within passes.
        return edit.Any && (!edit.Reset || !edit.ChangesHeight && edit.Paint == 0);
    }

    private static bool Layer(string text, out float value)
    {
        // "*" leaves NaN, which Paint later reads as keep the old value.
        value = float.NaN;
        return text == "*" || AdminArgs.TryNumber(text, out value) && value >= 0f && value <= 1f;
    }

    /// <summary>
    /// Maps null or off to 0, empty or on to 1, inverse to 2, and any other text to -1.
    /// </summary>
    public static int BlockCheck(string text)
    {
        switch (text)
        {
            case null:
            case "off":
                return 0;
            case "":
            case "on":
                return 1;
            case "inverse":
                return 2;
            default:
                return -1;
        }
    }

    public static void Paint(TerrainEdit edit, float oldR, float oldG, float oldB, float oldA,
        out float r, out float g, out float b, out float a)
    {
        // These defaults are the result for grass (4) and for no paint (0), since neither has a
        // case.
        r = g = b = 0f;
        a = 1f;
        switch (edit.Paint)
        {
            case 1: r = 1f; return;
            case 2: g = 1f; return;
            case 3: b = 1f; return;
            case 5: r = g = b = 1f; return;
            case 6: a = 0f; return;
            case 7:
                r = float.IsNaN(edit.PaintDirt) ? oldR : edit.PaintDirt;
                g = float.IsNaN(edit.PaintCultivated) ? oldG : edit.PaintCultivated;
                b = float.IsNaN(edit.PaintPaved) ? oldB : edit.PaintPaved;
                a = float.IsNaN(edit.PaintVegetation) ? oldA : edit.PaintVegetation;
                return;
        }
    }

    public static float Weight(float fraction, float smooth)
    {
        // A smooth of zero gives full weight across the whole area.
        if (smooth <= 0f) return 1f;
        // With smooth 0.5, fraction 0.8 gives 0.2/0.5 = 0.4, while fraction 0.2 gives 1.6, clamped
        // to 1, so the weight fades only near the edge.
        float weight = (1f - Math.Max(0f, Math.Min(1f, fraction))) / smooth;
        return Math.Max(0f, Math.Min(1f, weight));
    }

    public static bool Included(TerrainEdit edit, float height)
    {
        // Both bounds are inclusive; without within every height is included.
        return !edit.HasWithin || height >= edit.WithinLow && height <= edit.WithinHigh;
    }

    public static float Height(TerrainEdit edit, float current, float natural, float weight)
    {
        float height = current;
        // Each step moves the height toward its target by weight: current 10, LevelY 14, weight
        // 0.5 gives 12, then Raise 2 adds 1 for 13.
        if (edit.Level) height += (edit.LevelY - height) * weight;
        if (edit.HasDelta) height += (natural + edit.Delta - height) * weight;
        height += edit.Raise * weight;
        if (edit.HasMin && height < edit.Min) height += (edit.Min - height) * weight;
        if (edit.HasMax && height > edit.Max) height += (edit.Max - height) * weight;
        // Natural 10 with a computed 20 returns 18.
        return Math.Max(natural - DigLimit, Math.Min(natural + DigLimit, height));
    }

    /// <summary>
    /// Terrain keys allowed without "=value".
    /// </summary>
    public static readonly string[] BareKeys = { "level", "reset", "altitude", "slope", "path", "arc", "curve", "blockcheck" };
}
}
