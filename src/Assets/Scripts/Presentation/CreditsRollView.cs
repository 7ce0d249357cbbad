/*
 * Credits overlay that freezes the game while open. Show saves Time.timeScale, sets it to zero and
 * switches the mission audio to cinematic. OnDisable restores both, and it runs on every way out:
 * the close button, the menu button and Escape. SetContent swaps between the team text and the
 * licence text, resizes the text through FitContent and jumps back to the top. Because time is
 * stopped, Update auto-scrolls the team text using unscaled time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    /// <summary>
    /// Two deliberate tabs: the people who made the project, then the separate sources/licences file.
    /// The list pauses on the first line, then scrolls at a steady speed, and can be stopped
    /// or fully scrolled by the player. Escape closes it from either tab.
    /// </summary>
    public sealed class CreditsRollView : MonoBehaviour
    {
        [SerializeField] private TextAsset teamCredits;
        [SerializeField] private TextAsset licenses;
        [SerializeField] private TMP_Text text;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private Button close;
        [SerializeField] private Button menu;
        [SerializeField] private Button sources;
        [SerializeField] private TMP_Text sourcesLabel;
        [SerializeField] private ScenePortal portal;

        /// <summary>
        /// Also used as the font size of the team credits.
        /// </summary>
        private const float PixelsPerSecond = 26f;
        /// <summary>
        /// Captured in Show and written back in OnDisable.
        /// </summary>
        private float resumeTimeScale;
        private float openedAt;
        /// <summary>
        /// Update skips the frame the content opened on, so the input that opened it cannot also
        /// close it or stop the scroll.
        /// </summary>
        private int openedFrame;
        /// <summary>
        /// Update refits the text when the rect width drifts more than half a unit from this value,
        /// for example after a resolution change.
        /// </summary>
        private float measuredWidth;
        private bool showing, showingSources, automatic;

        public static bool Visible { get; private set; }

        private void Awake()
        {
            close.onClick.AddListener(() => gameObject.SetActive(false));
            menu.onClick.AddListener(() => { gameObject.SetActive(false); portal.Menu(); });
            sources.onClick.AddListener(() => SetContent(!showingSources));
        }

        public void Show()
        {
            // A second Show would overwrite resumeTimeScale with the current zero and leave the
            // game frozen after closing.
            if (showing) return;
            resumeTimeScale = Time.timeScale;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            Visible = showing = true;
            Time.timeScale = 0f;
            MissionAudio.Current?.SetCinematic(true);
            SetContent(false);
        }

        private void SetContent(bool sourceList)
        {
            showingSources = sourceList;
            // Rich text is only on for the team credits; licence text is shown literally.
            text.richText = !sourceList;
            text.fontSize = sourceList ? 16f : PixelsPerSecond;
            text.text = sourceList ? licenses.text : teamCredits.text;
            sourcesLabel.text = sourceList ? "Команда игры" : "Музыка и материалы";
            // Scroll extent follows rendered wrapping, not the number of source lines.
            Canvas.ForceUpdateCanvases();
            FitContent();
            scroll.StopMovement();
            scroll.verticalNormalizedPosition = 1f;
            // Only the team credits scroll by themselves; the source list waits for the player.
            automatic = !sourceList;
            openedAt = Time.unscaledTime;
            openedFrame = Time.frameCount;
        }

        private void Update()
        {
            if (!showing || Time.frameCount == openedFrame) return;
            if (Mathf.Abs(measuredWidth - text.rectTransform.rect.width) > .5f) FitContent();
            // Closing by deactivation routes through OnDisable, which restores time scale and
            // audio.
            if (Keyboard.current?.escapeKey.wasPressedThisFrame == true) { gameObject.SetActive(false); return; }
            // Any wheel movement or left click hands scrolling to the player until the content is
            // switched again.
            if (Mouse.current is { } mouse &&
                (Mathf.Abs(mouse.scroll.ReadValue().y) > .01f || mouse.leftButton.wasPressedThisFrame)) automatic = false;
            // The roll holds on the first line for 2 unscaled seconds.
            if (!automatic || Time.unscaledTime - openedAt < 2f) return;
            // Scrollable distance in pixels converts the pixel speed into a normalized step. For
            // example, with content 1300 and viewport 500, the offset is 800, one 60 fps frame
            // moves about 0.00054, and a full pass takes about 31 seconds.
            var offset = scroll.content.rect.height - scroll.viewport.rect.height;
            if (offset > 0f)
                scroll.verticalNormalizedPosition = Mathf.Max(0f,
                    scroll.verticalNormalizedPosition - PixelsPerSecond * Time.unscaledDeltaTime / offset);
        }

        private void FitContent()
        {
            // Resizing the content shifts the normalized position, so it is saved and put back.
            var position = scroll.verticalNormalizedPosition;
            measuredWidth = text.rectTransform.rect.width;
            // Preferred height for the current width with unlimited height, plus 48 units of
            // padding, floored at the viewport height so short text never gives a negative scroll
            // range.
            var preferred = text.GetPreferredValues(text.text, measuredWidth, float.PositiveInfinity).y + 48f;
            text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(preferred, scroll.viewport.rect.height));
            text.ForceMeshUpdate();
            scroll.verticalNormalizedPosition = position;
        }

        private void OnDisable()
        {
            // Without this guard, a disable before any Show would set time scale to the unset
            // field, which is zero.
            if (!showing) return;
            Visible = showing = false;
            Time.timeScale = resumeTimeScale;
            MissionAudio.Current?.SetCinematic(false);
        }
    }
}
