// Stand-in for Unity's UnityEngine.UI scrolling and layout (ScrollRect, VerticalLayoutGroup, ContentSizeFitter):
// no layout is computed; the scroll position is kept as set and the layout calls do nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A scroll view. The normalized position is kept as set (x horizontal, y vertical; 1 is the top).</summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set => m_NormalizedPosition = value;
        }

        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
        }
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
        /// <summary>Does nothing: there is no layout.</summary>
        public virtual void CalculateLayoutInputVertical() { }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>Does nothing: there is no layout.</summary>
        public virtual void SetLayoutVertical() { }
    }
}
