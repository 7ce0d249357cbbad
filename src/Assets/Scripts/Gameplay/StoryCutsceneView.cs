/*
 * Plays queued story beats as a modal cutscene. Play freezes game time, brings the view to the
 * front, and shows beats one at a time, each with artwork, portrait, speaker, subtitle and an
 * optional voice clip. A beat advances when its deadline has passed and its voice has stopped, or
 * earlier on Next, Space or Enter. Skip or Escape drops the queued beats that share the current
 * frame. When the queue runs dry the object deactivates, and OnDisable restores the saved time
 * scale and audio state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class StoryCutsceneView : MonoBehaviour
    {
        [SerializeField] Texture2D[] artwork;
        [SerializeField] RawImage illustration;
        [SerializeField] CutsceneParallax parallax;
        [SerializeField] Image portrait;
        [SerializeField] Material hologramMaterial;
        [SerializeField] TMP_Text speaker;
        [SerializeField] TMP_Text subtitle;
        [SerializeField] Button next;
        [SerializeField] Button skip;
        [SerializeField] CreditsRollView credits;
        readonly Queue<Beat> pending = new();
        Beat current;
        float resumeTimeScale, deadline;
        /// <summary>
        /// Frame on which the current beat appeared; input on that same frame is ignored so the
        /// press that opened or advanced a beat does not also skip it.
        /// </summary>
        int openedFrame;

        public bool Playing { get; private set; }
        public bool HasPending => pending.Count > 0;

        void Awake()
        {
            next.onClick.AddListener(SkipLine);
            skip.onClick.AddListener(SkipChapter);
        }

        public void Enqueue(int frame, string who, string text,
            AudioClip voice, Sprite face, bool hologram) =>
            pending.Enqueue(new Beat(frame, who, text, voice, face, hologram));

        public void Play()
        {
            // Won't start while a cutscene is already running, while the queue is empty, or while
            // a mission audio line is still playing.
            if (Playing || pending.Count == 0 || MissionAudio.LinePlaying) return;
            // The time scale is saved before pausing so OnDisable can restore it; deadlines use
            // unscaled time because game time is frozen.
            resumeTimeScale = Time.timeScale; Time.timeScale = 0f;
            Playing = true;
            transform.SetAsLastSibling();
            gameObject.SetActive(true);
            EventSystem.current?.SetSelectedGameObject(null);
            MissionAudio.Current?.SetCinematic(true);
            Advance();
        }

        void Update()
        {
            if (!Playing || Time.frameCount == openedFrame) return;
            Keyboard kb = Keyboard.current;
            if (kb?.escapeKey.wasPressedThisFrame == true) SkipChapter();
            else if (kb?.spaceKey.wasPressedThisFrame == true ||
                kb?.enterKey.wasPressedThisFrame == true) SkipLine();
            else if (Time.unscaledTime >= deadline &&
                !MissionAudio.IsLinePlaying(current.Voice)) Advance();
        }

        void SkipLine()
        {
            if (Playing && Time.frameCount != openedFrame) Advance();
        }

        void Advance()
        {
            if (!Playing) return;
            MissionAudio.StopLine();
            // The previous beat's frame is read first, because a failed TryDequeue overwrites
            // current with the default beat.
            int openingFrame = current.Frame;
            if (!pending.TryDequeue(out current))
            {
                gameObject.SetActive(false); // OnDisable ends playback and restores Time.timeScale
                // Credits follow only when the last beat shown had frame 8.
                if (openingFrame == 8) credits.Show();
                return;
            }
            // Frames index the artwork starting at 3, so frame 3 shows artwork[0].
            illustration.texture = artwork[current.Frame - 3];
            parallax.Show(current.Frame - 3);
            portrait.sprite = current.Portrait;
            portrait.material = current.Hologram ? hologramMaterial : null;
            speaker.text = current.Speaker;
            subtitle.text = current.Text;
            openedFrame = Time.frameCount;
            // A voiced beat lasts its clip length plus 0.4 s, with a 3 s minimum; an unvoiced beat
            // allows 16 characters per second with a 5 s minimum, so 120 characters gives 7.5 s.
            deadline = Time.unscaledTime +
                (current.Voice ? Mathf.Max(3f, current.Voice.length + 0.4f) : Mathf.Max(5f, current.Text.Length / 16f));
            MissionAudio.PlayLine(current.Voice);
            next.interactable = true;
        }

        void SkipChapter()
        {
            MissionAudio.StopLine();
            while (pending.TryPeek(out Beat peeked) && peeked.Frame == current.Frame) pending.Dequeue();
            Advance();
        }

        void OnDisable()
        {
            // The Playing check stops a disable outside playback from overwriting Time.timeScale
            // with an old saved value.
            if (!Playing) return;
            Playing = false; pending.Clear(); Time.timeScale = resumeTimeScale;
            MissionAudio.StopLine(); MissionAudio.Current?.SetCinematic(false);
        }

        readonly struct Beat
        {
            public readonly int Frame;
            public readonly Sprite Portrait;
            public readonly bool Hologram;
            public readonly string Speaker, Text;
            public readonly AudioClip Voice;
            public Beat(int frame, string speaker, string text, AudioClip voice, Sprite portrait, bool hologram)
            {
                Frame = frame;
                Portrait = portrait;
                Hologram = hologram;
                Speaker = speaker;
                Text = text;
                Voice = voice;
            }
        }
    }
}
