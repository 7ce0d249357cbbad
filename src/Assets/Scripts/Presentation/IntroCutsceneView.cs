/*
 * Plays the intro as a fixed sequence of beats over an overlay while mission audio is in cinematic
 * mode. Begin hides every page, makes every panel transparent and opens beat 0. Update fades the
 * current panel in, fills the timer and handles keys, and it advances once the beat's time is up
 * and its voice line is done. Advance stops the line and opens the next beat or calls Finish.
 * Finish restores audio and loads the campaign through the portal. The playing flag guards the
 * entry points, so Finish acts only once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AlneLin.Prototype
{
    /// <summary>
    /// Ordered no-branch beats with comic panels that fade in, never snap. A beat lasts at least
    /// its duration and at least through its narrated line, then advances on its own.
    /// Далее, Space or Enter move on early; Esc or the skip button end the intro.
    /// </summary>
    public sealed class IntroCutsceneView : MonoBehaviour
    {
        [System.Serializable]
        private sealed class Beat
        {
            public GameObject page;
            public CutscenePanel panel;
            public string heading, speaker;
            public Sprite portrait;
            public bool hologram;
            [TextArea(2, 4)] public string line;
            [Min(1)] public float duration = 7;
            public AudioCue cue = AudioCue.Reveal;
            public AudioClip voice;
            /// <summary>
            /// Example: duration 7 with an 8.2-second voice clip gives 8.55 seconds; without a
            /// voice it stays 7.
            /// </summary>
            public float DisplaySeconds => voice ? Mathf.Max(duration, voice.length + .35f) : duration;
        }

        [SerializeField] private ScenePortal portal;
        [SerializeField] private GameObject overlay;
        [SerializeField] private RectTransform frame;
        [SerializeField] private TMP_Text speaker, dialogue;
        [SerializeField] private Image portrait;
        [SerializeField] private Material hologramMaterial;
        [SerializeField] private Image timer;
        [SerializeField] private Button next, skip;
        [SerializeField] private TMP_Text nextLabel;
        [SerializeField] private Beat[] beats;

        /// <summary>
        /// Fade-in length of each panel in unscaled seconds.
        /// </summary>
        private const float RevealSeconds = .72f;
        /// <summary>
        /// openedOn is the frame the current beat opened. Input is ignored on that frame, so one
        /// press cannot skip two beats.
        /// </summary>
        private int index, openedOn;
        private float openedAt;
        private bool playing;

        private void Awake()
        {
            next.onClick.AddListener(SkipLine);
            skip.onClick.AddListener(Finish);
        }

        public void Begin()
        {
            if (playing) return;
            // With no beats the campaign loads straight away without showing the overlay.
            if (beats.Length == 0) { portal.Campaign(false); return; }
            foreach (var beat in beats)
            {
                beat.page.SetActive(false);
                // Pages start hidden and panels transparent, so each beat fades in from nothing
                // even on a page shown earlier.
                beat.panel.color = Color.clear;
            }
            playing = true;
            overlay.SetActive(true);
            FitFrame();
            MissionAudio.Current?.SetCinematic(true);
            OpenBeat(0);
        }

        private void Update()
        {
            if (!playing) return;
            FitFrame();
            var beat = beats[index];
            var target = beat.DisplaySeconds;
            var elapsed = Time.unscaledTime - openedAt;
            // SmoothStep clamps its input, so alpha eases from 0 to 1 over 0.72 seconds and then
            // stays at 1.
            var reveal = Mathf.SmoothStep(0, 1, elapsed / RevealSeconds);
            beat.panel.color = new Color(1, 1, 1, reveal);
            timer.fillAmount = Mathf.Clamp01(elapsed / target);
            // Keys are ignored on the frame a beat opens.
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (Time.frameCount != openedOn && keyboard?.escapeKey.wasPressedThisFrame == true) Finish();
            else if (Time.frameCount != openedOn &&
                     (keyboard?.spaceKey.wasPressedThisFrame == true || keyboard?.enterKey.wasPressedThisFrame == true))
                SkipLine();
            else if (elapsed >= target && !MissionAudio.IsLinePlaying(beat.voice)) Advance();
        }

        private void FitFrame()
        {
            var area = ((RectTransform)overlay.transform).rect;
            var design = frame.sizeDelta;
            // Shrinks the design-size frame to fit with 20 and 10 units of margin and never
            // enlarges it. Example: design 1600 by 900 in a 1280 by 720 area gives min(1, 0.7875,
            // 0.789) = 0.7875.
            var scale = Mathf.Min(1f, (area.width - 20f) / design.x, (area.height - 10f) / design.y);
            // The 0.01 floor keeps the scale positive when the area is smaller than the margins.
            frame.localScale = Vector3.one * Mathf.Max(.01f, scale);
        }

        private void OpenBeat(int newIndex)
        {
            // Consecutive beats can share a page, so the previous page is hidden only when it
            // differs; a shared page keeps earlier panels visible.
            if (newIndex > 0 && beats[newIndex - 1].page != beats[newIndex].page)
                beats[newIndex - 1].page.SetActive(false);
            index = newIndex;
            openedAt = Time.unscaledTime;
            openedOn = Time.frameCount;
            var current = beats[index];
            current.page.SetActive(true);
            current.panel.color = new Color(1, 1, 1, 0);
            // The speaker name is chosen by the hologram flag.
            speaker.text = current.hologram ? "ЛИРА" : "ДИСПЕТЧЕР";
            dialogue.text = current.line;
            portrait.sprite = current.portrait;
            portrait.material = current.hologram ? hologramMaterial : null;
            timer.fillAmount = 0;
            // The last beat's button reads as the step into landing.
            nextLabel.text = index + 1 == beats.Length ? "К посадке" : "Далее";
            MissionAudio.PlayInterface(current.cue);
            MissionAudio.Current?.SetNarration(current.voice);
            next.interactable = true;
        }

        private void SkipLine()
        {
            // Same-frame guard for the Next button and Space or Enter.
            if (playing && Time.frameCount != openedOn) Advance();
        }

        private void Advance()
        {
            if (!playing) return;
            MissionAudio.StopLine();
            // The finished panel stays fully opaque, which matters when the next beat shares its
            // page.
            beats[index].panel.color = Color.white;
            // After the last beat the intro finishes instead of indexing past the array.
            if (index + 1 == beats.Length) Finish();
            else OpenBeat(index + 1);
        }

        private void Finish()
        {
            if (!playing) return;
            playing = false;
            MissionAudio.Current?.SetNarration(null);
            MissionAudio.Current?.SetCinematic(false);
            overlay.SetActive(false);
            portal.Campaign(false);
        }
    }
}
