/*
 * The kit's colours and the HUD pieces modules share: parts for HUD overlays, pixel glyphs, and
 * the registries through which modules tell each other where their windows and HUD parts are.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyriBex.UI;

public static class Theme
{
    /// <summary>The colours are fixed, so this is never raised and keeps no subscriber.</summary>
    public static event Action Changed { add { } remove { } }

    public static readonly Color Panel = new(0.11f, 0.11f, 0.13f, 0.96f);
    public static readonly Color PanelHud = new(0.08f, 0.08f, 0.1f, 0.8f);
    public static readonly Color Border = new(0.45f, 0.4f, 0.32f, 1f);
    public static readonly Color Text = new(0.92f, 0.9f, 0.85f, 1f);
    public static readonly Color Muted = new(0.62f, 0.6f, 0.56f, 1f);
    public static readonly Color Button = new(0.22f, 0.22f, 0.25f, 1f);
    public static readonly Color Accent = new(0.85f, 0.6f, 0.2f, 1f);
    public static readonly Color Quiet = new(0.5f, 0.38f, 0.18f, 1f);
    public static readonly Color Selected = new(0.35f, 0.3f, 0.2f, 1f);
    public static readonly Color Row = new(0.15f, 0.15f, 0.17f, 1f);
    public static readonly Color Field = new(0.06f, 0.06f, 0.07f, 1f);
    public static readonly Color Bad = new(0.95f, 0.35f, 0.3f, 1f);
}

/// <summary>The shown kit windows, for parts that must keep clear of them.</summary>
public static class ScreenWindows
{
    static readonly List<RectTransform> Windows = [];
    static readonly Vector3[] Corners = new Vector3[4];

    /// <summary>A window opened, closed, showed or hid, or a game window did.</summary>
    public static event Action Changed;

    /// <summary>Windows ever opened and not yet destroyed; Shown gives null for hidden ones.</summary>
    public static int Count => Windows.Count;

    public static RectTransform Shown(int index)
    {
        RectTransform window = Windows[index];
        return window != null && window.gameObject.activeInHierarchy ? window : null;
    }

    /// <summary>World y of the lowest bottom edge of the shown windows; NaN while none shows.</summary>
    public static float Floor
    {
        get
        {
            float floor = float.NaN;
            for (int i = 0; i < Windows.Count; i++)
            {
                if (Shown(i) is not RectTransform window) continue;
                window.GetWorldCorners(Corners);
                if (float.IsNaN(floor) || Corners[0].y < floor) floor = Corners[0].y;
            }
            return floor;
        }
    }

    /// <summary>Whether a shown window sits on the panel, so measuring the window covers it.</summary>
    public static bool HasSurface(RectTransform panel)
    {
        for (int i = 0; i < Windows.Count; i++)
            if (Shown(i) is RectTransform window && window.IsChildOf(panel)) return true;
        return false;
    }

    /// <summary>
    /// A world point read on from's canvas, in space's local coordinates. Every HUD canvas here is a
    /// screen overlay sharing one world space, so the point converts directly.
    /// </summary>
    public static Vector2 In(RectTransform from, Vector3 world, RectTransform space) => space.InverseTransformPoint(world);

    public static void Invalidate() => Changed?.Invoke();

    internal static void Add(RectTransform window)
    {
        Windows.Add(window);
        Invalidate();
    }

    internal static void Remove(RectTransform window)
    {
        Windows.RemoveAll(w => w == null || w == window);
        Invalidate();
    }
}

/// <summary>Whether the side column of the crafting panel is folded away; its owner sets it.</summary>
public static class SideColumn
{
    public static bool Folded { get; set; }
}

/// <summary>The panel docked beside the minimap, while a module shows one; its owner sets it.</summary>
public static class HudMapSide
{
    public static RectTransform Bounds { get; set; }
}

public static class HudParts
{
    /// <summary>Canvas order above every kit window.</summary>
    const int AboveOrder = 1000;

    static RectTransform _compass;

    public static event Action CompassChanged;

    /// <summary>The slot a compass module draws into, or null; setting it raises CompassChanged.</summary>
    public static RectTransform CompassSlot
    {
        get => _compass;
        set { _compass = value; CompassChanged?.Invoke(); }
    }

    /// <summary>An object that covers its whole parent.</summary>
    public static RectTransform Stretch(string name, Transform parent)
    {
        RectTransform rect = Kit.Make(name, parent);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }

    public static void AboveWindows(GameObject go)
    {
        Canvas canvas = go.GetComponent<Canvas>();
        if (canvas == null) canvas = go.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = AboveOrder;
    }

    /// <summary>Fades the object out while the large map is open.</summary>
    public static void HideOnMap(GameObject go) => go.AddComponent<HideOnMapPart>();

    /// <summary>A filled box with rounded corners and a border.</summary>
    public static void Box(Transform target, Color fill, Color border, float radius, float width)
    {
        Image image = target.gameObject.AddComponent<Image>();
        image.sprite = HudGlyphs.Rounded(Mathf.RoundToInt(radius));
        image.type = Image.Type.Sliced;
        image.color = fill;
        image.raycastTarget = false;
        Outline outline = target.gameObject.AddComponent<Outline>();
        outline.effectColor = border;
        outline.effectDistance = new Vector2(width, -width);
    }

    public static TextMeshProUGUI Label(Transform parent, string name, string text, float size, float spacing)
    {
        TextMeshProUGUI label = Kit.Label(parent, name, text);
        label.fontSize = size;
        label.characterSpacing = spacing;
        label.raycastTarget = false;
        return label;
    }

    sealed class HideOnMapPart : MonoBehaviour
    {
        CanvasGroup _group;

        void Update()
        {
            if (_group == null) _group = gameObject.AddComponent<CanvasGroup>();
            _group.alpha = Minimap.IsOpen() ? 0f : 1f;
        }
    }
}

/// <summary>Small white pixel glyphs for HUD tags, tinted by the Image that shows them.</summary>
public static class HudGlyphs
{
    /// <summary>5×5 pictures, top row first, one bit a pixel (bit 24 is the top-left pixel).</summary>
    static readonly Dictionary<string, int> Shapes = new()
    {
        ["loot"] = 0b01110_00100_01110_11111_01110,
        ["stamina"] = 0b00010_00100_01111_00100_01000,
        ["wind"] = 0b11110_00001_11110_00000_11100,
        ["god"] = 0b11111_11111_11111_01110_00100,
        ["ghost"] = 0b01110_10101_11111_11111_10101,
        ["fly"] = 0b00100_01110_10101_00100_00100,
        ["nocost"] = 0b01110_10011_10101_11001_01110,
        ["arrow"] = 0b00111_00011_00101_01000_10000,
        ["warn"] = 0b00100_00100_00100_00000_00100,
        ["dev"] = 0b00100_01010_10001_01010_00100,
    };
    static readonly Dictionary<string, Sprite> Made = [];

    /// <summary>The named glyph; unknown names get the dev glyph.</summary>
    public static Sprite Get(string name)
    {
        if (!Shapes.ContainsKey(name)) name = "dev";
        if (Made.TryGetValue(name, out Sprite sprite)) return sprite;
        int bits = Shapes[name];
        // Each glyph pixel is 4×4 texels; texture rows count from the bottom.
        sprite = Draw(name, 20, (x, y) => (bits >> (24 - (4 - y / 4) * 5 - x / 4) & 1) != 0, Vector4.zero);
        Made[name] = sprite;
        return sprite;
    }

    /// <summary>A white square with corners rounded by radius, sliced so the corners keep their size.</summary>
    internal static Sprite Rounded(int radius)
    {
        radius = Math.Max(0, radius);
        string name = "rounded " + radius;
        if (Made.TryGetValue(name, out Sprite sprite)) return sprite;
        int side = radius * 2 + 2;
        sprite = Draw(name, side, (x, y) =>
        {
            // Distance past the nearest corner centre; inside when within the radius.
            float dx = Math.Max(0f, Math.Abs(x + 0.5f - side * 0.5f) - (side * 0.5f - radius));
            float dy = Math.Max(0f, Math.Abs(y + 0.5f - side * 0.5f) - (side * 0.5f - radius));
            return dx * dx + dy * dy <= radius * radius;
        }, new Vector4(radius + 1, radius + 1, radius + 1, radius + 1));
        Made[name] = sprite;
        return sprite;
    }

    static Sprite Draw(string name, int side, Func<int, int, bool> inside, Vector4 border)
    {
        Texture2D texture = new Texture2D(side, side);
        for (int y = 0; y < side; y++)
            for (int x = 0; x < side; x++)
                texture.SetPixel(x, y, inside(x, y) ? Color.white : Color.clear);
        texture.Apply();
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, side, side), new Vector2(0.5f, 0.5f), 100f, 0,
            SpriteMeshType.FullRect, border);
        sprite.name = name;
        return sprite;
    }
}
