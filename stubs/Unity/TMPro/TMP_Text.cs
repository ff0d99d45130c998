// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and FontStyles (TextMesh Pro): text, colour and font style of
// a label; nothing is drawn. TMP_Text is not abstract here, so it can be added as a component.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10,
        SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;

        public virtual string text { get => m_text; set => m_text = value; }

        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
