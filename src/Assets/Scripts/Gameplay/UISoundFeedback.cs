/*
 * At Awake, adds an interface click sound to every child button, including inactive ones.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class UISoundFeedback : MonoBehaviour
    {
        void Awake()
        {
            foreach (Button button in GetComponentsInChildren<Button>(true))
                button.onClick.AddListener(Click);
        }
        static void Click() => MissionAudio.PlayInterface(AudioCue.Interface);
    }
}
