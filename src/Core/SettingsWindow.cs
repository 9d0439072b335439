/*
 * Shows all settings pages in a single window, with each page's rows filled by SettingsPanel.Fill.
 * Fill builds a control for each setting, subscribes a refresh to that setting's Changed event,
 * and returns an action that unsubscribes it. Open joins those actions into one delegate, and
 * Close runs it before destroying the window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyriBex.UI;

namespace CyriBex.Core
{
    /// <summary>The settings window: every page and its rows, opened by its key.</summary>
    public static class SettingsWindow
    {
        private static KitPanel _open;
        /// <summary>
        /// Combined unsubscribe actions from every page. Nulled on Close so a later Open does not
        /// run old handlers again.
        /// </summary>
        private static Action _cleanup;

        public static void Open()
        {
            // Calling Open while the window is already shown does nothing.
            if (_open != null) return;
            _open = Kit.Window(Lang.T("core.settings", "Settings"), 600);
            _open.AddClose(Close);
            foreach (SettingsPage page in Settings.Pages)
            {
                Kit.Label(_open.Content, "Page", Lang.T(page.Id + ".title", page.Title));
                // A page with no rows makes Fill return null, and adding null leaves the delegate
                // as it was.
                _cleanup += SettingsPanel.Fill(_open, Kit.List(_open.Content), page.Rows);
            }
        }

        public static void Close()
        {
            if (_open == null) return;
            // Unsubscribing before the destroy means settings changed later no longer call refresh
            // on destroyed controls.
            _cleanup?.Invoke();
            _cleanup = null;
            UnityEngine.Object.Destroy(_open.gameObject);
            _open = null;
        }
    }

    /// <summary>Fills a list with one row a setting, each with its control and its value.</summary>
    public static class SettingsPanel
    {
        /// <summary>Returns the cleanup that drops the rows' change handlers.</summary>
        public static Action Fill(KitPanel panel, KitList rows, IEnumerable<Setting> settings)
        {
            Action cleanup = null;
            foreach (Setting setting in settings)
            {
                KitRow row = rows.AddRow(setting.ShownLabel);
                Action refresh;
                // Bool settings get a toggle. Every other type gets a text field, whose text Shown
                // and Set convert.
                if (setting is Setting<bool> toggle)
                {
                    KitToggle control = Kit.Toggle(row.Lead, setting.ShownLabel, toggle.Value, on => Report(row, toggle.TrySetLocal(on, out string reason), reason));
                    refresh = () => { control.Value = toggle.Value; control.Interactable = toggle.Editable; };
                }
                else
                {
                    // Set to null first so the lambda can capture the field before Kit.TextField
                    // returns it.
                    KitTextField field = null;
                    // A refused value gives way to what the setting holds.
                    field = Kit.TextField(row.Lead, Shown(setting), text => { Report(row, Set(setting, text, out string reason), reason); field.Value = Shown(setting); });
                    refresh = () => { field.Value = Shown(setting); field.Input.interactable = setting.Editable; };
                }
                // Run once so the control starts with the setting's current value and editable
                // state.
                refresh();
                setting.Changed += refresh;
                cleanup += () => setting.Changed -= refresh;
            }
            return cleanup;
        }

        /// <summary>
        /// Success clears the row's sub-line, and a refusal shows the reason there.
        /// </summary>
        private static void Report(KitRow row, bool done, string reason) => row.SetSub(done ? null : reason);

        /// <summary>
        /// Both Shown and Set use invariant culture, so 1.5 shows as "1.5" and parses back the same
        /// in any locale. Types other than float and string show as empty.
        /// </summary>
        private static string Shown(Setting setting) => setting switch
        {
            Setting<float> number => number.Value.ToString(CultureInfo.InvariantCulture),
            Setting<string> text => text.Value,
            _ => "",
        };

        private static bool Set(Setting setting, string text, out string reason)
        {
            // This default stays when the text does not parse, or when the type is neither string
            // nor float, since TrySetLocal is never called. For example, "abc" on a float setting
            // returns false with this reason.
            reason = Lang.T("core.setting_invalid", "Not a valid value.");
            if (setting is Setting<string> words) return words.TrySetLocal(text, out reason);
            return setting is Setting<float> number && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
                && number.TrySetLocal(value, out reason);
        }
    }
}
