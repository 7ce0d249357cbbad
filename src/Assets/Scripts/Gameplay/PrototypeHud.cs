/*
 * Wires the prototype HUD. A toggle button enables or disables the drill and processor components
 * together, and two sets of angle buttons pick the launch angle of the drill and processor routes.
 * A label shows the ship's delivered sample count. Production starts paused, because Awake calls
 * SetProduction(false). While the HUD is enabled, the label follows the ship's SamplesChanged
 * event, and it is also filled in right away on enable because the event fires only on later
 * deliveries.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class PrototypeHud : MonoBehaviour
    {
        [SerializeField] CargoExtractor drill;
        [SerializeField] SampleProcessor processor;
        [SerializeField] CargoShip ship;
        [SerializeField] RouteControls drillRoute;
        [SerializeField] RouteControls processorRoute;
        [SerializeField] Button productionButton;
        [SerializeField] TMP_Text productionButtonLabel;
        [SerializeField] TMP_Text deliveryLabel;
        bool running;

        void Awake()
        {
            drillRoute.Bind();
            processorRoute.Bind();
            productionButton.onClick.AddListener(ToggleProduction);
            SetProduction(false);
        }

        void OnEnable()
        {
            ship.SamplesChanged += DisplayDeliveredSamples;
            DisplayDeliveredSamples(ship.SamplesDelivered);
        }

        void OnDisable() => ship.SamplesChanged -= DisplayDeliveredSamples;

        void ToggleProduction() => SetProduction(!running);

        void SetProduction(bool enabled)
        {
            running = enabled;
            // Disabling these components stops their Update loops, which is how production is
            // paused.
            drill.enabled = enabled;
            processor.enabled = enabled;
            // The button caption swaps between two fixed strings to match the new state.
            productionButtonLabel.text = enabled ? "Пауза производства" : "Запустить производство";
        }

        void DisplayDeliveredSamples(int count) => deliveryLabel.text = $"Образцов доставлено: {count}";

        /// <summary>
        /// Serializable holder so each route's three angle buttons can be assigned in the
        /// inspector; the button for the currently selected angle is made non-interactable.
        /// </summary>
        [Serializable] sealed class RouteControls
        {
            [SerializeField] BallisticRoute route; [SerializeField] Button low, standard, high;

            public void Bind()
            {
                low.onClick.AddListener(() => {
                    SelectAngle(LaunchAngle.Low);
                });
                standard.onClick.AddListener(() => {
                    SelectAngle(LaunchAngle.Standard);
                });
                high.onClick.AddListener(() => {
                    SelectAngle(LaunchAngle.High);
                });
                // Run once at bind time so the buttons match the route's starting angle before any
                // click.
                RefreshButtons();
            }

            void SelectAngle(LaunchAngle angle)
            {
                // The buttons are refreshed after each selection so the newly chosen angle's
                // button becomes the disabled one.
                route.SelectAngle(angle); RefreshButtons();
            }

            void RefreshButtons()
            {
                low.interactable = route.Angle != LaunchAngle.Low;
                standard.interactable = route.Angle != LaunchAngle.Standard;
                high.interactable = route.Angle != LaunchAngle.High;
            }
        }
    }
}
