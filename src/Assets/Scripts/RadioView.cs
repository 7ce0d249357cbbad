/*
 * Wires the radio buttons and station label to the persistent MissionAudio; if there is no
 * instance at Start, nothing is wired and the label stays as authored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AlneLin.Prototype
{
    public sealed class RadioView : MonoBehaviour
    {
        [SerializeField] private TMP_Text station;
        [SerializeField] private Button power;
        [SerializeField] private Button next;
        private MissionAudio audioService;

        private void Start()
        {
            audioService = MissionAudio.Current;
            if (audioService)
            {
                power.onClick.AddListener(audioService.Toggle);
                next.onClick.AddListener(audioService.Next);
                audioService.Changed += Refresh;
                Refresh();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes because MissionAudio outlives this view across scene loads.
            if (audioService) audioService.Changed -= Refresh;
        }

        private void Refresh() => station.text = "Радио · " + audioService.Station;
    }
}
