// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro) and TMP_TextUtilities:
// the text is kept as set; textInfo comes from a real parse of the rich text (links, characters, vertex colours),
// and link hit tests use a small fixed stand-in layout (see TMP_StandInLayout).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255,
    }

    /// <summary>
    /// A TMP text. text is kept as set (null reads back as ""). textInfo is rebuilt from the rich text when it is
    /// read after text or color changed, and kept otherwise, so edits to its vertex colours stay until then.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] bool m_textInfoValid;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (m_text == value) return;
                m_text = value;
                m_textInfoValid = false;
            }
        }

        public override Color color
        {
            get => base.color;
            set
            {
                if (base.color.Equals(value)) return;
                base.color = value;
                m_textInfoValid = false;
            }
        }

        /// <summary>The parsed text: characters, links and the vertex colours of mesh 0.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || !m_textInfoValid)
                {
                    m_textInfo = TMP_TextInfo.Parse(this, m_text ?? "", color);
                    m_textInfoValid = true;
                }
                return m_textInfo;
            }
        }

        /// <summary>Pushes edited vertex data to the mesh; there is no mesh, so the edits simply stay in textInfo.</summary>
        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>
    /// The stand-in layout used for hit tests, since nothing is laid out: no wrapping, lines break only at
    /// newlines (and &lt;br&gt;). Character i of its line L occupies, in world units,
    /// x in [p.x + rect.xMin + i*10, +10) and y in [p.y + rect.yMax - (L+1)*20, p.y + rect.yMax - L*20),
    /// where p is transform.position and rect is the RectTransform's rect. Screen points equal world points
    /// (the texts sit on a screen-space overlay canvas; the camera argument is ignored).
    /// </summary>
    public static class TMP_StandInLayout
    {
        public const float CharacterWidth = 10f;
        public const float LineHeight = 20f;

        /// <summary>The stand-in rectangle of a character: (xMin, yMin, xMax, yMax).</summary>
        public static (float xMin, float yMin, float xMax, float yMax) CharacterBounds(TMP_Text text, int characterIndex)
        {
            TMP_TextInfo info = text.textInfo;
            Vector3 p = text.transform.position;
            Rect r = text.transform is RectTransform rt ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            int line = info.characterInfo[characterIndex].lineNumber;
            int column = info.Column(characterIndex);
            float xMin = p.x + r.x + column * CharacterWidth;
            float yMax = p.y + r.y + r.height - line * LineHeight;
            return (xMin, yMax - LineHeight, xMin + CharacterWidth, yMax);
        }

        /// <summary>A point (screen = world) over the first character of the given link, for a host or test to aim at.</summary>
        public static Vector3 LinkPoint(TMP_Text text, int linkIndex)
        {
            TMP_LinkInfo link = text.textInfo.linkInfo[linkIndex];
            var b = CharacterBounds(text, link.linkTextfirstCharacterIndex);
            return new Vector3((b.xMin + b.xMax) / 2f, (b.yMin + b.yMax) / 2f, 0f);
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index of the link whose characters' stand-in rectangles (TMP_StandInLayout) contain the
        /// position, or -1.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            TMP_TextInfo info = text.textInfo;
            for (int l = 0; l < info.linkCount; l++)
            {
                TMP_LinkInfo link = info.linkInfo[l];
                for (int i = 0; i < link.linkTextLength; i++)
                {
                    int c = link.linkTextfirstCharacterIndex + i;
                    if (c >= info.characterCount || info.characterInfo[c].character == '\n') continue;
                    var b = TMP_StandInLayout.CharacterBounds(text, c);
                    if (position.x >= b.xMin && position.x < b.xMax && position.y >= b.yMin && position.y < b.yMax) return l;
                }
            }
            return -1;
        }
    }
}
