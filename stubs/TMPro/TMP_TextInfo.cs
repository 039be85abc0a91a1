// Stand-in for TextMesh Pro's parsed-text data (TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo, TMP_MeshInfo): a real,
// small rich-text parse. Tags are stripped; <link> makes links, <color> sets vertex colours, <br> breaks the line,
// <sprite> is one visible character; other known tags (b, i, u, size, ...) are ignored; unknown tags stay as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Parse reads the source in one pass and keeps every recognised tag out of the character list.
    /// Each remaining character is recorded with its source index, line, column and current colour.
    /// A link runs from its &lt;link&gt; tag to the next &lt;/link&gt;, the next &lt;link&gt;, or
    /// the end of the text. A stack of colours lets &lt;/color&gt; restore the colour that was in
    /// force before. Once parsing ends, each character gets four vertex colours in a single mesh.
    /// </summary>
    public struct TMP_CharacterInfo
    {
        public char character;
        /// <summary>Index of the character in the source string (tags included).</summary>
        public int index;
        public bool isVisible;
        public int lineNumber;
        public int materialReferenceIndex;
        /// <summary>First of the character's four vertices in meshInfo[materialReferenceIndex]: 4 * its index.</summary>
        public int vertexIndex;
        public Color32 color;
    }

    public struct TMP_MeshInfo
    {
        /// <summary>Four colours per character, in character order; edits stay until the text is parsed again.</summary>
        public Color32[] colors32;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID() => linkId ?? "";
        public string GetLinkText() => linkText ?? "";
    }

    /// <summary>The parse of a text. The arrays are exactly characterCount / linkCount long.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        /// <summary>
        /// There is always exactly one mesh here, whatever fonts or sprites the text uses, whereas
        /// TextMesh Pro keeps one mesh per material.
        /// </summary>
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
        int[] columns = new int[0];

        public TMP_TextInfo() { }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }

        /// <summary>Position of a character within its line (stand-in layout).</summary>
        internal int Column(int characterIndex) => columns[characterIndex];

        static readonly HashSet<string> IgnoredTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "b", "i", "u", "s", "size", "font", "align", "alpha", "mark", "sup", "sub", "style", "voffset", "cspace",
            "mspace", "indent", "line-height", "line-indent", "nobr", "lowercase", "uppercase", "allcaps", "smallcaps",
            "pos", "margin", "width", "rotate", "gradient", "material", "space", "page", "strikethrough", "underline",
            "font-weight",
        };

        internal static TMP_TextInfo Parse(TMP_Text owner, string source, Color32 baseColor)
        {
            var chars = new List<TMP_CharacterInfo>();
            var columnList = new List<int>();
            var links = new List<TMP_LinkInfo>();
            var colors = new Stack<Color32>();
            Color32 current = baseColor;
            int line = 0, column = 0;
            int linkStart = -1, linkIdStart = 0, linkIdLength = 0;
            string linkId = null;

            void Add(char c, int sourceIndex, bool visible)
            {
                chars.Add(new TMP_CharacterInfo
                {
                    character = c, index = sourceIndex, isVisible = visible, lineNumber = line,
                    materialReferenceIndex = 0, vertexIndex = 4 * chars.Count, color = current,
                });
                columnList.Add(column);
                column++;
                // Lines advance only at newline characters here, while TextMesh Pro also starts a
                // new line wherever word wrapping breaks the text.
                if (c == '\n') { line++; column = 0; }
            }

            void CloseLink()
            {
                if (linkStart < 0) return;
                var text = new System.Text.StringBuilder();
                for (int k = linkStart; k < chars.Count; k++) text.Append(chars[k].character);
                links.Add(new TMP_LinkInfo
                {
                    textComponent = owner, hashCode = (linkId ?? "").GetHashCode(),
                    linkIdFirstCharacterIndex = linkIdStart, linkIdLength = linkIdLength,
                    linkTextfirstCharacterIndex = linkStart, linkTextLength = chars.Count - linkStart,
                    linkId = linkId, linkText = text.ToString(),
                });
                linkStart = -1;
            }

            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i + 1)
                    {
                        string tag = source.Substring(i + 1, close - i - 1);
                        bool closing = tag.StartsWith("/");
                        string body = closing ? tag.Substring(1) : tag;
                        int cut = body.IndexOfAny(new[] { '=', ' ' });
                        string name = (cut < 0 ? body : body.Substring(0, cut)).Trim().ToLowerInvariant();
                        string rest = cut >= 0 && body[cut] == '=' ? body.Substring(cut + 1).Trim() : null;
                        // A link id may hold spaces unquoted (<link=Battle Mage>); other values end at a space.
                        string value = rest == null ? null
                            : name == "link" && !rest.StartsWith("\"") && !rest.StartsWith("'") ? rest : Unquote(ValueOf(rest));
                        bool handled = true;
                        if (name == "link")
                        {
                            CloseLink();
                            if (!closing)
                            {
                                linkStart = chars.Count;
                                linkId = value ?? "";
                                linkIdStart = i + 1 + (cut >= 0 ? cut + 1 : body.Length);
                                linkIdLength = linkId.Length;
                            }
                        }
                        else if (name == "color" || (!closing && name.StartsWith("#")))
                        {
                            if (closing) { if (colors.Count > 0) current = colors.Pop(); }
                            else
                            {
                                colors.Push(current);
                                if (TryColor(name.StartsWith("#") ? name : value, out Color32 parsed)) current = parsed;
                            }
                        }
                        else if (name == "br" && !closing) Add('\n', i, false);
                        else if (name == "sprite" && !closing) Add('\uE000', i, true);
                        else if (name == "noparse" || IgnoredTags.Contains(name)) { }
                        else handled = false;
                        if (handled)
                        {
                            i = close + 1;
                            continue;
                        }
                    }
                }
                Add(c, i, !char.IsWhiteSpace(c) && !char.IsControl(c));
                i++;
            }
            CloseLink();

            var info = new TMP_TextInfo(owner)
            {
                characterCount = chars.Count,
                linkCount = links.Count,
                lineCount = chars.Count == 0 ? 0 : line + (column > 0 ? 1 : 0),
                characterInfo = chars.ToArray(),
                linkInfo = links.ToArray(),
                columns = columnList.ToArray(),
            };
            var vertexColors = new Color32[4 * chars.Count];
            for (int k = 0; k < chars.Count; k++)
                for (int v = 0; v < 4; v++) vertexColors[4 * k + v] = chars[k].color;
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = vertexColors } };
            return info;
        }

        /// <summary>The attribute value: up to the first space unless quoted (e.g. sprite=3 tint=1).</summary>
        static string ValueOf(string rest)
        {
            rest = rest.TrimStart();
            if (rest.Length > 0 && (rest[0] == '"' || rest[0] == '\''))
            {
                int end = rest.IndexOf(rest[0], 1);
                return end > 0 ? rest.Substring(0, end + 1) : rest;
            }
            int space = rest.IndexOf(' ');
            return space < 0 ? rest : rest.Substring(0, space);
        }

        static string Unquote(string s)
        {
            if (s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0]) return s.Substring(1, s.Length - 2);
            return s;
        }

        static readonly Dictionary<string, Color32> NamedColors = new Dictionary<string, Color32>(StringComparer.OrdinalIgnoreCase)
        {
            { "black", new Color32(0, 0, 0, 255) }, { "white", new Color32(255, 255, 255, 255) },
            { "red", new Color32(255, 0, 0, 255) }, { "green", new Color32(0, 255, 0, 255) },
            { "blue", new Color32(0, 0, 255, 255) }, { "yellow", new Color32(255, 255, 0, 255) },
            { "orange", new Color32(255, 128, 0, 255) }, { "purple", new Color32(160, 32, 240, 255) },
        };

        static bool TryColor(string s, out Color32 color)
        {
            color = default;
            if (string.IsNullOrEmpty(s)) return false;
            if (NamedColors.TryGetValue(s, out color)) return true;
            if (s[0] != '#') return false;
            string hex = s.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = new System.Text.StringBuilder();
                foreach (char h in hex) expanded.Append(h).Append(h);
                hex = expanded.ToString();
            }
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgba)) return false;
            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }
    }
}
