/*
 * Turns game events into radio messages and story cutscenes. Event handlers call Say or PlayStory
 * with line ids, which look up authored entries, deliver each id at most once, and either queue
 * the entry for the comms card or pass it to the story view. Update shows queued lines one at a
 * time, waiting for cutscenes, for narration to stop and for a short gap, and fades the card in
 * and out. Counters and last-seen values are captured in Start, so only changes made after that
 * produce messages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AlneLin.Prototype
{
    public sealed class MissionCommsView : MonoBehaviour
    {
        /// <summary>
        /// Authored line looked up by id; ai picks the speaker name, portrait set and hologram
        /// material, while alert and concerned choose portrait variants.
        /// </summary>
        [System.Serializable]
        private sealed class CommsLine
        {
            public string id;
            public bool alert;
            public bool concerned;
            [TextArea(1, 4)] public string text;
            public AudioClip voice;
            public bool ai = true;
        }
        [SerializeField] private PhaseOneController phase;
        [SerializeField] private CargoTraffic traffic;
        [SerializeField] private LaunchFinale finale;
        [SerializeField] private CanvasGroup card;
        [SerializeField] private StoryCutsceneView story;
        [SerializeField] private Image portrait;
        [SerializeField] private Material hologramMaterial;
        [SerializeField] private TMP_Text speaker;
        [SerializeField] private TMP_Text line;
        [SerializeField] private UnityEngine.Sprite lira;
        [SerializeField] private UnityEngine.Sprite liraAlert;
        [SerializeField] private UnityEngine.Sprite dispatcher;
        [SerializeField] private UnityEngine.Sprite dispatcherConcerned;
        [SerializeField] private UnityEngine.Sprite dispatcherAlert;
        [SerializeField] private CommsLine[] lines = System.Array.Empty<CommsLine>();
        /// <summary>
        /// A card stays up for max(voice length, 6.5) + 1.1 s, then the next queued line waits
        /// another 0.45 s.
        /// </summary>
        private const float TextCardSeconds = 6.5f, LineTail = 1.1f, LineGap = .45f;
        /// <summary>
        /// In-flight cargo above this count triggers the one-time traffic warning.
        /// </summary>
        private const int TrafficLimit = 6;
        private readonly Dictionary<string, CommsLine> table = new();
        private readonly Queue<CommsLine> pending = new();
        /// <summary>
        /// Ids already queued or handed to the story view; neither Say nor PlayStory repeats one,
        /// even after pending.Clear drops it unplayed.
        /// </summary>
        private readonly HashSet<string> delivered = new();
        private CommsLine playing;
        private float minimumCardHeight, hideAt, nextLineAt;
        private int stage, overloads;
        private bool overload, showedFirstLine, announcedTraffic, hasAngle;
        private FinaleState lastFinale;
        private int misses, collisions, solarPanels, powerSupply;
        private LaunchAngle lastAngle;

        private void Awake()
        {
            // The card's authored height is the floor that Begin never shrinks below.
            minimumCardHeight = ((RectTransform)card.transform).rect.height;
            foreach (CommsLine entry in lines)
                if (entry != null && !string.IsNullOrEmpty(entry.id)) table[entry.id] = entry;
        }

        private System.Collections.IEnumerator Start()
        {
            // The one-frame wait means the reads below happen after every Start in the first frame
            // has run.
            yield return null;
            stage = phase.Stage;
            // A loaded campaign that already has a regolith delivery counts the first-delivery
            // cutscene as shown.
            showedFirstLine = phase.LoadedCampaign && phase.HasRegolithDelivery;
            lastFinale = finale.State;
            solarPanels = phase.BuiltCount(BuildingKind.SolarPanel);
            powerSupply = phase.PowerSupply;
            card.alpha = 0;
            phase.Changed += Refresh;
            phase.PlacementStarted += OnPlacementStarted;
            traffic.CargoReturned += OnReturn;
            traffic.Collided += OnCollision;
            traffic.IceRelayed += OnIceRelayed;
            finale.Changed += OnFinale;
            // Only a fresh game queues the landing cutscene and the opening radio line.
            if (!phase.LoadedCampaign)
            { PlayStory(3, "Посадка", "cs06", "cs07"); Say("rad01"); }
        }

        private void OnDestroy()
        {
            if (phase) { phase.Changed -= Refresh; phase.PlacementStarted -= OnPlacementStarted; }
            if (traffic) { traffic.CargoReturned -= OnReturn; traffic.Collided -= OnCollision; traffic.IceRelayed -= OnIceRelayed; }
            if (finale) finale.Changed -= OnFinale;
        }

        private void Update()
        {
            // Nothing advances, card fading included, while credits or a cutscene are showing.
            if (CreditsRollView.Visible || story && story.Playing) return;
            // The first-delivery cutscene waits until reporting is allowed and the game is not
            // paused; if it starts, the rest of the frame is skipped.
            if (!showedFirstLine && phase.HasRegolithDelivery && CanReport() &&
                Time.timeScale > 0f)
            {
                showedFirstLine = true;
                PlayStory(4, "Первая линия", "cs08", "cs09");
                if (story && story.Playing) return;
            }
            if (!announcedTraffic && traffic.InFlight > TrafficLimit && CanReport())
            { announcedTraffic = true; Say("rad17"); }
            // A card closes only after hideAt and once its own voice has stopped; then the gap
            // before the next line begins.
            if (playing != null && Time.unscaledTime >= hideAt && !MissionAudio.IsLinePlaying(playing.voice))
            { playing = null; nextLineAt = Time.unscaledTime + LineGap; }
            // Pending cutscenes come before queued radio lines; they start once no card is up and
            // narration is silent, and the card is hidden at once.
            if (playing == null && story && story.HasPending && !MissionAudio.LinePlaying)
            { card.alpha = 0; story.Play(); return; }
            if (playing == null && (!story || !story.HasPending) && !MissionAudio.LinePlaying &&
                Time.unscaledTime >= nextLineAt && pending.Count > 0) Begin(pending.Dequeue());
            float target = playing != null ? 1f : 0f;
            // Fades at 4 per second, so a full fade takes a quarter second.
            card.alpha = Mathf.MoveTowards(card.alpha, target, Time.unscaledDeltaTime * 4f);
        }

        private void Refresh()
        {
            // quiet mutes only the progress messages further down; overload and stage checks still
            // run.
            bool quiet = phase.Saving || finale.Active;
            bool deficit = phase.PowerDemand > phase.PowerSupply;
            // Reports only when a deficit begins: the first says rad09, the second rad10, and
            // later ones try rad10 again, which the delivered set drops.
            if (deficit && !overload && CanReport())
            {
                overloads++;
                Say(overloads == 1 ? "rad09" : "rad10");
            }
            // Kept current even when unreported, so a deficit that began while saving is not
            // announced later.
            overload = deficit;
            // Stage changes are announced even while quiet.
            if (stage != phase.Stage)
            {
                stage = phase.Stage;
                if (stage == 2) Say("rad12");
                else if (stage == 3) Say("rad16");
            }
            if (!quiet)
            {
                // These checks pass on every Refresh while true, but the delivered set lets each
                // line go out once.
                if (phase.SitesInProgress > 0) Say("rad03");
                if (TotalBuilt() > 0) Say("rad02");
                if (phase.Selected && phase.Selected.ActiveRoute)
                {
                    // An angle change needs an earlier observed angle, so the first selected route
                    // does not count as a change.
                    if (hasAngle && phase.Selected.ActiveRoute.Angle != lastAngle)
                        Say("rad06");
                    lastAngle = phase.Selected.ActiveRoute.Angle;
                    hasAngle = true;
                }
                int currentPanels = phase.BuiltCount(BuildingKind.SolarPanel);
                if (currentPanels > solarPanels)
                {
                    // Needs more panels and a supply gain of at most 2 since the last Refresh:
                    // supply 10 → 12 says rad11, 10 → 15 does not.
                    if (phase.PowerSupply - powerSupply <= 2)
                        Say("rad11");
                    solarPanels = currentPanels;
                }
                powerSupply = phase.PowerSupply;
            }
        }

        private void OnIceRelayed()
        {
            // Both lines are queued in this order.
            Say("rad14");
            Say("rad15");
        }

        private void OnPlacementStarted(BuildingKind kind)
        {
            if (kind == BuildingKind.IceDrill && CanReport()) Say("rad13");
        }

        private void OnReturn()
        {
            // Each return counts as a miss; only the first and second produce lines, and one that
            // happens while reporting is blocked is counted but stays silent.
            misses++;
            if (misses == 1 && CanReport()) Say("rad04");
            else if (misses == 2 && CanReport()) Say("rad05");
        }

        private void OnCollision()
        {
            collisions++;
            if (collisions == 1 && CanReport()) Say("rad07");
            else if (collisions == 2 && CanReport()) Say("rad08");
        }

        private void OnFinale()
        {
            FinaleState state = finale.State;
            // A repeated notification with the same state is ignored.
            if (state == lastFinale) return;
            lastFinale = state;
            if (state == FinaleState.Armed)
            {
                Say("cs10"); Say("cs11");
            }
            else if (state == FinaleState.Jammed)
            {
                // Queued radio lines are dropped so they cannot play after the cutscene; their ids
                // stay delivered.
                pending.Clear();
                PlayStory(5, "Авария башни", "cs12", "cs13", "cs14", "cs15");
            }
            else if (state == FinaleState.Ready) Say("rad18");
            else if (state == FinaleState.Launching)
            { pending.Clear(); PlayStory(6, "Последний взгляд", "cs16"); }
            else if (state == FinaleState.Launched)
            {
                pending.Clear();
                PlayStory(7, "Взлёт и курс домой", "cs17", "cs18");
                // Two cutscene frames queued back to back, the epilogue last.
                PlayStory(8, "Эпилог", "cs19");
            }
        }

        private void PlayStory(int frame, string title, params string[] ids)
        {
            foreach (string id in ids)
            {
                // Without a story view, cutscene lines go to the normal radio queue instead.
                if (!story) { Say(id); continue; }
                if (!table.TryGetValue(id, out CommsLine entry) || !delivered.Add(id)) continue;
                story.Enqueue(frame, entry.ai ? "ЛИРА" : "ДИСПЕТЧЕР",
                    entry.text, entry.voice, Face(entry), entry.ai);
            }
            // Plays at once only when no card or narration is running; otherwise Update starts it
            // later.
            if (story && playing == null && !MissionAudio.LinePlaying)
            { card.alpha = 0; story.Play(); }
        }

        private static string SpeakerName(CommsLine entry) =>
            entry.ai ? "ЛИРА  /  БОРТОВОЙ ИИ" : "ДИСПЕТЧЕР  /  ЗЕМЛЯ";

        private int TotalBuilt()
        {
            int total = 0;
            // Adds up built counts over every BuildingKind value.
            foreach (BuildingKind kind in System.Enum.GetValues(typeof(BuildingKind))) total += phase.BuiltCount(kind);
            return total;
        }

        private bool CanReport() => !phase.Saving && !finale.Active;

        private void Say(string id)
        {
            // Hard difficulty drops every id starting with "rad"; cutscene lines still play.
            if (CampaignDifficulty.Hard && id.StartsWith("rad")) return;
            // Unknown ids and repeats are dropped silently.
            if (!table.TryGetValue(id, out CommsLine entry) || !delivered.Add(id)) return;
            pending.Enqueue(entry);
        }

        private void Begin(CommsLine entry)
        {
            playing = entry;
            portrait.sprite = Face(entry);
            portrait.material = entry.ai ? hologramMaterial : null;
            speaker.text    = SpeakerName(entry);
            line.text = entry.text;
            RectTransform text  = line.rectTransform;
            // Measures the text height at the current width with no height limit.
            float needed = line.GetPreferredValues(entry.text,text.rect.width, float.PositiveInfinity).y;
            // The card height is the measured text height minus the text box's sizeDelta, never
            // below the authored height.
            float panel = Mathf.Max(minimumCardHeight, Mathf.Ceil(needed) - text.sizeDelta.y);
            ((RectTransform)card.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panel);
            float dialogue = entry.voice ? entry.voice.length : 0;
            // A 4 s voice gives 6.5 + 1.1 = 7.6 s; a 9 s voice gives 10.1 s.
            hideAt = Time.unscaledTime + Mathf.Max(dialogue, TextCardSeconds) + LineTail;
            // Voiced lines go through narration and duck the music; unvoiced ones play an alert or
            // transmission cue instead.
            if (entry.voice) MissionAudio.PlayLine(entry.voice);
            else MissionAudio.PlayInterface(entry.alert ? AudioCue.Alert : AudioCue.Transmission);
        }

        private UnityEngine.Sprite Face(CommsLine entry)
        {
            if (entry.ai) return entry.alert ? liraAlert : lira;
            // For the dispatcher, alert wins over concerned.
            return entry.alert ? dispatcherAlert : entry.concerned ? dispatcherConcerned : dispatcher;
        }
    }
}
