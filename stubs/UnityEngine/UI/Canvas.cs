// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Canvas, CanvasGroup, CanvasRenderer and RectMask2D.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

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

        public bool isRootCanvas => rootCanvas == this;

        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    public sealed class CanvasRenderer : Component
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_CullTransparentMesh;

        public bool cullTransparentMesh { get => m_CullTransparentMesh; set => m_CullTransparentMesh = value; }
        public float GetAlpha() => m_Alpha;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
    }
}

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
        public Rect canvasRect => rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
    }
}
