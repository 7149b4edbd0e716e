// Plain stand-in of TextMeshPro (TMPro): text storage, rich-text tags stripped into textInfo, vertex colours and a
// preferred size from the char count, for running the project's code outside Unity.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        Colors32 = 16,
    }

    /// <summary>
    /// Text component. Setting the text rebuilds textInfo at once: tags stripped, one character info
    /// per shown char, four vertex colours (from color) per visible char. Vertex colours the caller
    /// writes stay until the text (or color) is set again.
    /// </summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        private TMP_TextInfo info;

        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                info = Parse(m_text);
            }
        }

        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }

        public TMP_TextInfo textInfo => info ??= Parse(m_text);

        /// <summary>Setting the colour repaints every vertex with it, as a mesh rebuild would.</summary>
        public override Color color
        {
            get => base.color;
            set
            {
                base.color = value;
                if (info != null) Array.Fill(info.meshInfo[0].colors32, (Color32)value);
            }
        }

        /// <summary>Longest line's char count * fontSize * 0.6.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                int current = 0;
                foreach (TMP_CharacterInfo c in textInfo.characterInfo)
                {
                    if (c.character == '\n') current = 0;
                    else if (c.character != '\r') longest = Math.Max(longest, ++current);
                }
                return longest * fontSize * 0.6f;
            }
        }

        /// <summary>Line count * fontSize * 1.2 (no text, no line).</summary>
        public float preferredHeight
        {
            get
            {
                TMP_CharacterInfo[] chars = textInfo.characterInfo;
                int lines = chars.Length == 0 ? 0 : 1 + Array.FindAll(chars, c => c.character == '\n').Length;
                return lines * fontSize * 1.2f;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>Nothing to upload here: textInfo's vertex colours are what is shown.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        private TMP_TextInfo Parse(string source)
        {
            List<TMP_CharacterInfo> chars = new List<TMP_CharacterInfo>();
            int visibleCount = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '<' && i + 1 < source.Length && IsTagStart(source[i + 1]))
                {
                    int end = source.IndexOf('>', i + 1);
                    if (end > 0)
                    {
                        i = end;
                        continue;
                    }
                }
                bool visible = !char.IsWhiteSpace(c);
                chars.Add(new TMP_CharacterInfo
                {
                    character = c,
                    index = i,
                    isVisible = visible,
                    materialReferenceIndex = 0,
                    vertexIndex = visible ? 4 * visibleCount++ : 0,
                });
            }

            Color32[] colors = new Color32[4 * visibleCount];
            Array.Fill(colors, (Color32)color);
            return new TMP_TextInfo
            {
                characterCount = chars.Count,
                characterInfo = chars.ToArray(),
                meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } },
            };
        }

        private static bool IsTagStart(char c)
        {
            return char.IsLetter(c) || c == '/' || c == '#' || c == '=';
        }
    }

    /// <summary>The UI text component.</summary>
    public class TextMeshProUGUI : TMP_Text { }
}
