/*
 * Keeps one audio object alive across scene loads and mixes four layers. The layers are a
 * crossfading radio playlist, a looping ambient bed chosen per scene, a narration source for voice
 * lines, and a pool of spatial emitters for world cues with a 2D source for interface sounds.
 * Callers use the static Current instance, and every static entry point returns quietly when there
 * is none. Narration, launch cues and some interface cues set duckUntil, which Update reads each
 * frame to lower the radio. A scene change stops short-lived sounds and picks the bed again.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlneLin.Prototype
{
    /// <summary>
    /// Cue kinds mapped to clips by ClipFor; PlaySpatial gives Shot and Arrival pitch variation and
    /// lets Launch duck the radio.
    /// </summary>
    public enum AudioCue
    {
        Shot,
        Arrival,
        Crash,
        Launch,
        Miss,
        Build,
        Interface,
        Transmission,
        Alert,
        Reveal,
        Engine,
        Countdown
    }

    public sealed class MissionAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource radio;
        [SerializeField] private AudioClip[] playlist;
        [SerializeField] private AudioClip menuBed;
        [SerializeField] private AudioClip missionBed;
        [SerializeField] private AudioClip cinematicBed;
        [SerializeField] private AudioClip shot;
        [SerializeField] private AudioClip arrival;
        [SerializeField] private AudioClip crash;
        [SerializeField] private AudioClip launch;
        [SerializeField] private AudioClip miss;
        [SerializeField] private AudioClip build;
        [SerializeField] private AudioClip uiClick;
        [SerializeField] private AudioClip transmission;
        [SerializeField] private AudioClip alert;
        [SerializeField] private AudioClip reveal;
        [SerializeField] private AudioClip engine;
        [SerializeField] private AudioClip countdown;

        /// <summary>
        /// Singleton set in Awake and cleared in OnDestroy; a second copy destroys itself before it
        /// can take over.
        /// </summary>
        public static MissionAudio Current { get; private set; }
        /// <summary>
        /// True only while a clip is sounding on the narration source.
        /// </summary>
        public static bool LinePlaying =>
            Current && Current.narration && Current.narration.isPlaying;
        /// <summary>
        /// Matches the exact clip, so a caller can tell its own voice line from a newer one; a null
        /// clip gives false.
        /// </summary>
        public static bool IsLinePlaying(AudioClip clip) =>
            clip && LinePlaying && Current.narration.clip == clip;

        private const string RadioKey = "LunarRadioEnabled";
        private const int PoolSize = 12;
        private const float MusicLevel = 0.32f;
        /// <summary>
        /// Fixed pool of 12 emitters that PlaySpatial reuses; no emitter is created after Awake.
        /// </summary>
        private readonly AudioSource[] emitters = new AudioSource[PoolSize];
        /// <summary>
        /// The radio uses two sources swapped on each track change: alternateRadio is the idle one,
        /// retiringRadio the one fading out.
        /// </summary>
        private AudioSource alternateRadio;
        private AudioSource retiringRadio;
        private AudioSource atmosphere;
        private AudioSource interfaceAudio;
        private AudioSource narration;
        private int emitterCursor;
        private int track;
        private bool running;
        private bool cinematic;
        /// <summary>
        /// Unscaled time until which the radio stays ducked; zero means no duck.
        /// </summary>
        private float duckUntil;
        public event Action Changed;
        public string Station => running && radio.clip ? radio.clip.name : "Радио выключено";

        private void Awake()
        {
            // A duplicate from a reloaded scene removes itself, so only the first instance plays.
            if (Current && Current != this) { Destroy(gameObject); return; }
            Current = this;
            DontDestroyOnLoad(gameObject);
            alternateRadio = CreateSource("Radio crossfade");
            interfaceAudio = CreateSource("Interface and comms");
            narration       = CreateSource("Narration");
            atmosphere = CreateSource("Ambient bed");
            atmosphere.loop = true;
            for (int i = 0; i < emitters.Length; i++)
            {
                AudioSource source = CreateSource($"Spatial cue {i + 1}");
                source.spatialBlend = .8f;
                source.dopplerLevel = 0;
                source.minDistance = 12;
                source.maxDistance = 105;
                emitters[i] = source;
            }
            // Subscribed once on the surviving instance; OnDestroy removes it only when this is
            // Current.
            SceneManager.activeSceneChanged += OnSceneChanged;
            UpdateAtmosphere(SceneManager.GetActiveScene());
            // The radio defaults to on (1) when no preference is stored.
            running = PlayerPrefs.GetInt(RadioKey, 1) == 1;
            // Starts silent so Update fades the first track in.
            radio.volume = 0;
            if (running) PlayTrack();
        }

        private void OnDestroy()
        {
            if (Current == this)
            {
                SceneManager.activeSceneChanged -= OnSceneChanged;
                Current = null;
            }
        }

        private AudioSource CreateSource(string label)
        {
            GameObject child = new(label);
            child.transform.SetParent(transform, false);
            AudioSource source = child.AddComponent<AudioSource>();
            source.playOnAwake = false;
            return source;
        }

        private void Update()
        {
            // Advances when a track ends; the pause check keeps a paused listener from looking
            // like a finished track and skipping through the playlist.
            if (running && playlist.Length > 0 && !radio.isPlaying && !AudioListener.pause) Next();
            // With music at 0.32, narration or a duck gives 0.32 × 0.22 ≈ 0.07; cinematic mode or
            // radio off targets 0.
            float target = running && !cinematic ? MusicLevel : 0;
            if (narration.isPlaying ||
                Time.unscaledTime < duckUntil) target *= .22f;
            // Fades at 0.45 per unscaled second, so 0 to 0.32 takes about 0.7 s and still works
            // when timeScale is 0.
            radio.volume = Mathf.MoveTowards(radio.volume, target, Time.unscaledDeltaTime * .45f);
            // Bed level is 0.20 under narration, 0.38 in cinematics, otherwise 0.26.
            float bed = narration.isPlaying ? .20f : cinematic ? .38f : .26f;
            atmosphere.volume = Mathf.MoveTowards(atmosphere.volume, bed, Time.unscaledDeltaTime * .65f);
            if (retiringRadio)
            {
                // Finishes the crossfade begun in PlayTrack: the old source fades at the same
                // rate, then is stopped and released.
                retiringRadio.volume = Mathf.MoveTowards(retiringRadio.volume, 0, Time.unscaledDeltaTime * .45f);
                if (retiringRadio.volume <= 0) { retiringRadio.Stop(); retiringRadio = null; }
            }
            // When switched off, the track keeps playing until its fade reaches zero, so Toggle
            // never cuts sound abruptly.
            if (!running && radio.isPlaying && radio.volume <= 0) radio.Stop();
        }

        public void Toggle()
        {
            // Saved at once so the choice persists; switching off only changes the volume target
            // and Update does the stopping.
            running = !running;
            PlayerPrefs.SetInt(RadioKey, running ? 1 : 0);
            PlayerPrefs.Save();
            if (running && !radio.isPlaying) PlayTrack();
            Changed?.Invoke();
        }

        public void Next()
        {
            if (playlist.Length == 0) return;
            // Wraps around: with 3 tracks, index 2 goes to 0. The index moves even while off, so
            // the next start plays the new track.
            track = (track + 1) % playlist.Length;
            if (running) PlayTrack();
            Changed?.Invoke();
        }

        public void SetCinematic(bool active)
        {
            cinematic = active;
            // Entering cinematic mode swaps to cinematicBed; leaving it restores the scene's bed.
            UpdateAtmosphere(SceneManager.GetActiveScene());
        }

        public void SetNarration(AudioClip clip)
        {
            // Stopping first makes a new line replace the old one instead of overlapping; a null
            // clip just silences narration.
            narration.Stop();
            narration.clip = clip;
            if (clip) narration.Play();
        }

        public static void PlayLine(AudioClip clip)
        {
            if (!Current || !clip) return;
            Current.SetNarration(clip);
            // The radio stays ducked for the clip's full length; StopLine clears the duck early.
            Current.duckUntil = Time.unscaledTime + clip.length;
        }

        public static void StopLine()
        {
            if (!Current) return;
            Current.SetNarration(null);
            Current.duckUntil = 0;
        }

        private void OnSceneChanged(Scene previous, Scene current)
        {
            // Ends cinematic mode and any duck, and cuts interface, narration and spatial sounds
            // from the old scene; the radio keeps playing.
            cinematic = false;
            duckUntil = 0;
            interfaceAudio.Stop();
            SetNarration(null);
            foreach (AudioSource source in emitters) source.Stop();
            UpdateAtmosphere(current);
        }

        private void UpdateAtmosphere(Scene scene)
        {
            // Cinematic mode wins; otherwise the scene named LunarMenu gets menuBed and any other
            // scene gets missionBed.
            AudioClip bed = cinematic ? cinematicBed :
                scene.name == "LunarMenu" ? menuBed : missionBed;
            // A missing clip leaves the current bed playing, and the same clip is not restarted,
            // so the loop carries on seamlessly.
            if (!bed || atmosphere.clip == bed) return;
            atmosphere.clip = bed;
            // A new bed starts at 0 and Update raises it.
            atmosphere.volume = 0;
            atmosphere.Play();
        }

        private void PlayTrack()
        {
            // An empty playlist slot leaves the current track as it is.
            if (playlist.Length == 0 || !playlist[track]) return;
            // The playing source becomes retiringRadio and the idle one takes over; stopping
            // alternateRadio first cuts any older track still fading, so no more than two overlap.
            if (radio.isPlaying)
            {
                alternateRadio.Stop();
                retiringRadio     = radio;
                (radio, alternateRadio) = (alternateRadio, radio);
            }
            // The new clip starts at volume 0 and Update fades it toward the target.
            radio.clip = playlist[track];
            radio.volume = 0;
            radio.Play();
        }

        public static void Play(AudioCue cue, Vector3 position)
        {
            if (!Current) return;
            AudioClip clip = Current.ClipFor(cue);
            if (clip) Current.PlaySpatial(cue, clip, position);
        }

        public static void PlayInterface(AudioCue cue)
        {
            if (!Current) return;
            AudioClip clip = Current.ClipFor(cue);
            if (!clip) return;
            // Only Transmission, Alert and Engine duck the radio, for clip length plus 0.5 s
            // capped at 3.5 s: a 2 s clip ducks for 2.5 s, a 5 s clip for 3.5 s.
            if (cue is AudioCue.Transmission or AudioCue.Alert or AudioCue.Engine)
                Current.duckUntil = Time.unscaledTime + Mathf.Min(3.5f, clip.length + .5f);
            // PlayOneShot lets overlapping interface sounds layer on one source; clicks play at
            // 0.34 and other cues at 0.54.
            Current.interfaceAudio.PlayOneShot(clip, cue == AudioCue.Interface ? .34f : .54f);
        }

        private void PlaySpatial(AudioCue cue, AudioClip clip, Vector3 position)
        {
            // Takes the first idle emitter from the cursor onward; if all 12 are busy, the emitter
            // at the cursor is stopped and reused.
            AudioSource source = emitters[emitterCursor];
            for (int i = 0; i < emitters.Length; i++)
            {
                AudioSource candidate = emitters[(emitterCursor + i) % emitters.Length];
                if (!candidate.isPlaying) { source = candidate; break; }
            }
            // The cursor moves by one on every call, whichever emitter was picked.
            emitterCursor = (emitterCursor + 1) % emitters.Length;
            source.Stop();
            source.transform.position = position;
            source.clip   = clip;
            // Shot and Arrival vary pitch by up to 6% so repeats differ; other cues reset pitch to
            // 1 because emitters are reused.
            source.pitch  = cue == AudioCue.Shot || cue == AudioCue.Arrival ?
                UnityEngine.Random.Range(.94f, 1.06f) : 1;
            source.volume = cue switch {
                AudioCue.Shot => .61f,
                AudioCue.Arrival => .40f,
                AudioCue.Launch => .89f,
                _ => .68f
            };
            // A launch ducks the radio for its whole clip.
            if (cue == AudioCue.Launch)
                duckUntil = Time.unscaledTime + clip.length;
            source.Play();
        }

        /// <summary>
        /// Unassigned clips give null, which every caller treats as no sound.
        /// </summary>
        private AudioClip ClipFor(AudioCue cue) => cue switch
        {
            AudioCue.Shot         => shot,
            AudioCue.Arrival      => arrival,
            AudioCue.Crash        => crash,
            AudioCue.Launch       => launch,
            AudioCue.Miss         => miss,
            AudioCue.Build        => build,
            AudioCue.Interface    => uiClick,
            AudioCue.Transmission => transmission,
            AudioCue.Alert        => alert,
            AudioCue.Reveal       => reveal,
            AudioCue.Engine       => engine,
            AudioCue.Countdown    => countdown,
            _                     => null
        };
    }
}
