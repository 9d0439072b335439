/*
 * The state holders of the kit's widgets. Each sits on the root of its widget's object tree, so
 * callers reach the GameObject, transform and layout of the widget through it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyriBex.UI;

/// <summary>A window: a title row, and Content for the caller's parts.</summary>
public sealed class KitPanel : MonoBehaviour
{
    public RectTransform Content { get; internal set; }
    internal RectTransform Header;

    /// <summary>Adds a Close button to the title row.</summary>
    public void AddClose(Action close) => Kit.Button(Header, Core.Lang.T("ui.close", "Close"), close).Fit = true;

    void OnEnable() => ScreenWindows.Invalidate();
    void OnDisable() => ScreenWindows.Invalidate();
    void OnDestroy() => ScreenWindows.Remove((RectTransform)transform);
}

public sealed class KitDialog : MonoBehaviour
{
    public KitPanel Panel { get; internal set; }
    public RectTransform Body { get; internal set; }
    RectTransform _buttons;

    /// <summary>Adds a button to the row under the body; the row is made with the first button.</summary>
    public KitButton AddButton(string label, Action onClick)
    {
        if (_buttons == null) _buttons = TipParts.Stack(Panel.Content, "Buttons", true);
        return Kit.Button(_buttons, label, onClick);
    }

    /// <summary>Hidden at once, destroyed at the end of the frame.</summary>
    public void Close()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}

public sealed class KitButton : MonoBehaviour
{
    UnityEngine.UI.Button _button;
    Image _image;
    TextMeshProUGUI _label;
    LayoutElement _layout;
    ButtonSize _size;
    bool _primary;
    bool _quiet;
    bool _fit;
    bool _lit;

    /// <summary>Run on click while the button is interactable.</summary>
    public Action OnClick { get; set; }

    public string Label
    {
        get => _label.text;
        set { _label.text = value; Measure(); }
    }

    public bool Interactable
    {
        get => _button.interactable;
        set => _button.interactable = value;
    }

    /// <summary>True: as wide as the label; false: takes spare width.</summary>
    public bool Fit
    {
        get => _fit;
        set { _fit = value; Measure(); }
    }

    /// <summary>A primary button drawn in the muted accent.</summary>
    public bool QuietPrimary
    {
        get => _quiet;
        set { _quiet = value; Paint(); }
    }

    /// <summary>Highlighted, as the open tab is.</summary>
    internal bool Lit
    {
        get => _lit;
        set { _lit = value; Paint(); }
    }

    internal void Init(UnityEngine.UI.Button button, Image image, TextMeshProUGUI label, LayoutElement layout,
        ButtonSize size, bool primary)
    {
        _button = button;
        _image = image;
        _label = label;
        _layout = layout;
        _size = size;
        _primary = primary;
        _button.onClick.AddListener(Click);
        Measure();
        Paint();
    }

    void Click()
    {
        if (_button.interactable) OnClick?.Invoke();
    }

    void Measure()
    {
        _layout.flexibleWidth = _fit ? 0f : 1f;
        _layout.minWidth = _layout.preferredWidth = ButtonMath.Width(_label.text.Length, _size);
    }

    void Paint() => _image.color = _lit ? Theme.Selected : !_primary ? Theme.Button : _quiet ? Theme.Quiet : Theme.Accent;
}

public sealed class KitTabStrip : MonoBehaviour
{
    public KitTab Tab(string label, Action onClick)
    {
        KitButton button = Kit.Button(transform, label, onClick);
        button.Fit = true;
        KitTab tab = button.gameObject.AddComponent<KitTab>();
        tab.Button = button;
        return tab;
    }
}

public sealed class KitTab : MonoBehaviour
{
    internal KitButton Button;

    /// <summary>Whether this is the tab of the page shown.</summary>
    public bool Open
    {
        get => Button.Lit;
        set => Button.Lit = value;
    }
}

/// <summary>A clickable list row: a lead part (icon slot), a label and an optional second line.</summary>
public sealed class KitRow : MonoBehaviour
{
    internal UnityEngine.UI.Button Button;
    internal Image Image;
    internal TextMeshProUGUI Sub;
    Action _onClick;
    bool _selected;

    public Transform Lead { get; internal set; }

    /// <summary>A row without a handler is not clickable.</summary>
    public Action OnClick
    {
        get => _onClick;
        set { _onClick = value; Button.interactable = value != null; }
    }

    public bool Selected
    {
        get => _selected;
        set { _selected = value; Image.color = value ? Theme.Selected : Theme.Row; }
    }

    public void SetSub(string text)
    {
        Sub.text = text;
        Sub.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }

    internal void Click()
    {
        if (Button.interactable) _onClick?.Invoke();
    }
}

public sealed class KitList : MonoBehaviour
{
    readonly List<KitRow> _rows = [];

    public KitRow AddRow(string text)
    {
        RectTransform rect = TipParts.Stack(transform, "Row", true, 6f);
        KitRow row = rect.gameObject.AddComponent<KitRow>();
        row.Image = rect.gameObject.AddComponent<Image>();
        row.Button = rect.gameObject.AddComponent<UnityEngine.UI.Button>();
        row.Button.onClick.AddListener(row.Click);
        Kit.Layout(rect.gameObject).minHeight = 30f;
        row.Lead = TipParts.Stack(rect, "Lead", true, 0f);
        RectTransform texts = TipParts.Stack(rect, "Text", false, 0f);
        Kit.Label(texts, "Label", text);
        row.Sub = Kit.Label(texts, "Sub");
        row.Sub.fontSize = 12f;
        row.Sub.color = Theme.Muted;
        row.SetSub(null);
        row.OnClick = null;
        row.Selected = false;
        _rows.Add(row);
        return row;
    }

    /// <summary>Removes every row; they leave the screen at once.</summary>
    public void Clear()
    {
        foreach (KitRow row in _rows)
        {
            if (row == null) continue;
            row.gameObject.SetActive(false);
            Destroy(row.gameObject);
        }
        _rows.Clear();
    }
}

public sealed class KitSearch : MonoBehaviour
{
    internal TMP_InputField Input;

    public string Query => Input.text;
}

public sealed class KitTextField : MonoBehaviour
{
    internal TMP_InputField Input;

    /// <summary>Setting the text does not commit it.</summary>
    public string Value
    {
        get => Input.text;
        set => Input.SetTextWithoutNotify(value);
    }

    public int MaxLength
    {
        get => Input.characterLimit;
        set => Input.characterLimit = value;
    }

    /// <summary>Takes all the width of its parent.</summary>
    public bool Fill
    {
        get => Kit.Layout(gameObject).flexibleWidth > 0f;
        set => Kit.Layout(gameObject).flexibleWidth = value ? 1f : 0f;
    }
}

public sealed class KitToggle : MonoBehaviour
{
    internal UnityEngine.UI.Toggle Control;

    /// <summary>Setting a different value reports it like a click.</summary>
    public bool Value
    {
        get => Control.isOn;
        set => Control.isOn = value;
    }

    public bool Interactable
    {
        get => Control.interactable;
        set => Control.interactable = value;
    }

    public void SetValueWithoutNotify(bool value) => Control.SetIsOnWithoutNotify(value);
}

/// <summary>A whole number in a range: the buttons step it and report changes; setting it does not.</summary>
public sealed class KitStepper : MonoBehaviour
{
    internal KitButton Down;
    internal KitButton Up;
    internal KitButton Top;
    internal TextMeshProUGUI Shown;
    Action<int> _onChange;
    Func<int, string> _format;
    int _value;
    int _min;
    int _max;
    bool _interactable = true;

    public int Value
    {
        get => _value;
        set => Set(value, false);
    }

    /// <summary>How the value is shown; null shows the number.</summary>
    public Func<int, string> Format
    {
        get => _format;
        set { _format = value; Show(); }
    }

    public bool Interactable
    {
        get => _interactable;
        set { _interactable = value; Show(); }
    }

    /// <summary>A new range clamps the value into it without reporting.</summary>
    public void SetRange(int min, int max)
    {
        _min = min;
        _max = max;
        Set(_value, false);
    }

    internal void Init(int value, int min, int max, Action<int> onChange)
    {
        _onChange = onChange;
        _min = min;
        _max = max;
        Set(value, false);
    }

    internal void Step(int delta) => Set(StepperMath.Step(_value, delta, _min, _max), true);

    internal void StepToMax() => Set(_max, true);

    void Set(int value, bool report)
    {
        value = StepperMath.Clamp(value, _min, _max);
        bool changed = value != _value;
        _value = value;
        Show();
        if (report && changed) _onChange?.Invoke(value);
    }

    void Show()
    {
        Shown.text = _format != null ? _format(_value) : _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Down.Interactable = _interactable && _value > _min;
        Up.Interactable = _interactable && _value < StepperMath.Clamp(_max, _min, _max);
        if (Top != null) Top.Interactable = Up.Interactable;
    }
}

public sealed class KitDropdown : MonoBehaviour
{
    string[] _options;
    KitButton _current;
    RectTransform _menu;
    LayoutElement _menuSize;
    Action<int> _onChange;

    public int Index { get; private set; } = -1;

    public float MenuMinWidth
    {
        get => _menuSize.minWidth;
        set => _menuSize.minWidth = value;
    }

    internal void Init(string[] options, KitButton current, RectTransform menu, LayoutElement menuSize,
        Action<int> onChange)
    {
        _options = options;
        _current = current;
        _menu = menu;
        _menuSize = menuSize;
        _onChange = onChange;
    }

    /// <summary>Opens or closes the option menu.</summary>
    internal void Flip() => _menu.gameObject.SetActive(!_menu.gameObject.activeSelf);

    /// <summary>Chooses an option and closes the menu; a chosen change is reported.</summary>
    internal void Pick(int index, bool report)
    {
        _menu.gameObject.SetActive(false);
        if (_options.Length == 0) return;
        index = StepperMath.Clamp(index, 0, _options.Length - 1);
        bool changed = index != Index;
        Index = index;
        _current.Label = _options[index];
        if (report && changed) _onChange?.Invoke(index);
    }
}

public sealed class KitSlot : MonoBehaviour
{
    internal Image Image;

    public Sprite Icon
    {
        get => Image.sprite;
        set { Image.sprite = value; Image.enabled = value != null; }
    }
}

/// <summary>Marks the strip of kit buttons a host panel carries, so it can be measured alone.</summary>
public sealed class KitHostStrip : MonoBehaviour
{
}

/// <summary>Tip cards of one window, shown in one area while the pointer is over their target.</summary>
public sealed class KitTips : MonoBehaviour
{
    RectTransform _area;

    public static KitTips For(KitPanel panel, RectTransform area)
    {
        foreach (KitTips tips in panel.GetComponents<KitTips>())
            if (tips._area == area) return tips;
        KitTips made = panel.gameObject.AddComponent<KitTips>();
        made._area = area;
        return made;
    }

    /// <summary>The card lives as long as its target.</summary>
    public void Add(GameObject target, string detail, string title = null)
    {
        RectTransform card = TipParts.Stack(_area, "Tip", false, 4f);
        card.gameObject.AddComponent<Image>().color = Theme.PanelHud;
        if (!string.IsNullOrEmpty(title)) Kit.Label(card, "Title", title);
        Kit.WrapText(Kit.Label(card, "Detail", detail));
        card.gameObject.SetActive(false);
        KitHover.On(target, card.gameObject);
    }
}

/// <summary>Shows an object while the pointer is over this one.</summary>
internal sealed class KitHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    GameObject _shown;

    internal static void On(GameObject target, GameObject shown) => target.AddComponent<KitHover>()._shown = shown;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_shown != null) _shown.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData) => Hide();

    void OnDisable() => Hide();

    void OnDestroy()
    {
        if (_shown != null) Destroy(_shown);
    }

    void Hide()
    {
        if (_shown != null) _shown.SetActive(false);
    }
}
