// Stand-in for the Unity engine, written for this game (AlneLin lunar base): TMPro texts; sizes are estimated from character count and font size, no glyphs are laid out.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Center = 514
    }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        private const float CharacterWidth = .55f;
        private const float LineHeight = 1.25f;
        private static readonly Regex LineBreakTag = new Regex("<br\\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex("<[^<>]*>");

        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private float m_fontSizeMin = 18f;
        [SerializeField] private float m_fontSizeMax = 72f;
        [SerializeField] private bool m_enableAutoSizing;
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private bool m_enableWordWrapping = true;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
            }
        }

        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }

        public float preferredWidth => GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity).x;

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var size = m_enableAutoSizing ? m_fontSizeMax : m_fontSize;
            return Measure(text, size, m_enableWordWrapping ? width : float.PositiveInfinity, m_isRichText);
        }

        // Text is measured on demand (GetPreferredValues) and never meshed, so there is nothing to update.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        /// <summary>
        /// TextMeshPro builds a quad for each glyph, but here every text leaves builtMesh with no
        /// vertices.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        // Width: widest line x .55 x size; height: lines x 1.25 x size; greedy word wrapping at wrapWidth.
        private static Vector2 Measure(string text, float size, float wrapWidth, bool richText)
        {
            if (string.IsNullOrEmpty(text) || size <= 0f) return Vector2.zero;
            // Every span in angle brackets is dropped, even a tag TextMeshPro would not recognise
            // and would print as literal text.
            if (richText) text = Tag.Replace(LineBreakTag.Replace(text, "\n"), string.Empty);
            text = text.Replace("\r", string.Empty);
            var charWidth = CharacterWidth * size;
            var maxChars = wrapWidth > 0f && !float.IsInfinity(wrapWidth) && !float.IsNaN(wrapWidth)
                ? Math.Max(1, (int)(wrapWidth / charWidth + 1e-4f))
                : int.MaxValue;
            int lines = 0, widest = 0;
            foreach (var paragraph in text.Split('\n'))
            {
                var line = 0;
                var first = true;
                foreach (var word in paragraph.Split(' '))
                {
                    var length = word.Length;
                    var needed = first ? length : line + 1 + length;
                    first = false;
                    if (needed <= maxChars)
                    {
                        line = needed;
                        continue;
                    }
                    if (line > 0)
                    {
                        widest = Math.Max(widest, line);
                        lines++;
                    }
                    while (length > maxChars)
                    {
                        widest = Math.Max(widest, maxChars);
                        lines++;
                        length -= maxChars;
                    }
                    line = length;
                }
                widest = Math.Max(widest, line);
                lines++;
            }
            return new Vector2(widest * charWidth, lines * LineHeight * size);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
