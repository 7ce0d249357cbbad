// Stand-in for the Unity engine, written for this game (AlneLin lunar base): ScrollRect (content moved by the normalised position; no dragging or inertia).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        private RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        private float VerticalRange()
        {
            if (m_Content == null || viewRect == null) return 0f;
            return Mathf.Max(0f, m_Content.rect.height - viewRect.rect.height);
        }

        // 1 = content at its top (anchoredPosition.y 0), 0 = scrolled to the bottom.
        public float verticalNormalizedPosition
        {
            get
            {
                var range = VerticalRange();
                if (m_Content == null || range <= 0f) return 0f;
                return 1f - m_Content.anchoredPosition.y / range;
            }
            set
            {
                if (m_Content == null) return;
                var position = m_Content.anchoredPosition;
                position.y = (1f - Mathf.Clamp01(value)) * VerticalRange();
                m_Content.anchoredPosition = position;
            }
        }

        // The stand-in simulates no scroll inertia, so there is no movement to stop.
        public void StopMovement() { }
    }
}
