/*
 * Drives the launch-finale panel from a LaunchFinale. Awake wires the angle, fire and launch
 * buttons and the power slider straight to the finale. While the panel is enabled, Refresh
 * rebuilds every label and control state from the finale on each Changed event. Refresh picks the
 * title and hint from the finale state, shows the power as a percentage, and enables aiming only
 * while the finale is Jammed. The single launch button serves both to start the pre-launch check
 * and to launch the rocket.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class FinaleHud : MonoBehaviour
    {
        [SerializeField] private LaunchFinale finale;
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text hint;
        [SerializeField] private GameObject shotControls;
        [SerializeField] private Button low, standard, high, fire, launch;
        [SerializeField] private Slider power;
        [SerializeField] private TMP_Text powerLabel;

        private void Awake()
        {
            // Button and slider listeners are added once for the life of the object; only the
            // Changed subscription follows enable and disable.
            low.onClick.AddListener(() => finale.SelectAngle(LaunchAngle.Low));
            standard.onClick.AddListener(() => finale.SelectAngle(LaunchAngle.Standard));
            high.onClick.AddListener(() => finale.SelectAngle(LaunchAngle.High));
            fire.onClick.AddListener(finale.Fire);
            launch.onClick.AddListener(finale.Launch);
            power.onValueChanged.AddListener(finale.SetPower);
        }
        /// <summary>
        /// Refreshes at once, so the panel matches any change made while it was disabled.
        /// </summary>
        private void OnEnable() { finale.Changed += Refresh; Refresh(); }
        private void OnDisable() => finale.Changed -= Refresh;

        private void Refresh()
        {
            FinaleState state = finale.State;
            // States with no case of their own, such as Jammed and ShotInFlight, get the default
            // title; during Launching the title shows the countdown while it is above zero and a
            // liftoff line after that.
            title.text = state switch
            {
                FinaleState.Armed => "Груз загружен · к запуску",
                FinaleState.Checking => $"Предстартовая проверка · {finale.Countdown}",
                FinaleState.Ready => "Фиксатор сбит · к запуску",
                FinaleState.Launching => finale.Countdown > 0
                    ? $"До запуска «Ковчега-7» · {finale.Countdown}" : "«Ковчег-7» взлетает",
                FinaleState.Launched => "Миссия выполнена · «Ковчег-7» стартовал",
                _ => "Финал · фиксатор стартовой башни заклинило"
            };
            // Jammed and any other state without a case fall through to AimHint.
            hint.text = state switch
            {
                FinaleState.Armed =>
                    "Груз загружен. Нажмите оранжевую кнопку ниже, чтобы начать проверку и запуск.",
                FinaleState.Checking => "Проверяем стартовую башню и фиксаторы.",
                FinaleState.ShotInFlight => "Стройблок летит к башне.",
                FinaleState.Ready => "Нажмите «Запустить „Ковчег-7“».",
                FinaleState.Launching => finale.Countdown > 0
                    ? "Идёт предстартовый отсчёт."
                    : "Грузовые шлюзы закрыты. Двигатели запущены.",
                FinaleState.Launched => "Экспортный контракт выполнен. Фабрика продолжает работу.",
                _ => AimHint()
            };
            // Writes the slider without raising onValueChanged, so a refresh does not call
            // SetPower again and loop back through Changed.
            power.SetValueWithoutNotify(finale.Power);
            // Shows the power as a whole percentage; for example, 0.75 becomes 75%.
            powerLabel.text = $"Мощность · {finale.Power * 100:0}%";
            power.interactable = state == FinaleState.Jammed;
            bool aiming = state == FinaleState.Jammed;
            // The shot controls stay visible while the shot is in flight, but aiming is false
            // then, so the angle buttons and slider are locked.
            shotControls.SetActive(aiming || state == FinaleState.ShotInFlight);
            // The button for the angle already chosen is disabled, which marks the current
            // selection.
            low.interactable = aiming && finale.Angle != LaunchAngle.Low;
            standard.interactable = aiming && finale.Angle != LaunchAngle.Standard;
            high.interactable = aiming && finale.Angle != LaunchAngle.High;
            fire.interactable = finale.CanFire;
            // Shown and usable only in Armed and Ready; the caption changes from starting the
            // check to launching.
            launch.gameObject.SetActive(state == FinaleState.Ready || state == FinaleState.Armed);
            launch.interactable = state == FinaleState.Ready || state == FinaleState.Armed;
            launch.GetComponentInChildren<TMP_Text>(true).text =
                state == FinaleState.Armed ? "Начать предстартовую проверку" : "Запустить ракету";
        }

        /// <summary>
        /// On Hard, gives a plain prompt with no solution. Otherwise the checks run in order (a
        /// miss first, then no aim, then an arc that misses), so the miss message wins even after a
        /// new aim is set.
        /// </summary>
        private string AimHint()
        {
            if (CampaignDifficulty.Hard) return "Наведите орудие. Выберите угол и мощность.";
            if (finale.Missed)
                return "Промах. Блок возвращён на склад. Наведитесь на красный фиксатор и выберите 30°, мощность 100%.";
            if (!finale.HasAim)
                return "Щёлкните по красному фиксатору на башне и выберите 30°, мощность 100%.";
            if (!finale.WillHit)
                return "Дуга проходит мимо. Наведитесь на красный фиксатор и выберите 30°, мощность 100%.";
            return "Дуга проходит через фиксатор. Нажмите «Выстрелить стройблоком».";
        }
    }
}
