// Stand-in for TMPro.TMP_Text and its option enums: the text and its look held (nothing draws; host/ reads text).
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only three alignments are defined here, with the same numbers TMP gives them; TMP's
    /// TextAlignmentOptions holds many more.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        MidlineLeft = 4097
    }

    /// <summary>
    /// TMP's FontStyles also has Italic, Underline and other flags; only Normal and Bold exist in
    /// this stub.
    /// </summary>
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    /// <summary>
    /// TMP's TextWrappingModes also has NoWrap and the whitespace-preserving modes; this stub
    /// defines Normal alone.
    /// </summary>
    public enum TextWrappingModes
    {
        Normal = 1
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] private bool m_isRichText = true;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public TextWrappingModes textWrappingMode
        {
            get => m_TextWrappingMode;
            set => m_TextWrappingMode = value;
        }

        public bool richText
        {
            get => m_isRichText;
            set => m_isRichText = value;
        }

        /// <summary>The colour's alpha.</summary>
        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>
        /// TMP's formatted text: {n} is the n-th value; {n:d} with one digit d shows d decimals ("{1:1}" gives 16.7);
        /// a longer pattern ("00", "000.0") is a numeric format.
        /// </summary>
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);

        private static string Format(string source, params float[] args)
        {
            var result = new StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '{' ? source.IndexOf('}', i) : -1;
                if (close < 0)
                {
                    result.Append(source[i]);
                    continue;
                }
                string spec = source.Substring(i + 1, close - i - 1);
                int colon = spec.IndexOf(':');
                string indexPart = colon < 0 ? spec : spec.Substring(0, colon);
                if (!int.TryParse(indexPart, out int index) || index < 0 || index >= args.Length)
                {
                    result.Append(source[i]);
                    continue;
                }
                string pattern = colon < 0 ? "" : spec.Substring(colon + 1);
                float value = args[index];
                if (pattern.Length == 0) result.Append(value.ToString("0.##", CultureInfo.InvariantCulture));
                else if (pattern.Length == 1 && char.IsDigit(pattern[0])) result.Append(value.ToString("F" + pattern, CultureInfo.InvariantCulture));
                else result.Append(value.ToString(pattern, CultureInfo.InvariantCulture));
                i = close;
            }
            return result.ToString();
        }
    }
}
