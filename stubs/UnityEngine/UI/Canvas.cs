// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Canvas, CanvasGroup, CanvasRenderer and RectMask2D.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var found = t.GetComponent<Canvas>();
                    if (found != null) root = found;
                }
                return root;
            }
        }

        // Layout is computed on demand (RectTransform.rect), so there is nothing to update.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour
    {
    }
}
