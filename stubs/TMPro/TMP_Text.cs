// Stand-in for TextMeshPro's TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro. See README.md.
// Nothing is drawn: the text and its settings are kept as set; the preferred width is worked out
// from the characters and the font size.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? string.Empty;
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
            }
        }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        // Left, top, right, bottom.
        public Vector4 margin { get; set; }

        // The width of the longest line (rich-text tags left out), counting a full-width character as
        // one em and any other as half an em, plus the left and right margins.
        public float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in m_text.Split('\n'))
                {
                    float w = 0f;
                    bool inTag = false;
                    foreach (char ch in line)
                    {
                        if (ch == '<') inTag = true;
                        if (!inTag) w += ch >= 0x1100 ? m_fontSize : m_fontSize * 0.5f;
                        if (ch == '>') inTag = false;
                    }
                    widest = Mathf.Max(widest, w);
                }
                return widest + margin.x + margin.z;
            }
        }
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        BottomRight = 8,
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
