/*
 * Shows the whole map while a server-controlled toggle is on by pointing both minimap materials'
 * fog slot at a one-pixel texture. The game's fog texture returns when the toggle is off, the game
 * reports no map, or the minimap is destroyed. Toggle changes and Harmony hooks all route through
 * Apply, and the shared texture is freed whenever fog is restored.
 */
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats;

// Cosmetic map reveal: show the whole map immediately, with no stored exploration data.
internal static class MapReveal
{
    internal static Setting<bool> Setting { get; private set; }
    static readonly int Fog = Shader.PropertyToID("_FogTex");
    static Texture2D _clear;

    internal static void Init(SettingsPage page)
    {
        var setting = page.Toggle("map_reveal", "Reveal map", false, SettingPolicy.Server, true);
        Setting = setting;
        setting.Changed += Refresh;
        var harmony = new Harmony("miteren.cyribex.cheats.map-reveal");
        harmony.PatchAll(typeof(Patches));
        LedgerTrack.Patch(harmony, "cheats map reveal");
        // The registered cleanup unsubscribes, restores the fog, frees the texture and drops the
        // setting.
        Ledger.Add("cheats map reveal state", () =>
        {
            setting.Changed -= Refresh;
            Restore(Minimap.instance);
            Release();
            Setting = null;
        });
    }

    static void Refresh() => Apply(Minimap.instance);

    static void Apply(Minimap map)
    {
        if (map == null || map.m_fogTexture == null) return;
        if (Setting?.Value != true || Game.m_noMap) { Restore(map); Release(); return; }
        if (_clear == null)
        {
            // One pixel, no mipmaps, linear colour. Apply(false, true) uploads it and drops the
            // CPU-side copy.
            _clear = new Texture2D(1, 1, TextureFormat.RGBA32, false, true);
            _clear.SetPixel(0, 0, new Color(0f, 1f, 1f, 1f));
            _clear.Apply(false, true);
        }
        SetFog(map, true);
    }

    static void SetFog(Minimap map, bool reveal)
    {
        var fog = MapRevealRules.DisplayFog(reveal, map.m_fogTexture, _clear);
        foreach (Material material in new[] { map.m_mapSmallShader, map.m_mapLargeShader })
            if (material != null && (reveal || material.GetTexture(Fog) == _clear))
                material.SetTexture(Fog, fog);
    }

    static void Restore(Minimap map)
    {
        if (map != null && _clear != null) SetFog(map, false);
    }

    static void Release()
    {
        if (_clear != null) Object.Destroy(_clear);
        _clear = null;
    }

    static class Patches
    {
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.Start)), HarmonyPostfix]
        static void Initialize(Minimap __instance) => Apply(__instance);

        [HarmonyPatch(typeof(Game), nameof(Game.UpdateNoMap)), HarmonyPostfix]
        static void MapAvailabilityChanged() => Refresh();

        [HarmonyPatch(typeof(Minimap), nameof(Minimap.OnDestroy)), HarmonyPrefix]
        static void Unbind(Minimap __instance)
        {
            // Only the current minimap instance is unbound, so destroying another instance leaves
            // the live one revealed.
            if (__instance != Minimap.instance) return;
            Restore(__instance);
            Release();
        }
    }
}

public static class MapRevealRules
{
    public static T DisplayFog<T>(bool reveal, T nativeFog, T clearFog) => reveal ? clearFog : nativeFog;
}
