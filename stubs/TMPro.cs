// Stand-in for TextMeshPro (TMPro): plain text components that keep their values.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping;
        public float characterSpacing;

        /// <summary>An estimate without font metrics: 0.55 em a character, 1.2 em a line.</summary>
        public UnityEngine.Vector2 GetPreferredValues(string text)
        {
            float widest = 0;
            string[] lines = (text ?? "").Split('\n');
            foreach (string line in lines) widest = System.Math.Max(widest, line.Length * fontSize * 0.55f);
            return new UnityEngine.Vector2(widest, lines.Length * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Typing is up to the host: setting text reports onValueChanged; onEndEdit is invoked by whoever ends the edit.</summary>
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Graphic placeholder;
        public int characterLimit;
        private string _text = "";

        public string text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string value) => _text = value ?? "";
    }
}
