/*
 * Main menu wiring. New mission opens the difficulty overlay, continue loads the saved campaign,
 * credits opens the credits roll, and quit exits the application. Continue is enabled only while
 * the save store returns a save.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class MainMenuView : MonoBehaviour
    {
        [SerializeField] private ScenePortal portal;
        [SerializeField] private DifficultyMenuView difficulty;
        [SerializeField] private Button newMission, continueMission, credits, closeCredits, quit;
        [SerializeField] private GameObject creditPanel;
        [SerializeField] private CreditsRollView creditsRoll;

        private void Awake()
        {
            newMission.onClick.AddListener(difficulty.Open);
            continueMission.onClick.AddListener(() => portal.Campaign(true));
            credits.onClick.AddListener(creditsRoll.Show);
            closeCredits.onClick.AddListener(() => creditPanel.SetActive(false));
            quit.onClick.AddListener(Application.Quit);
        }

        private void OnEnable()
        {
            // Checked on every enable, so returning to the menu after saving updates the Continue
            // button.
            continueMission.interactable = CampaignSaveStore.Read() != null;
        }
    }
}
