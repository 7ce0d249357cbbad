/*
 * Difficulty selection overlay. Normal starts the mission at once. Hard leads through three
 * confirmation screens chosen by step, each with its own image, question, warning and button
 * label; the third confirm starts hard mode. Starting records the difficulty and begins the intro
 * cutscene. Back returns to the choices, and Escape backs out one level at a time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class DifficultyMenuView : MonoBehaviour
    {
        [SerializeField] private GameObject overlay, choices, confirmation;
        [SerializeField] private RawImage warningArt;
        [SerializeField] private Texture2D[] warningImages;
        [SerializeField] private TMP_Text question, warning, confirmLabel;
        [SerializeField] private Button normal, hard, confirm, back, cancel;
        [SerializeField] private IntroCutsceneView intro;

        /// <summary>
        /// Index of the hard-mode warning on screen, 0 to 2; Open and the Hard button reset it to
        /// 0.
        /// </summary>
        private int step;

        private void Awake()
        {
            normal.onClick.AddListener(() => StartMission(false));
            hard.onClick.AddListener(() => { step = 0; ShowWarning(); });
            confirm.onClick.AddListener(Confirm);
            back.onClick.AddListener(Open);
            cancel.onClick.AddListener(() => overlay.SetActive(false));
        }

        public void Open() { step = 0; overlay.SetActive(true); choices.SetActive(true); confirmation.SetActive(false); }

        private void Update()
        {
            if (!overlay.activeSelf || Keyboard.current?.escapeKey.wasPressedThisFrame != true) return;
            // Escape on a warning returns to the choices with step reset; on the choices it closes
            // the overlay.
            if (confirmation.activeSelf) Open();
            else overlay.SetActive(false);
        }

        private void ShowWarning()
        {
            choices.SetActive(false);
            confirmation.SetActive(true);
            // warningImages needs at least three entries, indexed by step like the text arrays
            // below.
            warningArt.texture = warningImages[step];
            question.text = new[] { "Уверен, инженер?", "Точно справишься сам?", "Последний шанс вернуться." }[step];
            warning.text = new[]
            {
                "Обучения нет. Направление, угол и мощность настраиваются вручную.",
                "Траектории, подсветка приёмников и подсказки точного попадания отключены. Каждый груз запускаешь сам.",
                "Только ты, приборы и лунная гравитация. Три фазы контракта и авария на старте ждут твоего решения."
            }[step];
            confirmLabel.text = new[] { "Да, продолжить", "Я уверен", "Начать хард" }[step];
        }

        private void Confirm()
        {
            // Example: confirming on step 0 shows the second warning. From step 2 the increment
            // reaches 3 and the mission starts.
            if (++step < 3) { ShowWarning(); return; }
            StartMission(true);
        }

        private void StartMission(bool hardMode)
        {
            // The flag is set before the intro begins, so it is already in place when the intro
            // finishes and hands over to the campaign.
            CampaignDifficulty.Hard = hardMode;
            overlay.SetActive(false);
            intro.Begin();
        }
    }
}
