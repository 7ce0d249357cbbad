/*
 * Slow parallax push-in on a cutscene frame. The background RawImage on this object pans and zooms
 * through its uvRect, while the foreground image scales and shifts, and the panel mask switches to
 * the frame's shape. Show picks the frame, LateUpdate feeds Animate an eased progress over 32
 * unscaled seconds, and OnDisable resets everything.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    [RequireComponent(typeof(RawImage), typeof(RectMask2D))]
    public sealed class CutsceneParallax : MonoBehaviour
    {
        [System.Serializable]
        private sealed class Frame
        {
            public Texture2D background;
            public Texture2D foreground;
            public Vector2 travel;
            /// <summary>
            /// Foreground scale reached at the end of the move; it starts at 1.025.
            /// </summary>
            public float foregroundZoom = 1.065f;
        }

        [SerializeField] private Frame[] frames;
        [SerializeField] private RawImage foreground;
        [SerializeField] private CutsceneLayerMask panelMask;

        private RawImage background;
        private RectTransform bounds;
        /// <summary>
        /// -1 means no frame is active and LateUpdate does nothing.
        /// </summary>
        private int activeFrame = -1;
        private float beganAt;

        private void Awake()
        {
            background = GetComponent<RawImage>();
            bounds = (RectTransform)transform;
        }

        public void Show(int index)
        {
            background.texture = frames[index].background;
            foreground.texture = frames[index].foreground;
            panelMask.Show(index);
            // Textures and mask are reapplied on every call, but showing the same index again
            // keeps the running move instead of restarting it.
            if (index == activeFrame) return;
            activeFrame = index;
            beganAt = Time.unscaledTime;
            Animate(0);
        }

        private void LateUpdate()
        {
            if (activeFrame >= 0)
                Animate(Mathf.SmoothStep(0, 1, Mathf.Clamp01((Time.unscaledTime - beganAt) / 32f)));
        }

        private void Animate(float progress)
        {
            var frame = frames[activeFrame];
            // Centering progress on 0.5 moves the layers from minus half travel to plus half
            // travel, passing through rest at the midpoint.
            var travel = frame.travel * (progress - .5f);
            var backgroundZoom = Mathf.Lerp(1.025f, 1.045f, progress);
            var foregroundZoom = Mathf.Lerp(1.025f, frame.foregroundZoom, progress);
            // Example: a zoom of 1.045 gives a UV size of about 0.957, showing the central part of
            // the texture.
            var uvSize = Vector2.one / backgroundZoom;
            // The background shifts opposite to the foreground and only a fifth as far, which
            // creates the depth effect. Example: travel (0.1,0) at the end gives a half travel of
            // 0.05. The UV center moves to 0.49 while the foreground moves 5 percent of the rect
            // width.
            var uvCenter = Vector2.one * .5f - travel * .2f;
            background.uvRect = new Rect(uvCenter - uvSize * .5f, uvSize);
            foreground.rectTransform.localScale = Vector3.one * foregroundZoom;
            foreground.rectTransform.anchoredPosition = Vector2.Scale(travel, bounds.rect.size);
        }

        private void OnDisable()
        {
            activeFrame = -1;
            // Unity's destroyed-object check lets this run during teardown.
            if (background) background.uvRect = new Rect(0, 0, 1, 1);
            if (foreground)
            {
                foreground.rectTransform.localScale = Vector3.one;
                foreground.rectTransform.anchoredPosition = Vector2.zero;
            }
        }
    }
}
