/*
 * Shows a strip of warning chips, one per active cheat flag, on the HUD, placed under the compass
 * and moved away from open windows and HUD panels. Init creates a setting and rebuilds a host
 * object whenever that setting changes, the theme changes or a HUD wakes; a Driver component on
 * the host polls the flag list and rebuilds the chips only when the list changes. Layout waits for
 * Canvas.willRenderCanvases. There the chips are wrapped into rows, occupied rectangles are
 * gathered in top-left-down coordinates, and FlagPlaceRules picks a spot or hides the tab. The
 * Ledger cleanup unsubscribes and destroys the host.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using CyriBex.Core;
using CyriBex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyriBex.Cheats
{
    /// <summary>Cheat flags tab display outside the inventory window.</summary>
    public static class FlagsTab
    {
        /// <summary>
        /// Teardown sets this to null, and Rebuild then returns early, so a late theme or HUD event
        /// cannot recreate the tab.
        /// </summary>
        private static Setting<bool> _on;
        /// <summary>
        /// Host object that Rebuild stretches over the HUD root; it carries the Driver and, as a
        /// child, the chip tab.
        /// </summary>
        private static GameObject _driver;

        public static void Init(SettingsPage page)
        {
            _on = page.Toggle("flags_tab", "Cheat flags tab", false, SettingPolicy.Fresh, false);
            _on.Changed += Rebuild;
            Theme.Changed += Rebuild;
            // The patches rebuild on Hud.Awake, so the tab follows a recreated HUD, and they
            // invalidate the window cache when the inventory opens or closes.
            Harmony harmony = new Harmony("miteren.cyribex.cheats.flags");
            harmony.PatchAll(typeof(Patches));
            LedgerTrack.Patch(harmony, "cheats flags tab");
            // Unsubscribing comes before Remove so no event rebuilds mid-teardown; nulling _on
            // afterwards makes any later Rebuild call bail.
            Ledger.Add("cheats flags tab", delegate
            {
                _on.Changed -= Rebuild;
                Theme.Changed -= Rebuild;
                Remove();
                _on = null;
            });
            // Builds at once in case the HUD already exists; otherwise the Hud.Awake postfix
            // builds it.
            Rebuild();
        }

        /// <summary>Console proof: enabled flags and tab presence.</summary>
        public static string Status()
        {
            // Forces a refresh so the reported tab state matches the current flags instead of
            // waiting for the next quarter-second poll.
            Driver driver = _driver != null ? _driver.GetComponent<Driver>() : null;
            if (driver != null) driver.Refresh();
            return "flags=" + string.Join(",", Current().ToArray())
                + " tab=" + (driver != null && driver.Shown);
        }

        /// <summary>
        /// Each player-dependent input reads false when there is no local player; the other inputs
        /// come straight from the cheat modules.
        /// </summary>
        internal static List<string> Current()
        {
            Player player = Player.m_localPlayer;
            return FlagRules.Current(player != null, BoatWind.Active,
                player != null && player.InGodMode(),
                player != null && player.InGhostMode(),
                player != null && player.IsDebugFlying(),
                player != null && player.NoCostCheat(),
                Terminal.m_cheat, SafeStamina.Enabled, SafeStamina.Actions,
                SafeStamina.Encumbered, LootMultiplier.Enabled, LootMultiplier.Amount,
                PlayerModes.NoCarry, PlayerModes.NoDurability, DestroyTools.DeleteActive,
                SafeStamina.UnlimitedAmmo?.Value == true);
        }

        private static void Remove()
        {
            // Destroy is deferred to the end of the frame, so the field is cleared at once,
            // letting Rebuild attach a fresh host in the same frame.
            if (_driver != null) UnityEngine.Object.Destroy(_driver);
            _driver = null;
        }

        private static void Rebuild()
        {
            Remove();
            // Nothing is shown while the module is off or torn down, or while no HUD exists; a
            // later trigger rebuilds it.
            if (_on == null || !_on.Value || Hud.instance == null) return;
            RectTransform root = HudParts.Stretch("CyriBex.Flags", Hud.instance.m_rootObject.transform);
            _driver = root.gameObject;
            HudParts.AboveWindows(_driver);
            HudParts.HideOnMap(_driver);
            // Builds the chips immediately rather than waiting for the first Update poll.
            _driver.AddComponent<Driver>().Refresh();
        }

        private sealed class Driver : MonoBehaviour
        {
            /// <summary>
            /// Scratch buffer for GetWorldCorners, reused by every placement.
            /// </summary>
            private readonly Vector3[] _corners = new Vector3[4];
            /// <summary>
            /// Occupied rectangles packed four floats each (left, top, right, bottom), with x
            /// measured from the parent's left edge and y downward from its top; Place only ever
            /// grows it.
            /// </summary>
            private float[] _boxes = new float[32];
            private GameObject _tab;
            /// <summary>
            /// _tags[i] and _widths[i] follow the flag order and are replaced together by each
            /// Build.
            /// </summary>
            private RectTransform[] _tags;
            private float[] _widths;
            /// <summary>
            /// Group on the current tab; alpha 0 hides it when placement finds no room.
            /// </summary>
            private CanvasGroup _visibility;
            /// <summary>
            /// Flags joined with "|" at the last refresh; starting empty means an empty flag list
            /// needs no build.
            /// </summary>
            private string _key = "";
            /// <summary>
            /// Unscaled time at which Update next polls.
            /// </summary>
            private float _next;

            internal bool Shown
            {
                // True only for a built tab whose last placement found room.
                get { return _tab != null && _visibility.alpha > 0f; }
            }

            private void OnEnable()
            {
                // Window and compass changes re-run placement; OnDisable removes these
                // subscriptions.
                ScreenWindows.Changed += QueuePlace;
                HudParts.CompassChanged += QueuePlace;
                QueuePlace();
            }

            private void OnDisable()
            {
                ScreenWindows.Changed -= QueuePlace;
                HudParts.CompassChanged -= QueuePlace;
                // Also cancels a pending placement, so Place cannot run after the component is
                // disabled.
                Canvas.willRenderCanvases -= Place;
            }

            private void OnRectTransformDimensionsChange()
            {
                QueuePlace();
            }

            internal void QueuePlace()
            {
                // Subscribing while inactive would leave a handler that OnDisable already missed,
                // so the request is dropped.
                if (!isActiveAndEnabled) return;
                // Removing before adding keeps at most one subscription, so many requests in one
                // frame give a single Place run.
                Canvas.willRenderCanvases -= Place;
                Canvas.willRenderCanvases += Place;
            }

            private void Update()
            {
                // Unscaled time keeps polling while the game is paused.
                if (Time.unscaledTime < _next) return;
                _next = Time.unscaledTime + 0.25f;
                Refresh();
            }

            internal void Refresh()
            {
                List<string> flags = Current();
                string key = string.Join("|", flags.ToArray());
                // An unchanged set keeps the existing chips; for example "God|Ghost" becoming
                // "God" rebuilds the tab.
                if (key == _key) return;
                _key = key;
                // Removed immediately so the old and new tabs never coexist under the host.
                if (_tab != null) DestroyImmediate(_tab);
                _tab = flags.Count == 0 ? null : Build(flags);
                QueuePlace();
            }

            private void Place()
            {
                // One-shot handler: unsubscribe first, so each QueuePlace gives exactly one run.
                Canvas.willRenderCanvases -= Place;
                if (_tab == null) return;
                RectTransform rect = (RectTransform)_tab.transform;
                RectTransform parent = (RectTransform)rect.parent;
                // Fallback without a compass: centred, 70 units below the top, wrapped within 600
                // units or the parent width if narrower.
                float centre = parent.rect.width * 0.5f;
                float top = 70f;
                float cap = Mathf.Min(600f, parent.rect.width);
                RectTransform compass = HudParts.CompassSlot != null
                    ? HudParts.CompassSlot.parent as RectTransform : null;
                if (compass != null)
                {
                    // Corners 0 and 3 are the compass bottom-left and bottom-right. With a parent
                    // of width 1920 and xMin -960, and compass corners at x -200 and 200, centre =
                    // 0 + 960 = 960 and cap = min(600, 400) = 400; top sits 10 units below the
                    // compass bottom.
                    compass.GetWorldCorners(_corners);
                    Vector2 left = ScreenWindows.In(compass, _corners[0], parent);
                    Vector2 right = ScreenWindows.In(compass, _corners[3], parent);
                    centre = (left.x + right.x) * 0.5f - parent.rect.xMin;
                    top = parent.rect.yMax - Mathf.Min(left.y, right.y) + 10f;
                    cap = Mathf.Min(cap, right.x - left.x);
                }
                // Wraps the chip widths into rows no wider than cap and returns each chip's offset
                // from the tab's top-left, with y growing downward, hence the negation below.
                TagMath.ChipSize size = TagMath.ChipRows(_widths, cap, out float[] x, out float[] y, true);
                rect.sizeDelta = new Vector2(size.Width, size.Height);
                for (int i = 0; i < _tags.Length; i++)
                    _tags[i].anchoredPosition = new Vector2(x[i], -y[i]);

                Vector2 target = new Vector2(centre - size.Width * 0.5f, -top);
                int boxes = 0;
                // Adds one HUD element's bounds as a single box, ignoring missing or fully
                // transparent elements.
                void HudBox(RectTransform hud)
                {
                    if (hud == null) return;
                    CanvasGroup group = hud.GetComponent<CanvasGroup>();
                    if (group != null && group.alpha <= 0f) return;
                    bool any = false;
                    float left = 0f, boxTop = 0f, right = 0f, bottom = 0f;
                    Take(hud, parent, ref any, ref left, ref boxTop, ref right, ref bottom);
                    boxes = Box(boxes, any, left, boxTop, right, bottom);
                }
                InventoryGui gui = InventoryGui.instance;
                // Room for the three inventory panels, the four HUD elements and one box per
                // screen window; the buffer only grows.
                int limit = ScreenWindows.Count + 7;
                if (_boxes.Length < limit * 4) _boxes = new float[limit * 4];
                if (InventoryGui.IsVisible() && gui != null && gui.m_player != null)
                {
                    bool any = false;
                    float left = 0f, boxTop = 0f, right = 0f, bottom = 0f;
                    // The player panel is measured here only when ScreenWindows has no surface for
                    // it.
                    if (!ScreenWindows.HasSurface(gui.m_player))
                        Take(gui.m_player, parent, ref any, ref left, ref boxTop, ref right, ref bottom);
                    // Box ignores an empty measurement, and any is reset before each panel, so
                    // every panel stays a separate rectangle; the bounds are overwritten on the
                    // first corner taken.
                    boxes = Box(boxes, any, left, boxTop, right, bottom);

                    any = false;
                    // The container panel counts only while a container is open.
                    if (gui.m_currentContainer != null && !ScreenWindows.HasSurface(gui.m_container))
                        Take(gui.m_container, parent, ref any, ref left, ref boxTop, ref right, ref bottom);
                    boxes = Box(boxes, any, left, boxTop, right, bottom);

                    any = false;
                    // The crafting column counts unless folded, using its KitHostStrip child when
                    // one exists instead of the whole panel.
                    if (!SideColumn.Folded && gui.m_crafting != null)
                    {
                        KitHostStrip strip = gui.m_crafting.GetComponentInChildren<KitHostStrip>();
                        Take(strip != null ? (RectTransform)strip.transform : gui.m_crafting,
                            parent, ref any, ref left, ref boxTop, ref right, ref bottom);
                    }
                    boxes = Box(boxes, any, left, boxTop, right, bottom);
                }
                // Each shown screen window adds its own box; null rows are skipped.
                for (int i = 0; i < ScreenWindows.Count; i++)
                {
                    RectTransform row = ScreenWindows.Shown(i);
                    if (row == null) continue;
                    bool any = false;
                    float left = 0f, boxTop = 0f, right = 0f, bottom = 0f;
                    Take(row, parent, ref any, ref left, ref boxTop, ref right, ref bottom);
                    boxes = Box(boxes, any, left, boxTop, right, bottom);
                }
                HudBox(compass);
                HotkeyBar bar = Hud.instance.m_rootObject.GetComponentInChildren<HotkeyBar>();
                HudBox(bar != null ? bar.transform as RectTransform : null);
                HudBox(Minimap.instance != null && Minimap.instance.m_smallRoot != null
                    ? Minimap.instance.m_smallRoot.transform as RectTransform : null);
                HudBox(HudMapSide.Bounds);
                // Floor is the distance from the parent top down to ScreenWindows.Floor, taken at
                // the inventory's x and z and clamped to zero or more; it stays 0 when there are
                // no boxes or Floor is NaN.
                float floor = 0f;
                if (boxes > 0 && gui != null && !float.IsNaN(ScreenWindows.Floor))
                {
                    RectTransform inventory = (RectTransform)gui.transform;
                    Vector3 point = new Vector3(inventory.position.x, ScreenWindows.Floor, inventory.position.z);
                    floor = Mathf.Max(0f, parent.rect.yMax - ScreenWindows.In(inventory, point, parent).y);
                }
                // Inputs use the same top-left, y-down space as the boxes, so placedY is negated
                // into anchoredPosition.
                bool visible = FlagPlaceRules.PlaceUnderCompass(centre, top, rect.sizeDelta.x, rect.sizeDelta.y,
                    _boxes, boxes, parent.rect.width, parent.rect.height, floor, out float placedX, out float placedY);
                target = new Vector2(placedX, -placedY);
                // Skips moves under half a unit (squared distance 0.25) to avoid needless layout
                // churn.
                if ((rect.anchoredPosition - target).sqrMagnitude > 0.25f)
                    rect.anchoredPosition = target;
                _visibility.alpha = visible ? 1f : 0f;
            }

            /// <summary>
            /// Appends a rectangle only when something was measured and returns the new count;
            /// Place has already sized _boxes.
            /// </summary>
            private int Box(int count, bool any, float left, float top, float right, float bottom)
            {
                if (!any) return count;
                int offset = count * 4;
                _boxes[offset] = left; _boxes[offset + 1] = top;
                _boxes[offset + 2] = right; _boxes[offset + 3] = bottom;
                return count + 1;
            }

            /// <summary>
            /// Grows the bounding box by the row's four corners in space's top-left coordinates;
            /// with xMin -960 and yMax 540, corner (-960, 540) maps to (0, 0). Inactive or fully
            /// transparent rows leave the box unchanged.
            /// </summary>
            private void Take(RectTransform row, RectTransform space, ref bool any,
                ref float left, ref float top, ref float right, ref float bottom)
            {
                if (row == null || !row.gameObject.activeInHierarchy) return;
                CanvasGroup group = row.GetComponent<CanvasGroup>();
                if (group != null && group.alpha <= 0f) return;
                row.GetWorldCorners(_corners);
                for (int i = 0; i < 4; i++)
                {
                    Vector2 p = ScreenWindows.In(row, _corners[i], space);
                    float x = p.x - space.rect.xMin;
                    float y = space.rect.yMax - p.y;
                    if (!any)
                    {
                        left = right = x;
                        top = bottom = y;
                        any = true;
                    }
                    else
                    {
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        if (y > bottom) bottom = y;
                    }
                }
            }

            /// <summary>
            /// Creates a tab under the host and replaces _visibility, _tags and _widths; the
            /// starting position is overwritten by Place.
            /// </summary>
            private GameObject Build(List<string> flags)
            {
                GameObject root = new GameObject("CyriBex.FlagsTab", typeof(RectTransform));
                root.transform.SetParent(transform, false);
                _visibility = root.AddComponent<CanvasGroup>();
                // Chips never intercept clicks.
                _visibility.blocksRaycasts = false;
                _visibility.interactable = false;
                RectTransform rect = (RectTransform)root.transform;
                rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(0f, 1f);
                rect.anchoredPosition = new Vector2(0f, -96f);
                _tags = new RectTransform[flags.Count];
                _widths = new float[flags.Count];
                for (int i = 0; i < flags.Count; i++) _tags[i] = Tag(root.transform, flags[i], out _widths[i]);
                for (int i = 0; i < flags.Count; i++)
                {
                    // Top-left anchors let the ChipRows offsets be applied directly.
                    _tags[i].pivot = _tags[i].anchorMax = _tags[i].anchorMin = new Vector2(0f, 1f);
                    _tags[i].sizeDelta = new Vector2(_widths[i], TagMath.ChipHeight);
                }
                return root;
            }

            /// <summary>
            /// Builds a bordered chip with its icon 9 units and its label 27 units from the left
            /// edge, both vertically centred; the chip width comes from TagMath.ChipWidth of the
            /// measured label width.
            /// </summary>
            private static RectTransform Tag(Transform parent, string flag, out float width)
            {
                GameObject go = new GameObject("Flag " + flag, typeof(RectTransform));
                go.transform.SetParent(parent, false);
                HudParts.Box(go.transform, Theme.PanelHud, Theme.Border, 6f, 1f);
                GameObject iconGo = new GameObject("Icon", typeof(RectTransform));
                iconGo.transform.SetParent(go.transform, false);
                Image icon = iconGo.AddComponent<Image>();
                icon.raycastTarget = false;
                icon.sprite = HudGlyphs.Get(FlagRules.Glyph(flag));
                icon.color = Theme.Bad;
                RectTransform iconRect = icon.rectTransform;
                iconRect.anchorMin = iconRect.anchorMax = new Vector2(0f, .5f);
                iconRect.pivot = new Vector2(0f, .5f);
                iconRect.anchoredPosition = new Vector2(9f, 0f);
                iconRect.sizeDelta = new Vector2(13f, 13f);
                string label = FlagRules.Label(flag);
                TextMeshProUGUI text = HudParts.Label(go.transform, "Name", label, 13f, 0f);
                text.color = Theme.Bad;
                text.alignment = TextAlignmentOptions.Left;
                // Rounded up so the label is never clipped by a fractionally short chip.
                float textWidth = Mathf.Ceil(text.GetPreferredValues(label).x);
                RectTransform textRect = text.rectTransform;
                textRect.anchorMin = textRect.anchorMax = new Vector2(0f, .5f);
                textRect.pivot = new Vector2(0f, .5f);
                textRect.anchoredPosition = new Vector2(27f, 0f);
                textRect.sizeDelta = new Vector2(textWidth, 20f);
                width = TagMath.ChipWidth(textWidth);
                return (RectTransform)go.transform;
            }
        }

        private static class Patches
        {
            [HarmonyPatch(typeof(Hud), "Awake")]
            [HarmonyPostfix]
            private static void Awake()
            {
                Rebuild();
            }

            [HarmonyPatch(typeof(InventoryGui), "Show")]
            [HarmonyPostfix]
            private static void WindowShown()
            {
                ScreenWindows.Invalidate();
            }

            [HarmonyPatch(typeof(InventoryGui), "Hide")]
            [HarmonyPostfix]
            private static void WindowHidden()
            {
                ScreenWindows.Invalidate();
            }
        }
    }
}
