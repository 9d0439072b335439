/*
 * The kit's factory: every widget is a plain Unity UI object tree (GameObject + RectTransform,
 * Image, Button/Toggle/TMP_InputField, TextMeshProUGUI labels, layout groups), with a Kit*
 * component on its root that holds the widget's state and callbacks.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyriBex.UI;

public enum ButtonSize { Small, Normal }

public enum SlotSize { Small, Normal }

/// <summary>Button sizes: a fixed height per size, and a width that fits the label.</summary>
public static class ButtonMath
{
    public static float Height(ButtonSize size) => size == ButtonSize.Small ? 28f : 36f;

    public static float Font(ButtonSize size) => size == ButtonSize.Small ? 14f : 16f;

    /// <summary>
    /// Estimated label width (0.55 em a character) plus 12 px padding each side, never narrower
    /// than the button is tall.
    /// </summary>
    public static float Width(int characters, ButtonSize size) =>
        Math.Max(Height(size), (float)Math.Ceiling(Math.Max(0, characters) * Font(size) * 0.55f) + 24f);
}

/// <summary>Stepper values: always inside min..max; a range with max below min collapses to min.</summary>
public static class StepperMath
{
    public static int Clamp(int value, int min, int max) =>
        max < min || value < min ? min : value > max ? max : value;

    /// <summary>Adds delta without overflowing, then clamps.</summary>
    public static int Step(int value, int delta, int min, int max) =>
        Clamp((int)Math.Clamp((long)value + delta, int.MinValue, int.MaxValue), min, max);
}

/// <summary>Layout building blocks shared by windows and tip cards.</summary>
public static class TipParts
{
    /// <summary>A row (horizontal) or column of children that sizes them to their preferred sizes.</summary>
    public static RectTransform Stack(Transform parent, string name, bool horizontal = false, float spacing = 6f)
    {
        RectTransform rect = Kit.Make(name, parent);
        HorizontalOrVerticalLayoutGroup group = horizontal
            ? rect.gameObject.AddComponent<HorizontalLayoutGroup>()
            : rect.gameObject.AddComponent<VerticalLayoutGroup>();
        group.spacing = spacing;
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = group.childForceExpandHeight = false;
        return rect;
    }

    /// <summary>Fixes a part's width (and height when given) and how much spare width it takes.</summary>
    public static void Size(Component target, float flexibleWidth, float width, float height = -1f)
    {
        LayoutElement size = Kit.Layout(target.gameObject);
        size.flexibleWidth = flexibleWidth;
        size.minWidth = size.preferredWidth = width;
        if (height >= 0f) size.minHeight = size.preferredHeight = height;
    }
}

public static class Kit
{
    /// <summary>Canvas order of kit windows; a window's layer adds to it.</summary>
    internal const int WindowOrder = 100;

    internal static RectTransform Make(string name, Transform parent)
    {
        RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rect.SetParent(parent, false);
        return rect;
    }

    internal static LayoutElement Layout(GameObject go)
    {
        LayoutElement size = go.GetComponent<LayoutElement>();
        return size != null ? size : go.AddComponent<LayoutElement>();
    }

    /// <summary>A titled panel centred under the UI root; higher layers draw above lower ones.</summary>
    public static KitPanel Window(string title, float width, int layer = 0)
    {
        RectTransform rect = Make("CyriBex.Window " + title, Core.Root.Transform);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(width, 0f);
        rect.gameObject.AddComponent<Image>().color = Theme.Panel;
        Canvas canvas = rect.gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = WindowOrder + layer;
        VerticalLayoutGroup group = rect.gameObject.AddComponent<VerticalLayoutGroup>();
        group.spacing = 8f;
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;
        ContentSizeFitter fitter = rect.gameObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        KitPanel panel = rect.gameObject.AddComponent<KitPanel>();
        panel.Header = TipParts.Stack(rect, "Header", true);
        TextMeshProUGUI heading = Label(panel.Header, "Title", title);
        heading.fontSize = 20f;
        Layout(heading.gameObject).flexibleWidth = 1f;
        panel.Content = TipParts.Stack(rect, "Content");
        ScreenWindows.Add(rect);
        return panel;
    }

    /// <summary>A window one layer above the regular ones, with a body and a bottom button row.</summary>
    public static KitDialog Dialog(string title, float width)
    {
        KitPanel panel = Window(title, width, 2);
        KitDialog dialog = panel.gameObject.AddComponent<KitDialog>();
        dialog.Panel = panel;
        dialog.Body = TipParts.Stack(panel.Content, "Body");
        return dialog;
    }

    public static TextMeshProUGUI Label(Transform parent, string name, string text = "")
    {
        TextMeshProUGUI label = Make(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = 16f;
        label.color = Theme.Text;
        return label;
    }

    public static void WrapText(TMP_Text text) => text.enableWordWrapping = true;

    public static KitButton Button(Transform parent, string label, Action onClick = null, bool primary = false) =>
        MakeButton(parent, label, onClick, primary, ButtonSize.Normal);

    /// <summary>A small square "-" or "+" button.</summary>
    public static KitButton StepButton(Transform parent, bool up, Action onClick)
    {
        KitButton button = MakeButton(parent, up ? "+" : "-", onClick, false, ButtonSize.Small);
        button.Fit = true;
        return button;
    }

    static KitButton MakeButton(Transform parent, string label, Action onClick, bool primary, ButtonSize size)
    {
        RectTransform rect = Make("Button", parent);
        Image image = rect.gameObject.AddComponent<Image>();
        UnityEngine.UI.Button button = rect.gameObject.AddComponent<UnityEngine.UI.Button>();
        LayoutElement layout = Layout(rect.gameObject);
        layout.minHeight = layout.preferredHeight = ButtonMath.Height(size);
        TextMeshProUGUI text = Label(rect, "Label", label);
        text.fontSize = ButtonMath.Font(size);
        text.alignment = TextAlignmentOptions.Center;
        KitButton kit = rect.gameObject.AddComponent<KitButton>();
        kit.Init(button, image, text, layout, size, primary);
        kit.OnClick = onClick;
        return kit;
    }

    /// <summary>[-] value [+] and, with maxLabel, a button that jumps to the maximum.</summary>
    public static KitStepper Stepper(Transform parent, int value, int min, int max, Action<int> onChange,
        string maxLabel = null)
    {
        RectTransform row = TipParts.Stack(parent, "Stepper", true, 4f);
        KitStepper stepper = row.gameObject.AddComponent<KitStepper>();
        stepper.Down = StepButton(row, false, () => stepper.Step(-1));
        stepper.Shown = Label(row, "Value");
        stepper.Shown.alignment = TextAlignmentOptions.Center;
        Layout(stepper.Shown.gameObject).minWidth = 48f;
        stepper.Up = StepButton(row, true, () => stepper.Step(1));
        if (maxLabel != null)
        {
            stepper.Top = MakeButton(row, maxLabel, stepper.StepToMax, false, ButtonSize.Small);
            stepper.Top.Fit = true;
        }
        stepper.Init(value, min, max, onChange);
        return stepper;
    }

    public static KitToggle Toggle(Transform parent, string label, bool value, Action<bool> onChange = null)
    {
        RectTransform row = TipParts.Stack(parent, "Toggle", true, 8f);
        UnityEngine.UI.Toggle toggle = row.gameObject.AddComponent<UnityEngine.UI.Toggle>();
        RectTransform box = Make("Box", row);
        box.gameObject.AddComponent<Image>().color = Theme.Field;
        TipParts.Size(box, 0f, 20f, 20f);
        RectTransform check = Make("Check", box);
        check.anchorMin = Vector2.zero;
        check.anchorMax = Vector2.one;
        Image mark = check.gameObject.AddComponent<Image>();
        mark.color = Theme.Accent;
        toggle.graphic = mark;
        Label(row, "Label", label);
        toggle.SetIsOnWithoutNotify(value);
        toggle.onValueChanged.AddListener(on => onChange?.Invoke(on));
        KitToggle kit = row.gameObject.AddComponent<KitToggle>();
        kit.Control = toggle;
        return kit;
    }

    static TMP_InputField Field(Transform parent, string name, string value)
    {
        RectTransform rect = Make(name, parent);
        rect.gameObject.AddComponent<Image>().color = Theme.Field;
        LayoutElement layout = Layout(rect.gameObject);
        layout.minHeight = layout.preferredHeight = ButtonMath.Height(ButtonSize.Small);
        TMP_InputField input = rect.gameObject.AddComponent<TMP_InputField>();
        input.SetTextWithoutNotify(value);
        return input;
    }

    /// <summary>A text field that commits when editing ends.</summary>
    public static KitTextField TextField(Transform parent, string value, Action<string> onCommit)
    {
        TMP_InputField input = Field(parent, "Field", value);
        input.onEndEdit.AddListener(text => onCommit?.Invoke(text));
        KitTextField kit = input.gameObject.AddComponent<KitTextField>();
        kit.Input = input;
        return kit;
    }

    /// <summary>A field with a hint that reports every change of its query.</summary>
    public static KitSearch Search(Transform parent, string hint, Action<string> onChange)
    {
        TMP_InputField input = Field(parent, "Search", "");
        Layout(input.gameObject).flexibleWidth = 1f;
        TextMeshProUGUI placeholder = Label(input.transform, "Placeholder", hint);
        placeholder.color = Theme.Muted;
        input.placeholder = placeholder;
        input.onValueChanged.AddListener(query => onChange?.Invoke(query));
        KitSearch kit = input.gameObject.AddComponent<KitSearch>();
        kit.Input = input;
        return kit;
    }

    /// <summary>A column of rows; height 0 means the default 240 px.</summary>
    public static KitList List(Transform parent, float height = 0f)
    {
        RectTransform rect = TipParts.Stack(parent, "List", false, 2f);
        rect.gameObject.AddComponent<Image>().color = Theme.Field;
        LayoutElement size = Layout(rect.gameObject);
        size.minHeight = size.preferredHeight = height > 0f ? height : 240f;
        size.flexibleWidth = 1f;
        return rect.gameObject.AddComponent<KitList>();
    }

    /// <summary>A button showing the chosen option; clicking it opens the option menu below it.</summary>
    public static KitDropdown Dropdown(Transform parent, string[] options, int index, Action<int> onChange)
    {
        RectTransform rect = TipParts.Stack(parent, "Dropdown", false, 2f);
        KitDropdown dropdown = rect.gameObject.AddComponent<KitDropdown>();
        KitButton current = Button(rect, "", dropdown.Flip);
        RectTransform menu = TipParts.Stack(rect, "Menu", false, 2f);
        menu.gameObject.AddComponent<Image>().color = Theme.Panel;
        LayoutElement menuSize = Layout(menu.gameObject);
        menuSize.ignoreLayout = true;
        menu.anchorMin = menu.anchorMax = menu.pivot = new Vector2(0f, 1f);
        menu.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        for (int i = 0; i < options.Length; i++)
        {
            int pick = i;
            Button(menu, options[i], () => dropdown.Pick(pick, true));
        }
        dropdown.Init(options, current, menu, menuSize, onChange);
        dropdown.Pick(index, false);
        return dropdown;
    }

    public static KitTabStrip TabStrip(Transform parent)
    {
        RectTransform rect = TipParts.Stack(parent, "Tabs", true, 4f);
        return rect.gameObject.AddComponent<KitTabStrip>();
    }

    /// <summary>An item slot: a square frame with an icon that shows only while set.</summary>
    public static KitSlot Slot(Transform parent, SlotSize size)
    {
        float side = size == SlotSize.Small ? 28f : 56f;
        RectTransform rect = Make("Slot", parent);
        rect.gameObject.AddComponent<Image>().color = Theme.Field;
        TipParts.Size(rect, 0f, side, side);
        RectTransform icon = Make("Icon", rect);
        icon.anchorMin = Vector2.zero;
        icon.anchorMax = Vector2.one;
        KitSlot slot = rect.gameObject.AddComponent<KitSlot>();
        slot.Image = icon.gameObject.AddComponent<Image>();
        slot.Icon = null;
        return slot;
    }

    /// <summary>A name shown above the target while the pointer is over it.</summary>
    public static void HoverName(Component target, string name)
    {
        TextMeshProUGUI label = Label(target.transform, "HoverName", name);
        label.fontSize = 13f;
        Layout(label.gameObject).ignoreLayout = true;
        RectTransform rect = label.rectTransform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0f);
        rect.anchoredPosition = new Vector2(0f, ButtonMath.Height(ButtonSize.Small));
        label.gameObject.SetActive(false);
        KitHover.On(target.gameObject, label.gameObject);
    }
}
