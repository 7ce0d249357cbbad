/*
 * Drives the phase-one HUD from a PhaseOneController. Awake wires every button to a controller
 * call. While the component is enabled, each Changed event redraws the objectives, resources,
 * build buttons and the selected building's inspector. It also keeps a floating name chip over the
 * storage, the ship and every building: chips are created the first time a refresh sees their
 * target, then moved in every LateUpdate by projecting through the map camera. While the finale
 * runs, it takes over the panels and all chips stay hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace AlneLin.Prototype
{
    public sealed class PhaseOneHud : MonoBehaviour
    {
        [SerializeField] private PhaseOneController phase; [SerializeField] private TMP_Text objective;
        [SerializeField] private TMP_Text stageLabel;
        [SerializeField] private Image samplesMeter, oxygenMeter; [SerializeField] private GameObject inspector;
        [SerializeField] private TMP_Text resources, status, selection; [SerializeField] private Button drill;
        [SerializeField] private Button processor, solar, iceDrill, relay, electrolyzer, low, standard, high,
            link;
        [SerializeField] private TMP_Text linkLabel; [SerializeField] private Button recipe;
        [SerializeField] private TMP_Text recipeLabel; [SerializeField] private Button standby;
        [SerializeField] private TMP_Text standbyLabel; [SerializeField] private GameObject peakPanel;
        [SerializeField] private Button circuit; [SerializeField] private TMP_Text circuitLabel;
        [SerializeField] private TMP_Text traffic; [SerializeField] private Button objectiveAction;
        [SerializeField] private LaunchFinale finale;
        [SerializeField] private GameObject productionPanel, finalePanel;
        /// <summary>
        /// Keyed by tracked transform, so each target gets one chip that is reused across
        /// refreshes.
        /// </summary>
        private readonly Dictionary<Transform, TMP_Text> buildingLabels = new();
        /// <summary>
        /// Each entry holds the target, its chip and the height above the target's pivot at which
        /// the chip is anchored; LateUpdate walks this list.
        /// </summary>
        private readonly List<(Transform, RectTransform, float)> mapLabels = new();

        private void Awake()
        {
            BindBuildButton(drill, BuildingKind.Drill, "Крот");
            BindBuildButton(processor, BuildingKind.Processor, "Вулкан");
            BindBuildButton(solar, BuildingKind.SolarPanel, "Гелиос");
            BindBuildButton(iceDrill, BuildingKind.IceDrill, "Ледобур");
            BindBuildButton(relay, BuildingKind.Relay, "Ретранслятор");
            BindBuildButton(electrolyzer, BuildingKind.Electrolyzer, "Электролизёр");
            low.onClick.AddListener(() => phase.SetAngle(LaunchAngle.Low));
            standard.onClick.AddListener(() => phase.SetAngle(LaunchAngle.Standard));
            high.onClick.AddListener(() => phase.SetAngle(LaunchAngle.High));
            link.onClick.AddListener(phase.ChooseTarget);
            recipe.onClick.AddListener(phase.ToggleRecipe);
            standby.onClick.AddListener(phase.ToggleStandby);
            circuit.onClick.AddListener(phase.TogglePlacementCircuit);
            objectiveAction.onClick.AddListener(phase.ContinueSecondaryChain);
        }

        /// <summary>
        /// Refreshing right after subscribing draws the current state without waiting for the next
        /// change.
        /// </summary>
        private void OnEnable() { phase.Changed += Refresh; Refresh(); }
        private void OnDisable() { phase.Changed -= Refresh; }

        private void BindBuildButton(Button button, BuildingKind kind, string title)
        {
            // The cost is written only once, here; Refresh later rewrites the ice drill, relay and
            // electrolyzer labels, so only the other buttons keep this Awake-time text.
            button.GetComponentInChildren<TMP_Text>().text = $"{title} · {phase.CostOf(kind)}";
            button.onClick.AddListener(() => phase.StartPlacement(kind));
        }

        private void Refresh()
        {
            // Map labels are updated before the finale check, so chips exist for every building
            // even while the finale runs.
            RefreshMapLabels();
            if (finale.Active)
            {
                if (inspector) inspector.SetActive(false);
                // During the finale the rest of the refresh is skipped, and the production widgets
                // stay as last drawn.
                productionPanel.SetActive(false); finalePanel.SetActive(true); return;
            }
            RefreshObjectives();
            // The ice-phase buttons stay disabled until that phase unlocks. Once a building of
            // that kind exists for the current circuit, its label switches from the cost to a
            // go-to text.
            iceDrill.interactable = phase.IcePhaseUnlocked; relay.interactable = phase.IcePhaseUnlocked;
            electrolyzer.interactable = phase.IcePhaseUnlocked;
            var current = phase.PlacementCircuit;
            iceDrill.GetComponentInChildren<TMP_Text>().text = !phase.IcePhaseUnlocked ? "Ледобур · фаза 2" :
                phase.FindBuilt(BuildingKind.IceDrill, current) ? "К ледобуру" :
                $"Ледобур · {phase.CostOf(BuildingKind.IceDrill)}";
            relay.GetComponentInChildren<TMP_Text>().text = !phase.IcePhaseUnlocked ? "Рикошет · фаза 2" :
                phase.FindBuilt(BuildingKind.Relay, current) ? "К ретранслятору" :
                $"Рикошет · {phase.CostOf(BuildingKind.Relay)}";
            electrolyzer.GetComponentInChildren<TMP_Text>().text = !phase.IcePhaseUnlocked
                ? "Оксиген-5 · фаза 2" : $"Оксиген-5 · {phase.CostOf(BuildingKind.Electrolyzer)}";
            peakPanel.SetActive(phase.PeakPhaseUnlocked);
            var panel = (RectTransform)peakPanel.transform;
            // Hard difficulty gets a shorter peak panel (72 high at -211) because it shows only
            // the collision count; normal mode needs 196 for the instructions.
            panel.anchoredPosition = new(0f, CampaignDifficulty.Hard ? -211f : -256f);
            panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                CampaignDifficulty.Hard ? 72f : 196f);
            ((RectTransform)objective.transform.parent).SetSizeWithCurrentAnchors(
                RectTransform.Axis.Vertical,
                phase.PeakPhaseUnlocked && !CampaignDifficulty.Hard ? 250f : 205f);
            // The objective box grows from 205 to 250 under the same condition that shows this
            // button, making room for it.
            objectiveAction.gameObject.SetActive(phase.PeakPhaseUnlocked && !CampaignDifficulty.Hard);
            // The action is blocked while any construction site is unfinished or a save is
            // running, which matches the wait text set below.
            objectiveAction.interactable = phase.SitesInProgress == 0 && !phase.Saving;
            if (phase.PeakPhaseUnlocked)
            {
                // Shows the current circuit and the one the toggle button would switch to.
                var next = phase.PlacementCircuit == ProductionCircuit.First ? "2" : "1";
                var currentNumber = current == ProductionCircuit.First ? 1 : 2;
                circuitLabel.text = $"Цепочка {currentNumber}  ·  переключить на {next}";
                var sample = phase.SecondarySampleDelivered ? "да" : "нет";
                var oxygen = phase.SecondaryOxygenDelivered ? "да" : "нет";
                traffic.text = CampaignDifficulty.Hard
                    ? $"Столкновения · {phase.Collisions}"
                    : "ВТОРАЯ ЦЕПОЧКА · УСКОРЯЕТ ПОСТАВКИ\n" +
                      "Нажмите оранжевую кнопку выше.\n" +
                      "Крот → Вулкан (образцы) → корабль\n" +
                      "Ледобур → Рикошет → Оксиген → корабль\n" +
                      $"Доставки цепочки 2: образец {sample}, O₂ {oxygen}.\n" +
                      "Для старта заполните обе шкалы квоты.";
                // The true argument finds the label even while the button object is inactive.
                objectiveAction.GetComponentInChildren<TMP_Text>(true).text =
                    phase.SitesInProgress > 0 ? "Дождитесь завершения стройки"
                    : phase.SecondaryActionLabel;
            }
            // Example: demand 6 and supply 4 read 6/4 with the overload suffix; equal values get
            // no suffix.
            var load = phase.PowerDemand > phase.PowerSupply ? " · перегрузка" : string.Empty;
            resources.text = $"<sprite name=\"ConstructionBlock\"> {phase.Blocks} блоков   " +
                $"<sprite name=\"Energy\"> Энергия {phase.PowerDemand}/{phase.PowerSupply}{load}\n" +
                $"В строительстве · {phase.SitesInProgress}";
            status.text = phase.Message;
            var building = phase.Selected;
            // Unity's implicit bool turns a null or destroyed selection into false, which hides
            // the inspector and every building-specific button below.
            if (inspector) inspector.SetActive(building);
            selection.text = SelectionText(building);
            // Only buildings with an output route get angle buttons, and the button for the
            // current angle is disabled.
            var movable = building && building.Output;
            low.gameObject.SetActive(movable); standard.gameObject.SetActive(movable); high.gameObject.SetActive(movable);
            if (movable)
            {
                var angle = building.ActiveRoute.Angle;
                low.interactable = angle != LaunchAngle.Low; standard.interactable = angle != LaunchAngle.Standard;
                high.interactable = angle != LaunchAngle.High;
            }
            link.gameObject.SetActive(building && building.CanChooseTarget);
            if (building && building.CanChooseTarget)
                linkLabel.text = building.ActiveRoute.HasTarget ? "Сменить приёмник" : "Выбрать приёмник";
            // The recipe toggle appears only for processors and the standby button only for
            // buildings that draw power, yet the standby label is set for any selection.
            recipe.gameObject.SetActive(building && building.Processor); standby.gameObject.SetActive(building && building.PowerDemand > 0);
            if (building && building.Processor)
                recipeLabel.text = building.Processor.Recipe == CargoType.MineralSample
                    ? "<sprite name=\"MineralSample\"> Рецепт: образцы"
                    : "<sprite name=\"ConstructionBlock\"> Рецепт: блоки";
            if (building) standbyLabel.text = building.Standby ? "Включить" : "Отключить";
        }

        private void RefreshObjectives()
        {
            // Counters depend on the phase. Before ice: base samples against SampleQuota. Ice
            // phase: ice-phase samples, with IcePhaseQuota for both bars. Peak: both peak counters
            // and quotas.
            var samples = phase.Samples; var sampleQuota = PhaseOneController.SampleQuota;
            var oxygen = phase.Oxygen; var oxygenQuota = PhaseOneController.IcePhaseQuota;
            if (phase.PeakPhaseUnlocked) { samples = phase.PeakSamples; sampleQuota = PhaseOneController.PeakSampleQuota; oxygen = phase.PeakOxygen; oxygenQuota = PhaseOneController.PeakOxygenQuota; }
            else if (phase.IcePhaseUnlocked) { samples = phase.IcePhaseSamples; sampleQuota = PhaseOneController.IcePhaseQuota; }
            // A literal zero pads the stage, so stage 2 reads 02 / 03.
            if (stageLabel) stageLabel.text = $"{(CampaignDifficulty.Hard ? "ХАРД" : "ОБЫЧНЫЙ")}  ·  ФАЗА 0{phase.Stage} / 03";
            // Mathf.Min caps the shown count at the quota, so deliveries beyond it still read as
            // full.
            objective.text = $"<sprite name=\"MineralSample\"> Образцы  {Mathf.Min(samples, sampleQuota)}/{sampleQuota}";
            if (phase.IcePhaseUnlocked)
                objective.text += $"\n<sprite name=\"Oxygen\"> Кислород  {Mathf.Min(oxygen, oxygenQuota)}/{oxygenQuota}";
            else
            {
                objective.text += phase.ProducedBlock ? "\nСтройблоки доставлены" :
                    "\nДоставьте стройблок на склад";
                objective.text += $"\nПереработчики  {Mathf.Min(phase.BuiltCount(BuildingKind.Processor), 2)}/2";
            }
            // The fill is the raw ratio; Image clamps fillAmount to 0–1.
            if (samplesMeter) samplesMeter.fillAmount = (float)samples / sampleQuota;
            // Before the ice phase the oxygen bar's parent is hidden, though its fill is still
            // updated.
            if (oxygenMeter) { oxygenMeter.transform.parent.gameObject.SetActive(phase.IcePhaseUnlocked);
                oxygenMeter.fillAmount = (float)oxygen / oxygenQuota; }
        }

        private string SelectionText(PhaseOneBuilding building)
        {
            // Hard mode shows only the building name, with no circuit prefix or route hint.
            if (building && CampaignDifficulty.Hard) return BuildingName(building.Kind);
            if (!building) return "Управление камерой: WASD · Q/E · колесо";
            var name = BuildingName(building.Kind);
            // Once the peak phase opens, every building except solar panels gets its circuit
            // prefix.
            if (phase.PeakPhaseUnlocked && building.Kind != BuildingKind.SolarPanel)
                name = (building.Circuit == ProductionCircuit.Second ? "К2 · " : "К1 · ") + name;
            if (!building.ActiveRoute) return name;
            // The discard arm covers every other route state and reports it as on target.
            return building.ActiveRoute.State switch
            {
                RouteState.NoTarget => name + " · нет приёмника",
                RouteState.Unreachable => name + (building.Kind == BuildingKind.IceDrill
                    ? " · попробуйте 70°" : " · угол не подходит"),
                RouteState.Blocked => name + " · скала на пути, выберите 70°",
                RouteState.OffTarget => name + " · мимо цели",
                _ => name + " · цель в прицеле"
            };
        }

        private static string BuildingName(BuildingKind kind) => kind == BuildingKind.Drill
            ? "Буровая «Крот»" : kind == BuildingKind.Processor ? "Переработчик «Вулкан»"
            : kind == BuildingKind.IceDrill ? "Ледобур" : kind == BuildingKind.Relay ? "Ретранслятор"
            : kind == BuildingKind.Electrolyzer ? "Электролизёр" : "Солнечная панель";

        private void RefreshMapLabels()
        {
            UpdateMapLabel(phase.StorageAnchor, "Орбита-ЦУП · склад");
            UpdateMapLabel(phase.ShipAnchor, "Ковчег-7");
            // Uses the same prefix rule as SelectionText but with no Hard-mode branch; in Hard
            // mode LateUpdate hides the chips instead.
            foreach (var building in phase.Buildings)
            {
                var label = BuildingName(building.Kind);
                if (phase.PeakPhaseUnlocked && building.Kind != BuildingKind.SolarPanel)
                    label = (building.Circuit == ProductionCircuit.Second ? "К2 · " : "К1 · ") + label;
                UpdateMapLabel(building.transform, label);
            }
        }

        private void UpdateMapLabel(Transform target, string name)
        {
            if (!buildingLabels.TryGetValue(target, out var label))
            {
                // A chip is a dark translucent image made first sibling, so it draws behind the
                // other HUD elements. Raycasts are off so it never takes clicks, and it starts
                // hidden until LateUpdate places it.
                var chip = new GameObject("Map Label", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                chip.transform.SetParent(transform, false); chip.transform.SetAsFirstSibling();
                chip.color = new(0.04f, 0.08f, 0.13f, 0.9f); chip.raycastTarget = false;
                chip.gameObject.SetActive(false);
                label = new GameObject("Name", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
                label.transform.SetParent(chip.transform, false);
                label.font = status.font; label.fontSize = 14f;
                label.alignment = TextAlignmentOptions.Center; label.raycastTarget = false;
                // Stretch anchors with a zero size delta make the text fill the chip.
                label.rectTransform.anchorMin = Vector2.zero; label.rectTransform.anchorMax = Vector2.one;
                label.rectTransform.sizeDelta = Vector2.zero;
                // The anchor height is measured once: the top of the highest enabled mesh renderer
                // above the pivot, plus 0.45. Later mesh changes therefore don't move the chip.
                var top = target.position.y;
                foreach (var renderer in target.GetComponentsInChildren<MeshRenderer>())
                    if (renderer.enabled) top = Mathf.Max(top, renderer.bounds.max.y);
                buildingLabels.Add(target, label);
                mapLabels.Add((target, chip.rectTransform, top - target.position.y + 0.45f));
            }
            // The chip is resized only when its text changes, to the preferred width plus 14 of
            // padding and a height of 22.
            if (label.text != name)
            {
                label.text = name;
                var width = label.preferredWidth + 14f;
                ((RectTransform)label.transform.parent).sizeDelta = new(width, 22f);
            }
        }

        private void LateUpdate()
        {
            // Walking backwards keeps RemoveAt from skipping the next entry.
            for (var index = mapLabels.Count - 1; index >= 0; index--)
            {
                var (target, label, height) = mapLabels[index];
                // Targets destroyed since their chip was made lose the chip here.
                if (!target) { buildingLabels.Remove(target);
                    mapLabels.RemoveAt(index); Destroy(label.gameObject); continue; }
                var view = phase.MapCamera.WorldToViewportPoint(target.position + Vector3.up * height);
                // A chip shows only outside Hard mode and the finale, when its anchor is in front
                // of the camera (z above 0) and strictly inside the viewport.
                var show = !CampaignDifficulty.Hard && !finale.Active && view.z > 0f &&
                    view.x > 0f && view.x < 1f && view.y > 0f && view.y < 1f;
                label.gameObject.SetActive(show);
                if (!show) continue;
                // Anchoring both corners at the viewport point places the chip at the same
                // fraction of the HUD rect.
                label.anchorMin = label.anchorMax = new(view.x, view.y);
                label.anchoredPosition = Vector2.zero;
            }
        }
    }
}
