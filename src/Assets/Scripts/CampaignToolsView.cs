/*
 * Wires the campaign HUD to PhaseOneController. Awake hooks every button and the power slider to
 * controller actions. Refresh repaints labels and interactability each time the controller raises
 * Changed, and it picks the current tutorial step, which sets the world points arrowFrom, arrowTo
 * and placementCenter. Update polls the selected building every frame for its ready cargo and
 * whether Fire can be pressed. LateUpdate turns the world points into a screen-space arrow and
 * footprint outline, built once under the root canvas. The pause and save handlers drive
 * Time.timeScale and hand saving to the controller through a completion callback.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    /// <summary>Player-facing production tools for the campaign module.</summary>
    public sealed class CampaignToolsView : MonoBehaviour
    {
        /// <summary>
        /// Awake and OnEnable use this reference without null checks, so it must be assigned before
        /// the component wakes.
        /// </summary>
        [SerializeField] private PhaseOneController phase;
        [SerializeField] private ScenePortal portal;
        [SerializeField] private Button pause, resume, save, menu, dismiss, testShot, dispatchMode, turnLeft, turnRight, demolish;
        /// <summary>
        /// FormerlySerializedAs lets scenes that stored this reference under the old field name
        /// still load it into fire.
        /// </summary>
        [SerializeField, FormerlySerializedAs("automatic")] private Button fire;
        [SerializeField] private GameObject pausePanel, tutorial;
        [SerializeField] private Slider shotPower;
        [SerializeField] private TMPro.TMP_Text saveStatus, instruction, dispatchModeLabel, routeStatus, bufferStatus, aimStatus, powerValue;
        [SerializeField] private GameObject aimingPanel;
        /// <summary>
        /// Starts at int.MinValue, which differs from the -1 used when no route is selected, so the
        /// first frame with nothing selected still writes the buffer label.
        /// </summary>
        private int displayedCargo = int.MinValue;
        /// <summary>
        /// Together with displayedCargo this caches what the label shows, so Update rewrites the
        /// text only when the count or the type changes, not every frame.
        /// </summary>
        private CargoType? displayedCargoType;

        /// <summary>
        /// Turn buttons step the heading by 2 degrees per click. The slider range is copied from
        /// the BallisticRoute limits before its listener is attached, so any value clamping caused
        /// by setting the range never reaches SetSelectedPower.
        /// </summary>
        private void Awake()
        {
            pause.onClick.AddListener(OpenPause);
            resume.onClick.AddListener(ClosePause);
            save.onClick.AddListener(() => Save(false));
            menu.onClick.AddListener(() => Save(true));
            // The dismiss button has two roles. While a building kind is being placed it cancels
            // the tool, otherwise it hides the tutorial. Refresh relabels it to match the current
            // role.
            dismiss.onClick.AddListener(() => { if (phase.PlacingKind.HasValue) phase.CancelTool(); else phase.DismissTutorial(); });
            testShot.onClick.AddListener(phase.TestSelectedRoute);
            fire.onClick.AddListener(phase.FireSelected);
            dispatchMode.onClick.AddListener(phase.ToggleAutomaticDispatch);
            turnLeft.onClick.AddListener(() => phase.TurnSelected(-2f));
            turnRight.onClick.AddListener(() => phase.TurnSelected(2f));
            shotPower.minValue = BallisticRoute.MinPower;
            shotPower.maxValue = BallisticRoute.MaxPower;
            shotPower.onValueChanged.AddListener(phase.SetSelectedPower);
            demolish.onClick.AddListener(phase.DemolishSelected);
        }

        /// <summary>
        /// Refreshes right after subscribing so the panel is correct before the first Changed event
        /// arrives.
        /// </summary>
        private void OnEnable()
        {
            phase.Changed += Refresh;
            Refresh();
        }

        private void OnDisable()
        {
            phase.Changed -= Refresh;
            // LateUpdate no longer runs once the view is disabled, so the arrow overlay on the
            // canvas must be hidden here or it would stay on screen.
            if (arrowRoot) arrowRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Polled every frame rather than on Changed. The cargo type follows the building kind: a
        /// drill gives Regolith, a processor gives its current recipe, an ice drill or relay gives
        /// Ice, and an electrolyzer gives Oxygen. Other kinds, such as solar panels, give null.
        /// With no route, cargo is -1 and the type is null.
        /// </summary>
        private void Update()
        {
            var selected = phase.Selected;
            var route = selected ? selected.ActiveRoute : null;
            var cargo = route ? selected.ReadyCargo : -1;
            var actualType = route
                ? selected.Kind == BuildingKind.Drill ? CargoType.Regolith
                : selected.Kind == BuildingKind.Processor ? selected.Processor.Recipe
                : selected.Kind == BuildingKind.IceDrill || selected.Kind == BuildingKind.Relay ? CargoType.Ice
                : selected.Kind == BuildingKind.Electrolyzer ? CargoType.Oxygen
                : (CargoType?)null
                : null;
            if (displayedCargo != cargo || displayedCargoType != actualType)
            {
                displayedCargo = cargo;
                displayedCargoType = actualType;
                // With no type the label shows 0 whatever the count. For example, a processor on a
                // block recipe holding 3 loads shows that recipe's sprite and 3.
                bufferStatus.text = actualType.HasValue ? $"<sprite name=\"{actualType.Value}\"> Готовые грузы  ·  {cargo}" : "Готовые грузы  ·  0";
            }
            // Enabled only with a fireable route, at least one ready load, production on, and no
            // save in progress. The controller's FireSelected still applies its own
            // CanOperateSelected check when clicked.
            fire.interactable = route && route.CanFire && cargo > 0
                && selected.ProductionEnabled && !phase.Saving;
        }

        /// <summary>
        /// Runs on every controller Changed. The tuned flag (a route exists, no save, not picking a
        /// target) gates auto-tune, turning and the power slider together. Hard difficulty hides
        /// auto-tune, the dispatch toggle and the route status text.
        /// </summary>
        private void Refresh()
        {
            var selected = phase.Selected;
            var route = selected ? selected.ActiveRoute : null;
            var tuned = route && !phase.Saving && !phase.ChoosingTarget;
            testShot.gameObject.SetActive(!CampaignDifficulty.Hard);
            testShot.interactable = tuned;
            dispatchMode.gameObject.SetActive(!CampaignDifficulty.Hard);
            routeStatus.gameObject.SetActive(!CampaignDifficulty.Hard);
            testShot.GetComponentInChildren<TMPro.TMP_Text>(true).text = "Автонастройка";
            demolish.interactable = selected && !phase.Saving && !phase.ChoosingTarget;
            // The dispatch mode can only be switched while the finale is still Locked and no save
            // is running.
            dispatchMode.interactable = !phase.Saving && phase.LaunchState == FinaleState.Locked;
            dispatchModeLabel.text = phase.AutomaticDispatch ? "Автоотправка" : "Ручной пуск";
            aimingPanel.SetActive(route && !phase.ChoosingTarget);
            turnLeft.interactable = turnRight.interactable = shotPower.interactable = tuned;
            if (route)
            {
                // SetValueWithoutNotify keeps this sync from calling SetSelectedPower, which would
                // raise Changed and call Refresh again.
                shotPower.SetValueWithoutNotify(route.Power);
                powerValue.text = $"Мощность · {route.Power:0.0} м/с    [ / ]";
                // The target heading is shown only outside Hard mode, where the route reports one.
                aimStatus.text = route.HasTarget && !CampaignDifficulty.Hard
                    ? $"Азимут {route.Heading:000}°   →   цель {route.TargetHeading:000}°"
                    : $"Азимут {route.Heading:000}°";
                // Teal when the arc lands on the receiver, orange for any other state.
                routeStatus.color = route.State == RouteState.Ready ? new Color(0.36f, 0.94f, 0.86f) : new Color(1f, 0.69f, 0.36f);
                // The text is chosen first by route state. For Ready it is then chosen by whether
                // production is enabled and by dispatch mode. Any state other than Ready, NoTarget
                // or Blocked falls to the missed-receiver text.
                routeStatus.text = route.State == RouteState.Ready
                    ? selected.ProductionEnabled ? phase.AutomaticDispatch ? "Дуга точная · автоотправка" : "Дуга точная · пробел для пуска" : "Дуга точная · здание отключено"
                    : route.State == RouteState.NoTarget ? "Выберите приёмник на карте"
                    : route.State == RouteState.Blocked ? "На пути скала или граница" : "Дуга мимо приёмника";
            }

            // The tutorial shows only outside Hard mode and while the finale is Locked. It then
            // needs either an active placement, or a tutorial that is not dismissed while the ice
            // phase is still locked.
            bool placing = phase.PlacingKind.HasValue;
            tutorial.SetActive(!CampaignDifficulty.Hard && phase.LaunchState == FinaleState.Locked && (placing || (!phase.TutorialDismissed && !phase.IcePhaseUnlocked)));
            // The arrow and footprint are cleared on every refresh, so LateUpdate hides them
            // unless a branch below sets arrowTo again.
            arrowFrom = arrowTo = null;
            placementCenter = null;
            if (!tutorial.activeSelf) return;
            dismiss.GetComponentInChildren<TMPro.TMP_Text>().text = placing ? "Отменить" : "Пропустить";
            if (placing)
            {
                // One instruction per placing kind. The default branch covers Electrolyzer and any
                // kind not listed.
                instruction.text = phase.PlacingKind.Value switch
                {
                    BuildingKind.Drill => "Крот: свободная оранжевая жила. Затем назначьте Вулкан приёмником реголита.",
                    BuildingKind.Processor => "Вулкан: свободные 2×2 клетки рядом с Кротом. Блоки отправляйте на базу, образцы — на корабль.",
                    BuildingKind.SolarPanel => "Гелиос: свободные 2×2 клетки на свету, подальше от скал. Панель питает общую сеть без проводов.",
                    BuildingKind.IceDrill => "Ледобур: голубая залежь на дне северного кратера. Лёд отправляйте в Рикошет на гребне. Камера: зажмите ПКМ.",
                    BuildingKind.Relay => "Рикошет: жёлтая площадка 1×1 на гребне. Принимает лёд от ледобура и отправляет его в электролизёр.",
                    _ => "Оксиген-5: свободные 2×2 клетки на плато, вне кратера. Лёд от Рикошета превращается в кислород для корабля."
                };
                // When the controller suggests a cell, its center becomes both the arrow tip and
                // the footprint center. Without a suggestion no arrow is drawn.
                if (phase.TryGetPlacementHint(out Vector3 recommendation, out float halfSize))
                {
                    arrowTo = placementCenter = recommendation;
                    placementHalfSize = halfSize;
                }
                // Returns so the step list below does not overwrite the placement instruction.
                return;
            }
            // Step 3 text differs by dispatch mode, since manual mode needs the space key to fire.
            var step = phase.AutomaticDispatch ? "3/5 · Настройте дугу буровой до переработчика. Бирюзовая дуга запускает автоотправку." : "3/5 · Настройте дугу буровой до переработчика. Бирюзовая дуга попадает в цель. Пробел — выстрел.";
            // Only first-circuit buildings drive the five tutorial steps.
            var drill = phase.FindBuilt(BuildingKind.Drill, ProductionCircuit.First);
            var processor = phase.FindBuilt(BuildingKind.Processor, ProductionCircuit.First);
            // The branches pick the first unmet step. No drill means step 1, pointing at the
            // tutorial deposit. No processor means step 2. A drill whose arc is not Ready before
            // any block is made means step 3, with the arrow from 1.5 units above the drill to its
            // target or the processor. Before the first block, step 4 points to the storage
            // intake. Fewer than two processors means the second half of step 4. Otherwise step 5
            // points to the ship.
            if (!drill) { instruction.text = "1/5 · Камера: зажмите ПКМ и двигайте мышью или используйте WASD. Q/E — поворот, колесо — зум. Поставьте буровую на любую оранжевую жилу."; arrowTo = phase.TutorialDeposit; }
            else if (!processor) instruction.text = "2/5 · Постройте переработчик на свободных клетках 2×2.";
            else if (!phase.ProducedBlock && drill.Output.State != RouteState.Ready)
            { instruction.text = drill.Target ? step : "3/5 · Выберите буровую, нажмите «Выбрать приёмник» и щёлкните по переработчику."; arrowFrom = drill.transform.position + Vector3.up * 1.5f; arrowTo = drill.Target ? drill.Target.ReceiverPoint.position : processor.ReceiverPoint.position; }
            else if (!phase.ProducedBlock)
            { instruction.text = "4/5 · На переработчике выберите рецепт «Блоки», затем назначьте склад ЦУПа приёмником."; arrowFrom = (drill.Target ? (Component)drill.Target : processor).transform.position + Vector3.up * 1.5f; arrowTo = phase.StorageIntakePosition; }
            else if (phase.BuiltCount(BuildingKind.Processor) < 2)
                instruction.text = "4/5 · Постройте второй переработчик и солнечную панель.";
            else
            { instruction.text = "5/5 · Выберите рецепт «Образцы». Назначьте корабль приёмником и доставьте 4 образца."; arrowFrom = (selected && selected.Processor ? (Component)selected : processor).transform.position + Vector3.up * 1.5f; arrowTo = phase.ShipIntakePosition; }
        }

        /// <summary>
        /// Created on first use in LateUpdate and stretched over the root canvas. It is kept across
        /// frames and only toggled.
        /// </summary>
        private RectTransform arrowRoot;
        /// <summary>
        /// Three bars: the shaft and two arrowhead strokes.
        /// </summary>
        private RectTransform[] arrowSegments;
        /// <summary>
        /// The four sides of the suggested footprint square, drawn only when every corner is on
        /// screen.
        /// </summary>
        private RectTransform[] placementEdges;
        private TMPro.TMP_Text placementCaption;
        /// <summary>
        /// World center of the suggested building footprint. It stays null when no placement hint
        /// exists, which hides the caption and the edges.
        /// </summary>
        private Vector3? placementCenter;
        private float placementHalfSize;
        /// <summary>
        /// World endpoints set by Refresh. A null arrowTo hides the overlay, and a null arrowFrom
        /// makes the tail fall back to a fixed offset above the tip.
        /// </summary>
        private Vector3? arrowFrom, arrowTo;
        private void LateUpdate()
        {
            // The overlay is hidden while the pause panel is up, so it does not cover the menu.
            if (!arrowTo.HasValue || pausePanel.activeInHierarchy)
            {
                if (arrowRoot) arrowRoot.gameObject.SetActive(false);
                return;
            }

            // Built once. As the first sibling it draws behind the other canvas children. Zero
            // anchors on the stretched root make anchoredPosition equal viewport position times
            // root size. raycastTarget is off on every part so the overlay never blocks clicks or
            // counts as UI under the pointer.
            if (!arrowRoot)
            {
                arrowRoot = new GameObject("Tutorial arrow", typeof(RectTransform)).GetComponent<RectTransform>();
                arrowRoot.SetParent(instruction.canvas.rootCanvas.transform, false);
                arrowRoot.SetAsFirstSibling();
                arrowRoot.anchorMin = Vector2.zero;
                arrowRoot.anchorMax = Vector2.one;
                arrowRoot.offsetMin = arrowRoot.offsetMax = Vector2.zero;
                arrowSegments = new RectTransform[3];
                for (var index = 0; index < arrowSegments.Length; index++)
                {
                    var image = new GameObject("Arrow segment", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                    image.transform.SetParent(arrowRoot, false);
                    image.rectTransform.anchorMin = image.rectTransform.anchorMax = Vector2.zero;
                    image.color = new Color(1f, 0.83f, 0.32f);
                    image.raycastTarget = false;
                    arrowSegments[index] = image.rectTransform;
                }

                placementEdges = new RectTransform[4];
                for (var index = 0; index < placementEdges.Length; index++)
                {
                    var edge = new GameObject("Suggested footprint edge", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
                    edge.SetParent(arrowRoot, false);
                    edge.anchorMin = edge.anchorMax = Vector2.zero;
                    var image = edge.GetComponent<Image>();
                    image.color = new Color(0.27f, 1f, 0.86f, 0.9f);
                    image.raycastTarget = false;
                    placementEdges[index] = edge;
                }

                // Cloning the instruction text keeps its font and material. The clone is then
                // restyled as a centered caption that auto-sizes between 11 and 14 in a 280×32
                // box.
                placementCaption = Instantiate(instruction, arrowRoot);
                placementCaption.name = "Placement hint label";
                placementCaption.raycastTarget = false;
                placementCaption.color = new Color(1f, 0.82f, 0.35f);
                placementCaption.alignment = TMPro.TextAlignmentOptions.Center;
                placementCaption.enableAutoSizing = true;
                placementCaption.fontSizeMin = 11f;
                placementCaption.fontSizeMax = 14f;
                placementCaption.rectTransform.anchorMin = placementCaption.rectTransform.anchorMax = Vector2.zero;
                placementCaption.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                placementCaption.rectTransform.sizeDelta = new Vector2(280f, 32f);
            }

            // A point counts as visible only in front of the camera (z > 0) and strictly inside
            // the 0–1 viewport square.
            var viewport = phase.MapCamera.WorldToViewportPoint(arrowTo.Value);
            var targetVisible = viewport.z > 0f && viewport.x > 0f && viewport.x < 1f && viewport.y > 0f && viewport.y < 1f;
            arrowRoot.gameObject.SetActive(true);
            var rootSize = arrowRoot.rect.size;
            // An off-screen tip is clamped into a band of 22–75% width and 24–78% height, so it
            // stays away from the edges. For points behind the camera the projection is mirrored
            // with 1 − x and 1 − y. For example, viewport (1.4, 0.5) in front gives (0.75, 0.5)
            // times the root size.
            var target = targetVisible
                ? Vector2.Scale(rootSize, viewport)
                : new Vector2(Mathf.Clamp(viewport.z > 0 ? viewport.x : 1 - viewport.x, .22f, .75f) * rootSize.x, Mathf.Clamp(viewport.z > 0 ? viewport.y : 1 - viewport.y, .24f, .78f) * rootSize.y);
            // The tail is the projected arrowFrom when it is on screen, otherwise 54 px above the
            // tip. With no arrowFrom, Vector3.zero has z = 0, fails the test and takes the
            // fallback.
            var sourceViewport = arrowFrom.HasValue ? phase.MapCamera.WorldToViewportPoint(arrowFrom.Value) : Vector3.zero;
            var source = sourceViewport.z > 0f && sourceViewport.x > 0f && sourceViewport.x < 1f && sourceViewport.y > 0f && sourceViewport.y < 1f ? Vector2.Scale(rootSize, sourceViewport) : target + Vector2.up * 54f;
            // A tail closer than 32 px to the tip would give a degenerate direction, so it is
            // pushed to the same 54 px offset.
            if ((target - source).sqrMagnitude < 32f * 32f) source = target + Vector2.up * 54f;
            if (!targetVisible)
            {
                // For an off-screen tip the tail is placed 54 px back along the line from the
                // screen center toward the target, so the arrow points outward where the target
                // lies. The sign flips behind the camera.
                var outside = new Vector2(viewport.x - .5f, viewport.y - .5f) * (viewport.z > 0 ? 1f : -1f);
                source = target - outside.normalized * 54f;
            }
            // The head strokes run from a point 15 px back from the tip and 8 px to either side,
            // ending at the tip.
            var direction = (target - source).normalized;
            var head = target - direction * 15f;
            var side = Vector2.Perpendicular(direction) * 8f;
            DrawSegment(arrowSegments[0], source, target);
            DrawSegment(arrowSegments[1], head + side, target);
            DrawSegment(arrowSegments[2], head - side, target);
            placementCaption.gameObject.SetActive(placementCenter.HasValue);
            placementCaption.text = targetVisible ? "Подходящая площадка" : "Площадка за экраном · перемещайте камеру ПКМ";
            // The caption follows the tail 24 px higher, clamped to x in [150, width − 300] and y
            // in [40, height − 90]. Mathf.Max keeps each upper bound at least equal to its lower
            // bound on small canvases.
            placementCaption.rectTransform.anchoredPosition = new Vector2(Mathf.Clamp(source.x, 150f, Mathf.Max(150f, rootSize.x - 300f)), Mathf.Clamp(source.y + 24f, 40f, Mathf.Max(40f, rootSize.y - 90f)));
            var footprint = new Vector2[4];
            var footprintVisible = targetVisible && placementCenter.HasValue;
            if (footprintVisible)
                for (var index = 0; index < 4; index++)
                {
                    // Corners go (−h,−h), (+h,−h), (+h,+h), (−h,+h) in x/z, so each corner is
                    // adjacent to the next and the edge loop traces the square. They are raised
                    // 0.1 above the ground. A single off-screen corner hides every edge.
                    var corner = placementCenter.Value + new Vector3(index == 0 || index == 3 ? -placementHalfSize : placementHalfSize, .1f, index < 2 ? -placementHalfSize : placementHalfSize);
                    var cornerViewport = phase.MapCamera.WorldToViewportPoint(corner);
                    footprintVisible &= cornerViewport.z > 0f && cornerViewport.x > 0 && cornerViewport.x < 1 && cornerViewport.y > 0 && cornerViewport.y < 1;
                    footprint[index] = Vector2.Scale(rootSize, cornerViewport);
                }

            for (var index = 0; index < placementEdges.Length; index++)
            {
                placementEdges[index].gameObject.SetActive(footprintVisible);
                if (footprintVisible) DrawSegment(placementEdges[index], footprint[index], footprint[(index + 1) % 4]);
            }
        }

        /// <summary>
        /// Lays out an image as a 3 px bar between two points: centered at the midpoint, as wide as
        /// the distance, rotated by atan2 of the delta. It relies on the default centered pivot of
        /// a new RectTransform. For example, (0,0) to (0,10) gives center (0,5), size 10×3 and a
        /// 90° rotation.
        /// </summary>
        private static void DrawSegment(RectTransform segment, Vector2 from, Vector2 to)
        {
            var delta = to - from;
            segment.anchoredPosition = (from + to) * .5f;
            segment.sizeDelta = new Vector2(delta.magnitude, 3f);
            segment.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
        }
        private void OpenPause()
        {
            saveStatus.text = "Пауза";
            pausePanel.SetActive(true);
            // The controller's Update returns early at time scale 0, so map input stops while
            // paused.
            Time.timeScale = 0f;
        }
        private void ClosePause()
        {
            // Time is restored before the panel hides, so no frame runs with the panel gone and
            // the game still frozen.
            Time.timeScale = 1f;
            pausePanel.SetActive(false);
        }
        private void Save(bool leave)
        {
            // The game keeps running while the controller waits for in-flight cargo, construction
            // and demolition to settle before writing. The buttons are disabled because the
            // controller ignores a second SaveCampaign while saving and would never call its
            // callback.
            Time.timeScale = 1f;
            resume.interactable = save.interactable = menu.interactable = false;
            saveStatus.text = "Завершаем текущие рейсы и сохраняем…";
            phase.SaveCampaign(saved =>
            {
                // Only a successful save with leave set goes to the menu. A failed save, or a
                // plain save, re-freezes the game on the pause panel and shows the result.
                if (saved && leave) portal.Menu();
                else
                {
                    Time.timeScale = 0f;
                    resume.interactable = save.interactable = menu.interactable = true;
                    saveStatus.text = saved ? "Прогресс сохранён" : "Ошибка записи сохранения";
                }
            });
        }
    }
}
