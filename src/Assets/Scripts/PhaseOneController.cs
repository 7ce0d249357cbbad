/*
 * Runs the campaign map. Each frame it reads the mouse and keyboard to hover, select and place
 * buildings and to aim the selected building's launch route, and it draws outlines with
 * Graphics.RenderMesh. Placement checks cells and a block reserve, spends blocks, and queues a
 * ConstructionSite; the construction launcher feeds the front of the queue at fixed intervals, and
 * CompleteConstruction spawns and configures the finished building. Shared state is the buildings
 * list, the ordered set of (kind, circuit) pairs, Stage with its delivery baselines advanced in
 * OnShipment, and grid power recomputed by RefreshPower. Saving waits for traffic, sites, removals
 * and the finale to settle, Start restores a save, and Changed tells the UI to repaint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace AlneLin.Prototype
{
    public sealed class PhaseOneController : MonoBehaviour
    {
        [SerializeField] private Camera view;
        [SerializeField] private PhaseOneGrid grid;
        [SerializeField] private GameObject gridLines;
        [SerializeField] private Light sun;
        /// <summary>
        /// Used twice: to shade solar panels, and as the first entries of the obstacle set given to
        /// every route.
        /// </summary>
        [SerializeField] private Collider[] shadowCasters;
        [SerializeField] private BlockStorage storage;
        [SerializeField] private Transform storageIntake;
        [SerializeField] private BallisticRoute constructionLauncher;
        [SerializeField] private CargoShip ship;
        [SerializeField] private Transform shipIntake;
        [SerializeField] private Transform oxygenIntake;
        [SerializeField] private SecondaryShipIntake secondarySampleIntake;
        [SerializeField] private SecondaryShipIntake secondaryOxygenIntake;
        [SerializeField] private CargoTraffic traffic;
        [SerializeField] private LaunchFinale finale;
        [SerializeField] private Collider iceRidge;
        /// <summary>
        /// Its length is used in Awake to size routeTerrain.
        /// </summary>
        [SerializeField] private BoxCollider[] sectorWalls = Array.Empty<BoxCollider>();
        [SerializeField] private TerrainCollider landscape;
        [SerializeField] private PhaseOneBuilding drillPrefab;
        [SerializeField] private PhaseOneBuilding processorPrefab;
        [SerializeField] private PhaseOneBuilding solarPrefab;
        [SerializeField] private PhaseOneBuilding iceDrillPrefab;
        [SerializeField] private PhaseOneBuilding relayPrefab;
        [SerializeField] private PhaseOneBuilding electrolyzerPrefab;
        [SerializeField] private ConstructionSite hologramPrefab;
        /// <summary>
        /// One preview instance, resized per kind and moved under the pointer while placing.
        /// </summary>
        [SerializeField] private ConstructionSite placementPreview;
        [SerializeField] private Material validPlacement;
        [SerializeField] private Material invalidPlacement;

        public IReadOnlyList<PhaseOneBuilding> Buildings => buildings;
        public Transform StorageAnchor => storage.transform;
        public Transform ShipAnchor => ship.transform;
        public Camera MapCamera => view;
        public Vector3 TutorialDeposit => grid.SiteCenter(BuildingKind.Drill, ProductionCircuit.First);
        public Vector3 StorageIntakePosition => storageIntake.position;
        public Vector3 ShipIntakePosition => shipIntake.position;
        /// <summary>
        /// The initial true is replaced in Awake by the inverse of the difficulty flag.
        /// </summary>
        public bool AutomaticDispatch { get; private set; } = true;
        public int Stage { get; private set; } = 1;
        public bool Saving { get; private set; }
        public bool LoadedCampaign { get; private set; }
        public bool HasRegolithDelivery { get; private set; }
        public bool ChoosingTarget => choosingTarget;
        /// <summary>
        /// Null whenever no placement tool is active.
        /// </summary>
        public BuildingKind? PlacingKind => placing ? placing.Kind : null;
        public bool TutorialDismissed { get; private set; }
        public bool ProducedBlock => storage.ProducedBlock;
        public int PowerSupply { get; private set; } = BasePower;
        public string Message { get; private set; } =
            "Выберите буровую и укажите оранжевое месторождение.";
        private readonly Queue<ConstructionSite> constructionQueue = new Queue<ConstructionSite>();
        private readonly List<PhaseOneBuilding> buildings = new List<PhaseOneBuilding>();
        /// <summary>
        /// Records every (kind, circuit) pair that has been ordered, restored or built, including
        /// sites still under construction. It routes the first drill to the first circuit and the
        /// next to the second, blocks a third drill, and drops already-ordered buildings from the
        /// block reserve. Demolition removes a pair only when no other building of that pair
        /// remains.
        /// </summary>
        private readonly HashSet<(BuildingKind, ProductionCircuit)> ordered = new HashSet<(BuildingKind, ProductionCircuit)>();
        /// <summary>
        /// Reusable buffers, refilled in place so hover, selection and UI checks do not allocate
        /// each frame.
        /// </summary>
        private readonly List<RaycastResult> pointerHits = new List<RaycastResult>();
        private readonly List<MeshFilter> hoverMeshes = new List<MeshFilter>();
        private readonly List<MeshFilter> selectedMeshes = new List<MeshFilter>();
        private readonly List<MeshFilter> receiverMeshes = new List<MeshFilter>();
        private PhaseOneBuilding hoveredBuilding;
        private Material hoverOutline;
        private MaterialPropertyBlock selectionOutline;
        private MaterialPropertyBlock receiverOutline;
        private PointerEventData pointer;
        private PhaseOneBuilding placing;
        private bool choosingTarget;
        private float nextConstructionShot;
        /// <summary>
        /// Delivery counts at the moment stages 2 and 3 began. Later quotas count only deliveries
        /// made after them.
        /// </summary>
        private int iceSampleBaseline;
        private int peakSampleBaseline;
        private int peakOxygenBaseline;
        /// <summary>
        /// Obstacle colliders handed to every launch route, filled once in Awake.
        /// </summary>
        private Collider[] routeTerrain;
        /// <summary>
        /// Demolitions still waiting for cargo to clear. Saving waits until this returns to zero.
        /// </summary>
        private int pendingRemoval;
        /// <summary>
        /// Supply starts at 3. Each lit panel adds 5 and each shaded panel adds 2, so base plus one
        /// lit and one shaded panel gives 10.
        /// </summary>
        private const int BasePower = 3;
        private const int SolarPower = 5;
        private const int ShadedSolarPower = 2;
        /// <summary>
        /// Block bonuses granted when stage 2 and stage 3 open.
        /// </summary>
        private const int IcePhaseSupply = 12;
        private const int PeakPhaseSupply = 23;
        private const float ConstructionInterval = 0.45f;
        public const int SampleQuota = 4;
        public const int IcePhaseQuota = 6;
        public const int PeakSampleQuota = 10;
        public const int PeakOxygenQuota = 8;

        /// <summary>
        /// Counts only completed buildings that are not being demolished. Construction sites are
        /// not in the list until they finish.
        /// </summary>
        public int BuiltCount(BuildingKind kind)
        {
            int result = 0;
            foreach (PhaseOneBuilding building in buildings)
                if (building.Kind == kind && !building.Removing) result++;
            return result;
        }

        /// <summary>
        /// Reads only the difficulty here, so AutomaticDispatch, TutorialDismissed and Message
        /// below follow the saved mode. The full restore waits for Start. The obstacle array is
        /// laid out as shadow casters, then the ice ridge, then the landscape, then the sector
        /// walls. For example, 3 casters and 2 walls give 7 slots: ridge at 3, landscape at 4,
        /// walls at 5–6.
        /// </summary>
        private void Awake()
        {
            if (CampaignSaveStore.ContinueRequested)
            {
                CampaignSave record = CampaignSaveStore.Read();
                if (record != null) CampaignDifficulty.Hard = record.hardMode;
            }
            AutomaticDispatch = !CampaignDifficulty.Hard;
            TutorialDismissed = CampaignDifficulty.Hard;
            if (CampaignDifficulty.Hard)
                Message = "Контракт активен. Режим Хард.";
            routeTerrain = new Collider[shadowCasters.Length + 2 + sectorWalls.Length];
            shadowCasters.CopyTo(routeTerrain, 0);
            routeTerrain[shadowCasters.Length] = iceRidge;
            routeTerrain[shadowCasters.Length + 1] = landscape;
            sectorWalls.CopyTo(routeTerrain, shadowCasters.Length + 2);
        }

        private void Start()
        {
            if (CampaignSaveStore.ContinueRequested)
            {
                // The flag is cleared before restoring, so a later scene load starts a new
                // campaign. A null record leaves the scene in its new-game state.
                CampaignSaveStore.ContinueRequested = false;
                CampaignSave record = CampaignSaveStore.Read();
                if (record != null) RestoreCampaign(record);
            }
        }

        public void DismissTutorial()
        {
            TutorialDismissed = true;
            NotifyChanged();
        }

        public int Blocks => storage.Blocks;
        public int Samples => ship.SamplesDelivered;
        public bool IcePhaseUnlocked => Stage >= 2;
        public bool PeakPhaseUnlocked => Stage >= 3;
        /// <summary>
        /// Clamped at zero. PeakSamples and PeakOxygen below are not clamped.
        /// </summary>
        public int IcePhaseSamples => Mathf.Max(0, Samples - iceSampleBaseline);
        public int Oxygen => ship.OxygenDelivered;
        public int PeakSamples => Samples - peakSampleBaseline;
        public int PeakOxygen => Oxygen - peakOxygenBaseline;
        public bool SecondarySampleDelivered => ship.SecondarySamplesDelivered > 0;
        public bool SecondaryOxygenDelivered => ship.SecondaryOxygenDelivered > 0;
        /// <summary>
        /// The campaign is complete only in stage 3, once both peak quotas of 10 samples and 8
        /// oxygen since the stage-3 baselines are met.
        /// </summary>
        public bool Completed => PeakPhaseUnlocked && PeakSamples >= PeakSampleQuota && PeakOxygen >= PeakOxygenQuota;
        public int Collisions => traffic.Collisions;
        public ProductionCircuit PlacementCircuit { get; private set; }
        public int PowerDemand { get; private set; }
        public int SitesInProgress { get; private set; }
        public PhaseOneBuilding Selected { get; private set; }
        public FinaleState LaunchState => finale.State;
        public event Action Changed;
        public event Action<BuildingKind> PlacementStarted;

        /// <summary>
        /// Storage changes and both ship delivery events all funnel into OnShipment, so any stock
        /// or delivery change rechecks stage progress.
        /// </summary>
        private void OnEnable()
        {
            storage.Changed += OnStorageChanged;
            traffic.RegolithDelivered += OnRegolithDelivered;
            ship.SamplesChanged += OnShipment;
            ship.OxygenChanged += OnShipment;
            traffic.Collided += OnCollision;
            traffic.CargoReturned += OnCargoReturned;
            finale.Departing += CloseExportRoutes;
            finale.Changed += ResumeFactoryAfterLaunch;
        }

        private void OnDisable()
        {
            SetHoveredBuilding(null);
            storage.Changed -= OnStorageChanged;
            traffic.RegolithDelivered -= OnRegolithDelivered;
            ship.SamplesChanged -= OnShipment;
            ship.OxygenChanged -= OnShipment;
            traffic.Collided -= OnCollision;
            traffic.CargoReturned -= OnCargoReturned;
            finale.Departing -= CloseExportRoutes;
            finale.Changed -= ResumeFactoryAfterLaunch;
        }

        private void OnDestroy()
        {
            if (hoverOutline) Destroy(hoverOutline);
        }

        private void Update()
        {
            // Everything stops at time scale 0, which is how the pause panel freezes input.
            if (Time.timeScale == 0f) return;

            // Construction is fed before the saving check, so queued sites keep receiving blocks
            // while a save waits for SitesInProgress to reach zero.
            DispatchConstruction();
            if (Saving)
            {
                SetHoveredBuilding(null);
                return;
            }

            Keyboard keyboard = Keyboard.current;
            if (keyboard?.escapeKey.wasPressedThisFrame == true) CancelTool();
            UpdateManualControls();

            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                SetHoveredBuilding(null);
                return;
            }
            bool clicked = mouse.leftButton.wasPressedThisFrame;
            Vector2 position = mouse.position.ReadValue();
            bool overUi = IsOverUi(position);
            Ray ray = view.ScreenPointToRay(position);
            // No hover while over UI, while placing, or during the finale. Buildings being removed
            // are never hovered.
            PhaseOneBuilding building = overUi || placing || finale.Active ? null : BuildingAt(ray);
            SetHoveredBuilding(building && !building.Removing ? building : null);
            // Without a click and outside placement mode there is nothing more to do. Placement
            // needs every frame to move the preview.
            if (!placing && !clicked) return;

            if (finale.Active)
            {
                // During the finale a map click aims the finale instead of selecting.
                if (clicked && !overUi) finale.Aim(ray);
                return;
            }

            if (placing)
            {
                UpdatePlacement(ray, overUi, clicked);
            }
            else if (!overUi)
            {
                SelectFromMap(ray, building);
            }
        }

        /// <summary>
        /// The mesh list is rebuilt only when the hovered building changes, not every frame.
        /// </summary>
        private void SetHoveredBuilding(PhaseOneBuilding building)
        {
            if (hoveredBuilding == building) return;
            hoveredBuilding = building;
            hoverMeshes.Clear();
            if (building) building.GetComponentsInChildren(hoverMeshes);
        }

        /// <summary>
        /// RenderMesh draws for a single frame, so outlines are reissued every LateUpdate. While
        /// choosing a target outside Hard mode, valid receivers are outlined in green in place of
        /// the hover outline.
        /// </summary>
        private void LateUpdate()
        {
            if (Selected && !Selected.Removing)
            {
                if (selectionOutline == null)
                {
                    selectionOutline = new MaterialPropertyBlock();
                    selectionOutline.SetColor("_OutlineColor",
                        new Color(1f, 0.72f, 0.23f));
                }
                DrawOutline(selectedMeshes, selectionOutline);
            }
            if (!CampaignDifficulty.Hard && choosingTarget && Selected && !Saving && !finale.Active)
            {
                DrawReceiverOutlines();
                return;
            }
            if (!hoveredBuilding || hoveredBuilding == Selected || hoveredBuilding.Removing)
                return;
            // A null property block leaves the outline color at the material's own default.
            DrawOutline(hoverMeshes, null);
        }

        /// <summary>
        /// Outlines every building the selection can link to, plus the dock it may bind to. The
        /// shared receiverMeshes list is refilled by each GetComponentsInChildren call.
        /// </summary>
        private void DrawReceiverOutlines()
        {
            if (receiverOutline == null)
            {
                receiverOutline = new MaterialPropertyBlock();
                receiverOutline.SetColor("_OutlineColor", new Color(0.42f, 1f, 0.34f));
            }
            foreach (PhaseOneBuilding building in buildings)
            {
                if (!Selected.CanLinkTo(building)) continue;
                building.GetComponentsInChildren(receiverMeshes);
                DrawOutline(receiverMeshes, receiverOutline);
            }
            Transform dock = AvailableDock();
            if (dock)
            {
                dock.GetComponentsInChildren(receiverMeshes);
                DrawOutline(receiverMeshes, receiverOutline);
            }
        }

        /// <summary>
        /// The outline material is created on first use from a shader under Resources and destroyed
        /// in OnDestroy. Missing, mesh-less, disabled or inactive filters are skipped. Every
        /// submesh is drawn on the object's own layer with the map camera.
        /// </summary>
        private void DrawOutline(List<MeshFilter> meshes, MaterialPropertyBlock properties)
        {
            if (!hoverOutline)
            {
                Shader shader = Resources.Load<Shader>("Building Hover Outline");
                hoverOutline = new Material(shader);
            }
            var parameters = new RenderParams(hoverOutline)
            {
                camera = view,
                matProps = properties,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false
            };
            foreach (MeshFilter meshFilter in meshes)
            {
                if (!meshFilter || !meshFilter.sharedMesh ||
                    !meshFilter.TryGetComponent(out MeshRenderer renderer) ||
                    !renderer.enabled || !meshFilter.gameObject.activeInHierarchy)
                    continue;
                Mesh mesh = meshFilter.sharedMesh;
                parameters.layer = meshFilter.gameObject.layer;
                for (int section = 0; section < mesh.subMeshCount; section++)
                    Graphics.RenderMesh(parameters, mesh, section,
                        meshFilter.transform.localToWorldMatrix);
            }
        }

        /// <summary>
        /// J and L turn the heading at 50° per second. Keys 1, 2 and 3 choose Low, Standard or
        /// High. The bracket keys step power by 0.1 per press. A space press goes through
        /// FireSelected for its messages. Holding space in manual mode calls Selected.Fire every
        /// further frame, but only on a Ready arc unless in Hard mode.
        /// </summary>
        private void UpdateManualControls()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || !CanOperateSelected()) return;
            float turn = (keyboard.lKey.isPressed ? 1f : 0f) -
                (keyboard.jKey.isPressed ? 1f : 0f);
            if (Mathf.Abs(turn) > 0f)
                TurnSelected(turn * 50f * Time.deltaTime);
            if (keyboard.digit1Key.wasPressedThisFrame) SetAngle(LaunchAngle.Low);
            else if (keyboard.digit2Key.wasPressedThisFrame) SetAngle(LaunchAngle.Standard);
            else if (keyboard.digit3Key.wasPressedThisFrame) SetAngle(LaunchAngle.High);
            float power = (keyboard.rightBracketKey.wasPressedThisFrame ? 0.1f : 0f) -
                (keyboard.leftBracketKey.wasPressedThisFrame ? 0.1f : 0f);
            if (Mathf.Abs(power) > 0f)
                SetSelectedPower(Selected.ActiveRoute.Power + power);
            if (keyboard.spaceKey.wasPressedThisFrame)
                FireSelected();
            else if (!AutomaticDispatch && keyboard.spaceKey.isPressed &&
                     (CampaignDifficulty.Hard ||
                      Selected.ActiveRoute.State == RouteState.Ready))
                Selected.Fire();
        }

        /// <summary>
        /// Precondition of every route-changing action. A true result guarantees Selected and its
        /// ActiveRoute exist, which later code relies on without null checks.
        /// </summary>
        private bool CanOperateSelected()
        {
            return !Saving && !placing && !choosingTarget && !finale.Active &&
                   Time.timeScale > 0f &&
                   Selected && Selected.ActiveRoute;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for kinds PrefabFor does not map.
        /// </summary>
        public int CostOf(BuildingKind kind) => PrefabFor(kind).Cost;

        /// <summary>
        /// Returns the first match in build order, including a building being demolished, or null.
        /// </summary>
        public PhaseOneBuilding FindBuilt(BuildingKind kind,
            ProductionCircuit circuit = ProductionCircuit.First)
        {
            foreach (PhaseOneBuilding building in buildings)
                if (building.Kind == kind && building.Circuit == circuit) return building;
            return null;
        }

        /// <summary>
        /// Only available from stage 3 and outside the finale. Any placement or target choice is
        /// cancelled before switching.
        /// </summary>
        public void TogglePlacementCircuit()
        {
            if (!PeakPhaseUnlocked || finale.Active) return;
            choosingTarget = false;
            FinishPlacement();
            PlacementCircuit = PlacementCircuit == ProductionCircuit.First
                ? ProductionCircuit.Second
                : ProductionCircuit.First;
            SetMessage(PlacementCircuit == ProductionCircuit.Second
                ? "Контур 2: постройте обе цепочки. Буровые и ретранслятор ведут к своим площадкам."
                : "Строительство в первом контуре.");
        }

        /// <summary>
        /// Checks the five chain kinds in a fixed order and returns the first missing one in the
        /// second circuit, or null when all exist. Solar panels are not part of the chain.
        /// </summary>
        public BuildingKind? NextSecondaryBuilding
        {
            get
            {
                foreach (BuildingKind kind in new[] { BuildingKind.Drill, BuildingKind.Processor,
                    BuildingKind.IceDrill, BuildingKind.Relay, BuildingKind.Electrolyzer })
                    if (!FindBuilt(kind, ProductionCircuit.Second)) return kind;
                return null;
            }
        }

        /// <summary>
        /// Finds the first second-circuit building whose link is unfinished. Drill must target
        /// processor, ice drill must target relay, relay must target electrolyzer. The processor
        /// needs an output target and the mineral sample recipe, and the electrolyzer needs an
        /// output target. Returns null when all are set.
        /// </summary>
        private PhaseOneBuilding SecondaryRouteToConfigure()
        {
            PhaseOneBuilding drill = FindBuilt(BuildingKind.Drill, ProductionCircuit.Second);
            PhaseOneBuilding processor = FindBuilt(BuildingKind.Processor, ProductionCircuit.Second);
            PhaseOneBuilding ice = FindBuilt(BuildingKind.IceDrill, ProductionCircuit.Second);
            PhaseOneBuilding relay = FindBuilt(BuildingKind.Relay, ProductionCircuit.Second);
            PhaseOneBuilding electrolyzer = FindBuilt(BuildingKind.Electrolyzer, ProductionCircuit.Second);
            if (drill && drill.Target != processor) return drill;
            if (ice && ice.Target != relay) return ice;
            if (relay && relay.Target != electrolyzer) return relay;
            if (processor && (!processor.Output.HasTarget ||
                              processor.Processor.Recipe != CargoType.MineralSample)) return processor;
            if (electrolyzer && !electrolyzer.Output.HasTarget) return electrolyzer;
            return null;
        }

        public string SecondaryActionLabel
        {
            get
            {
                switch (NextSecondaryBuilding)
                {
                    case BuildingKind.Drill: return "Поставить второго Крота";
                    case BuildingKind.Processor: return "Поставить второй Вулкан";
                    case BuildingKind.IceDrill: return "Поставить второй ледобур";
                    case BuildingKind.Relay: return "Поставить второй Рикошет";
                    case BuildingKind.Electrolyzer: return "Поставить второй Оксиген";
                    default: return SecondaryRouteToConfigure()
                        ? "Назначить приёмник" : "Посмотреть вторую цепочку";
                }
            }
        }

        /// <summary>
        /// Each call advances the second chain by one step. It switches to the second circuit, then
        /// places the next missing building. Failing that, it selects a route needing setup, puts a
        /// processor on samples, and starts target choosing. Otherwise it focuses the ship. Does
        /// nothing while any site is under construction.
        /// </summary>
        public void ContinueSecondaryChain()
        {
            if (!PeakPhaseUnlocked || finale.Active || Saving || SitesInProgress > 0) return;
            if (PlacementCircuit != ProductionCircuit.Second)
                TogglePlacementCircuit();
            BuildingKind? next = NextSecondaryBuilding;
            if (next.HasValue)
            {
                StartPlacement(next.Value);
                if (next.Value == BuildingKind.Drill)
                    view.GetComponent<PhaseOneCamera>().FocusAt(
                        grid.AvailableDrillCenter(), azimuth: -11f);
                return;
            }
            PhaseOneBuilding route = SecondaryRouteToConfigure();
            if (route)
            {
                CancelTool();
                Select(route);
                view.GetComponent<PhaseOneCamera>().FocusAt(route.transform.position,
                    azimuth: -11f);
                if (route.Processor && route.Processor.Recipe != CargoType.MineralSample)
                    route.Processor.ToggleRecipe();
                ChooseTarget();
                return;
            }
            view.GetComponent<PhaseOneCamera>().FocusAt(
                ship.transform.position, azimuth: -11f);
            SetMessage("Обе цепочки настроены. Доставляйте образцы и кислород до заполнения квоты справа.");
        }

        public void StartPlacement(BuildingKind kind)
        {
            // Ice drills, relays and electrolyzers are refused until stage 2.
            if (finale.Active || (!IcePhaseUnlocked &&
                kind is BuildingKind.IceDrill or BuildingKind.Relay or BuildingKind.Electrolyzer)) return;
            choosingTarget = false;
            Select(null);
            placing = PrefabFor(kind);
            placementPreview.Fit(kind);
            gridLines.SetActive(true);
            PlacementStarted?.Invoke(kind);
            // If an ice drill or relay already stands in the current circuit, placement ends at
            // once and the existing building is selected for routing instead. PlacementStarted has
            // already been raised at this point.
            if (kind is BuildingKind.IceDrill or BuildingKind.Relay)
            {
                PhaseOneBuilding production = FindBuilt(kind, PlacementCircuit);
                if (production is not null && !production.Removing)
                {
                    FinishPlacement();
                    Select(production);
                    SetMessage("Выберите угол или приёмник для этого маршрута.");
                    return;
                }
            }
            SetMessage(CampaignDifficulty.Hard
                ? "Выберите площадку. Esc — отмена."
                : kind == BuildingKind.Drill
                ? "Поставьте буровую на любую свободную оранжевую жилу. Esc — отмена."
                : kind == BuildingKind.IceDrill
                    ? "Поставьте ледобур на голубую залежь на дне кратера. Esc — отмена."
                    : kind == BuildingKind.Relay
                        ? "Поставьте ретранслятор на жёлтую площадку 1×1 на гребне. Esc — отмена."
                        : "Поставьте здание на свободные 2×2 клетки. Esc — отмена.");
        }

        /// <summary>
        /// Reports no hint in Hard mode or outside placement. The grid searches from an intent
        /// point: a processor aims at the circuit's drill or the tutorial deposit, an electrolyzer
        /// aims 16 units along +x from storage, and every other kind aims 8 units along −z.
        /// </summary>
        public bool TryGetPlacementHint(out Vector3 center, out float halfSize)
        {
            center = default;
            halfSize = 0f;
            if (CampaignDifficulty.Hard || PlacingKind is not BuildingKind kind)
                return false;

            Vector3 intent = kind switch
            {
                BuildingKind.Processor => FindBuilt(BuildingKind.Drill, PlacementCircuit)
                    ? FindBuilt(BuildingKind.Drill, PlacementCircuit).transform.position
                    : TutorialDeposit,
                BuildingKind.Electrolyzer => storage.transform.position + Vector3.right * 16f,
                _ => storage.transform.position + Vector3.back * 8f
            };
            if (!grid.TrySuggestCell(kind, PlacementCircuit, intent, out Vector2Int suggested))
                return false;
            center = grid.CenterOf(suggested, kind);
            halfSize = grid.PlacementHalfSize(kind);
            return true;
        }

        public void CancelTool()
        {
            // Returns without a message when no tool is active, so Escape on an idle map does
            // nothing.
            if (!placing && !choosingTarget) return;
            FinishPlacement();
            choosingTarget = false;
            SetMessage("Выберите здание на панели или на карте.");
        }

        /// <summary>
        /// Refused while saving, during the finale, with no selection, or when the building cannot
        /// choose a target. The prompt names the receiver that matches the kind and the processor
        /// recipe.
        /// </summary>
        public void ChooseTarget()
        {
            if (Saving || finale.Active || !Selected || !Selected.CanChooseTarget) return;
            choosingTarget = true;
            string question = Selected.Kind == BuildingKind.Drill
                ? "Щёлкните по готовому переработчику."
                : Selected.Kind == BuildingKind.IceDrill
                    ? "Щёлкните по готовому ретранслятору на гребне."
                : Selected.Kind == BuildingKind.Relay
                    ? "Щёлкните по готовому электролизёру."
                    : Selected.Kind == BuildingKind.Processor
                      && Selected.Processor.Recipe == CargoType.ConstructionBlock
                        ? "Чтобы отправить стройблоки на склад, щёлкните по базе «Орбита-ЦУП»."
                        : "Щёлкните по кораблю «Ковчег-7».";
            SetMessage(question + " Esc — отмена.");
        }

        public void ToggleAutomaticDispatch()
        {
            if (Saving || finale.Active)
                return;
            if (CampaignDifficulty.Hard)
                return;
            // The new mode is pushed to every existing building. ConfigureBuilding applies it to
            // buildings added later.
            AutomaticDispatch = !AutomaticDispatch;
            foreach (PhaseOneBuilding building in buildings)
                building.SetAutomaticDispatch(AutomaticDispatch);
            SetMessage(AutomaticDispatch
                ? "Автоотправка включена. Точные маршруты работают сами."
                : "Ручной режим. Нажмите пробел или «Выстрелить» у выбранной пушки.");
        }

        public void ToggleRecipe()
        {
            if (!Selected || !Selected.Processor)
                return;
            Selected.Processor.ToggleRecipe();
            // The route is shown again because the active output may change with the recipe.
            Selected.ShowRoute(true);
            SetMessage(Selected.Processor.Recipe == CargoType.ConstructionBlock
                ? "Стройблоки можно отправить на базу. Нажмите «Выбрать приёмник» и щёлкните по «Орбите-ЦУП»."
                : "Переработчик начнёт выпускать образцы со следующего цикла.");
        }

        public void SetAngle(LaunchAngle angle)
        {
            if (!Selected) return;
            Selected.SetAngle(angle);
            NotifyChanged();
        }

        public void ToggleStandby()
        {
            // Only buildings that draw power can go on standby. Power is recomputed so the freed
            // demand takes effect at once.
            if (!Selected || Selected.PowerDemand <= 0) return;
            Selected.ToggleStandby();
            RefreshPower();
            NotifyChanged();
        }

        private void UpdatePlacement(Ray ray, bool overUi, bool confirm)
        {
            BuildingKind kind = placing.Kind;
            // A ray that misses the grid, or a pointer over UI, hides the preview.
            if (overUi || !grid.TryProject(ray, kind, out Vector2Int cell, landscape))
            {
                placementPreview.gameObject.SetActive(false);
                return;
            }
            Vector3 position = grid.CenterOf(cell, kind);
            if (landscape)
            {
                Bounds terrain = landscape.bounds;
                // Only x and z are tested, by moving the point to the terrain bounds' own height,
                // so the build sector is a footprint check.
                if (!terrain.Contains(new Vector3(position.x, terrain.center.y, position.z)))
                {
                    placementPreview.gameObject.SetActive(false);
                    if (confirm) SetMessage("За флажками строить нельзя. Вернитесь в сектор 100 × 100 м.");
                    return;
                }
            }
            placementPreview.transform.position = position;
            placementPreview.gameObject.SetActive(true);
            // The first drill goes to the first circuit and any later drill to the second. The
            // legality check then refuses a drill whose pair is already ordered. For example, with
            // both drills ordered a third resolves to the second circuit and is illegal.
            ProductionCircuit circuit = kind == BuildingKind.Drill
                ? ordered.Contains((kind, ProductionCircuit.First))
                    ? ProductionCircuit.Second : ProductionCircuit.First
                : PlacementCircuit;
            bool legal = grid.CanPlace(cell, kind, circuit) &&
                         (kind != BuildingKind.Drill || !ordered.Contains((kind, circuit)));
            // CanAfford is checked first to keep the reserve, then TrySpend actually deducts the
            // cost.
            bool affordable = CanAfford(placing, circuit);
            placementPreview.ShowPlacementValidity(legal && affordable,
                validPlacement, invalidPlacement);
            if (!confirm) return;
            if (!legal)
            {
                SetMessage("Здесь строить нельзя. Проверьте границы, занятые клетки и месторождение.");
                return;
            }
            if (!affordable || !storage.TrySpend(placing.Cost))
            {
                SetMessage("Не хватает свободных стройблоков. Запас на основные здания зарезервирован.");
                return;
            }
            // Cells and the ordered pair are claimed at order time, so later placements and
            // reserve math already treat the site as built.
            grid.Occupy(cell, kind);
            ordered.Add((kind, circuit));
            ConstructionSite site = Instantiate(hologramPrefab, position, Quaternion.identity, transform);
            site.Begin(placing, circuit, cell);
            site.Completed += CompleteConstruction;
            constructionQueue.Enqueue(site);
            SitesInProgress++;
            FinishPlacement();
            SetMessage("Стройплощадка принята. Командный модуль отправляет блоки.");
        }

        /// <summary>
        /// The stock must cover this building plus every required building not yet ordered,
        /// excluding the one being placed. For example, in stage 1 with nothing ordered, a drill
        /// needs drill + processor cost, and a solar panel needs panel + drill + processor cost.
        /// Stage 2 adds the first-circuit ice chain, and stage 3 adds the whole second circuit.
        /// </summary>
        private bool CanAfford(PhaseOneBuilding template, ProductionCircuit placementCircuit)
        {
            int reserved = ReservedCost(drillPrefab, template, placementCircuit, ProductionCircuit.First) +
                ReservedCost(processorPrefab, template, placementCircuit, ProductionCircuit.First);
            if (IcePhaseUnlocked)
                reserved += ReservedIceCost(template, placementCircuit, ProductionCircuit.First);
            if (PeakPhaseUnlocked)
                reserved += ReservedCost(drillPrefab, template, placementCircuit, ProductionCircuit.Second) +
                    ReservedCost(processorPrefab, template, placementCircuit, ProductionCircuit.Second) +
                    ReservedIceCost(template, placementCircuit, ProductionCircuit.Second);
            return storage.Blocks >= template.Cost + reserved;
        }

        private int ReservedIceCost(PhaseOneBuilding template, ProductionCircuit placementCircuit,
            ProductionCircuit circuit)
        {
            return ReservedCost(iceDrillPrefab, template, placementCircuit, circuit) +
                ReservedCost(relayPrefab, template, placementCircuit, circuit) +
                ReservedCost(electrolyzerPrefab, template, placementCircuit, circuit);
        }

        /// <summary>
        /// Reserves nothing when the required building is the one being placed in this circuit, or
        /// when its pair is already ordered.
        /// </summary>
        private int ReservedCost(PhaseOneBuilding required, PhaseOneBuilding template,
            ProductionCircuit placementCircuit, ProductionCircuit circuit)
        {
            if ((required == template && circuit == placementCircuit) ||
                ordered.Contains((required.Kind, circuit))) return 0;
            return required.Cost;
        }

        private void FinishPlacement()
        {
            placing = null;
            gridLines.SetActive(false);
            placementPreview.gameObject.SetActive(false);
        }

        /// <summary>
        /// Serves sites first-in first-out, one dispatch per 0.45 s. Ice drill sites use the High
        /// angle, and the angle is reselected only when it differs. A site leaves the queue once
        /// all its blocks are sent, but it still counts in SitesInProgress until it completes.
        /// </summary>
        private void DispatchConstruction()
        {
            if (Time.time < nextConstructionShot ||
                !constructionQueue.TryPeek(out ConstructionSite site)) return;
            LaunchAngle angle = site.Template.Kind == BuildingKind.IceDrill
                ? LaunchAngle.High
                : LaunchAngle.Standard;
            if (constructionLauncher.Angle != angle)
                constructionLauncher.SelectAngle(angle);
            if (site.TryDispatch(constructionLauncher))
            {
                nextConstructionShot = Time.time + ConstructionInterval;
                if (site.AllBlocksDispatched) constructionQueue.Dequeue();
            }
        }

        /// <summary>
        /// The building replaces its hologram at the same position. OnShipment(0) rechecks stages,
        /// because a second processor can be the last condition for stage 2. The generic message is
        /// skipped if a stage opened, so the stage message is kept.
        /// </summary>
        private void CompleteConstruction(ConstructionSite site)
        {
            PhaseOneBuilding building = Instantiate(site.Template, site.transform.position,
                Quaternion.identity, transform);
            ConfigureBuilding(building, site.Circuit, site.Cell);
            buildings.Add(building);
            MissionAudio.Play(AudioCue.Build, building.transform.position);
            SitesInProgress--;
            Destroy(site.gameObject);
            RefreshPower();
            int previousStage = Stage;
            OnShipment(0);
            if (Stage == previousStage && !placing && !choosingTarget && !finale.Active)
                SetMessage("Здание готово. Выберите его на карте для настройки.");
        }

        /// <summary>
        /// Shared by construction and restore. Processors also get terrain on their separate block
        /// output route.
        /// </summary>
        private void ConfigureBuilding(PhaseOneBuilding building,
            ProductionCircuit circuit, Vector2Int cell)
        {
            building.Configure(circuit, traffic, cell);
            if (building.Kind == BuildingKind.SolarPanel)
                building.TrackSun(sun);
            building.SetAutomaticDispatch(AutomaticDispatch);
            if (building.Output) building.Output.SetTerrain(routeTerrain);
            if (building.Kind == BuildingKind.Processor)
                building.Processor.BlockOutput.SetTerrain(routeTerrain);
        }

        private void SetExportRoute(BallisticRoute route, Transform primary,
            SecondaryShipIntake secondary)
        {
            // A second-circuit intake is used when given. Otherwise the primary transform is the
            // destination and the ship itself is the intake.
            MonoBehaviour intake = secondary ? secondary : ship;
            route.SetDestination(secondary ? secondary.transform : primary, intake);
        }

        /// <summary>
        /// Called when the finale departs. It clears the destinations of every processor and
        /// electrolyzer output, so no export flies to the leaving ship.
        /// </summary>
        private void CloseExportRoutes()
        {
            foreach (PhaseOneBuilding building in buildings)
                if (building.Kind == BuildingKind.Processor ||
                    building.Kind == BuildingKind.Electrolyzer)
                    building.Output.SetDestination(null, null);
        }

        /// <summary>
        /// Acts only once launched. Every building is switched to automatic dispatch without
        /// changing the AutomaticDispatch flag, and power is recomputed, which allows production
        /// again.
        /// </summary>
        private void ResumeFactoryAfterLaunch()
        {
            if (finale.State != FinaleState.Launched) return;
            foreach (PhaseOneBuilding building in buildings)
                building.SetAutomaticDispatch(true);
            RefreshPower();
        }

        /// <summary>
        /// Uses the nearest collider of any kind, so terrain in front of a building blocks
        /// selection.
        /// </summary>
        private static PhaseOneBuilding BuildingAt(Ray ray)
        {
            return Physics.Raycast(ray, out RaycastHit hit) ?
                hit.collider.GetComponentInParent<PhaseOneBuilding>() : null;
        }

        private void SelectFromMap(Ray ray, PhaseOneBuilding building)
        {
            if (choosingTarget)
            {
                // A clicked building is tried as a link first, then the dock under the ray. On
                // failure the controller stays in target-choosing mode.
                if ((building && Selected.TryLinkTo(building)) || TrySelectDock(ray))
                {
                    choosingTarget = false;
                    SetMessage(CampaignDifficulty.Hard
                        ? "Приёмник выбран. Управление наведением вручную."
                        : Selected.ActiveRoute.State == RouteState.Ready
                            ? "Приёмник выбран. При автоотправке готовый груз полетит сам."
                            : "Приёмник выбран. Настройте азимут, наклон и мощность до бирюзовой дуги.");
                }
                else
                {
                    SetMessage("Выберите совместимый приёмник этого маршрута.");
                }
            }
            else
            {
                Select(building);
                SetMessage(building
                    ? "J/L — поворот   ·   1/2/3 — угол   ·   [ / ] — мощность   ·   пробел — пуск"
                    : "Щёлкните по зданию для настройки пушки.");
            }
        }

        /// <summary>
        /// The ray must pass through the dock's bounds box. Storage binds the active route with aim
        /// assist, and the ship binds the building's export output.
        /// </summary>
        private bool TrySelectDock(Ray ray)
        {
            Transform dock = AvailableDock();
            if (!dock || !DockBounds(dock).IntersectRay(ray))
                return false;
            if (dock == storage.transform)
            {
                BindStorage(Selected.ActiveRoute, true);
                return true;
            }
            return BindShipDock(Selected);
        }

        /// <summary>
        /// A processor on the block recipe targets storage. Other processors and electrolyzers
        /// target the ship unless it is sealed. Every other case has no dock.
        /// </summary>
        private Transform AvailableDock()
        {
            if (Selected.Kind == BuildingKind.Processor &&
                Selected.Processor.Recipe == CargoType.ConstructionBlock)
                return storage.transform;
            bool samples = !ship.Sealed && Selected.Kind is BuildingKind.Processor or BuildingKind.Electrolyzer;
            return samples ? ship.transform : null;
        }

        private void BindStorage(BallisticRoute route, bool aim)
        {
            route.SetDestination(storageIntake, storage);
            if (!CampaignDifficulty.Hard && aim && route.State != RouteState.Ready) route.AssistAim();
        }

        /// <summary>
        /// The box is 7×6×7 centered 2.5 units up, all scaled by the dock's x scale. Scale 2 gives
        /// 14×12×14 centered 5 up.
        /// </summary>
        private static Bounds DockBounds(Transform dock)
        {
            float scale = dock.lossyScale.x;
            return new Bounds(dock.position + Vector3.up * (2.5f * scale),
                new Vector3(7f, 6f, 7f) * scale);
        }

        /// <summary>
        /// Electrolyzers use the oxygen intake and others the sample intake. Second-circuit
        /// buildings use the matching secondary intake object. Fails only when the ship is sealed.
        /// </summary>
        private bool BindShipDock(PhaseOneBuilding building, bool assist = true)
        {
            if (ship.Sealed) return false;
            bool electrolyzer = building.Kind == BuildingKind.Electrolyzer;
            bool secondary = building.Circuit == ProductionCircuit.Second;
            SecondaryShipIntake intake = electrolyzer
                ? secondaryOxygenIntake : secondarySampleIntake;
            SetExportRoute(building.Output,
                electrolyzer ? oxygenIntake : shipIntake, secondary ? intake : null);
            if (assist && !CampaignDifficulty.Hard) building.Output.AssistAim();
            return true;
        }

        private void Select(PhaseOneBuilding building)
        {
            // The previous route preview is hidden before switching, so only the selection shows
            // its arc.
            if (Selected) Selected.ShowRoute(false);
            Selected = building;
            selectedMeshes.Clear();
            if (Selected)
            {
                Selected.GetComponentsInChildren(selectedMeshes);
                Selected.ShowRoute(true);
            }
        }

        /// <summary>
        /// Supply is the base plus each panel's output. Demand sums every non-panel building that
        /// is not on standby and not being removed. Power is all-or-nothing: each building gets
        /// power only if supply ≥ demand, no save is running, and the finale is inactive or
        /// launched. For example, supply 10 against demand 11 stops every building.
        /// </summary>
        private void RefreshPower()
        {
            PowerSupply = BasePower;
            PowerDemand = 0;
            foreach (PhaseOneBuilding building in buildings)
            {
                if (building.Kind == BuildingKind.SolarPanel)
                    PowerSupply += SolarGeneration(building);
                else if (!building.Standby && !building.Removing)
                    PowerDemand += building.PowerDemand;
            }
            bool productionAllowed = !finale.Active || finale.State == FinaleState.Launched;
            foreach (PhaseOneBuilding building in buildings)
                building.SetGridPower(!Saving && productionAllowed
                    && PowerSupply >= PowerDemand);
        }

        private int SolarGeneration(PhaseOneBuilding panel)
        {
            // Casts from the panel toward the sun, opposite the light's forward. Any shadow-caster
            // hit gives 2, otherwise 5. The ridge and landscape are not tested.
            var sunlight = new Ray(panel.ReceiverPoint.position, -sun.transform.forward);
            foreach (Collider caster in shadowCasters)
                if (caster.Raycast(sunlight, out _, Mathf.Infinity))
                    return ShadedSolarPower;
            return SolarPower;
        }

        private bool IsOverUi(Vector2 position)
        {
            EventSystem system = EventSystem.current;
            if (!system) return false;
            pointer ??= new PointerEventData(system);
            pointer.position = position;
            // Any raycast hit counts, including UI elements that are not interactive but are
            // raycast targets.
            system.RaycastAll(pointer, pointerHits);
            return pointerHits.Count > 0;
        }

        private PhaseOneBuilding PrefabFor(BuildingKind kind)
        {
            return kind switch
            {
                BuildingKind.Drill => drillPrefab,
                BuildingKind.Processor => processorPrefab,
                BuildingKind.SolarPanel => solarPrefab,
                BuildingKind.IceDrill => iceDrillPrefab,
                BuildingKind.Relay => relayPrefab,
                BuildingKind.Electrolyzer => electrolyzerPrefab,
                _ => throw new ArgumentOutOfRangeException(nameof(kind))
            };
        }

        private void SetMessage(string message)
        {
            // Every message change raises Changed, so the UI repaints.
            Message = message;
            NotifyChanged();
        }

        /// <summary>
        /// Block stock and the first produced block feed stage 1 progress.
        /// </summary>
        private void OnStorageChanged() => OnShipment(0);

        public void TestSelectedRoute()
        {
            if (CampaignDifficulty.Hard || !CanOperateSelected())
                return;
            // The arc is auto-aimed before the test shot, so the test uses the assisted heading
            // and power.
            Selected.ActiveRoute.AssistAim();
            SetMessage(Selected.ActiveRoute.TryTestShot()
                ? "Тестовый контейнер в пути. Зачёт и запасы не изменятся."
                : "Выберите достижимый приёмник перед тестовым выстрелом.");
        }

        public void TurnSelected(float degrees)
        {
            if (!CanOperateSelected()) return;
            BallisticRoute route = Selected.ActiveRoute;
            route.SetHeading(route.Heading + degrees);
            NotifyChanged();
        }

        public void SetSelectedPower(float power)
        {
            if (!CanOperateSelected()) return;
            Selected.ActiveRoute.SetPower(power);
            NotifyChanged();
        }

        public void FireSelected()
        {
            if (!CanOperateSelected()) return;
            // Read before firing, so the message matches the arc the cargo left on. When firing
            // fails, only power trouble or an empty buffer produce a message.
            bool targeted = Selected.ActiveRoute.State == RouteState.Ready;
            if (Selected.Fire())
                SetMessage(CampaignDifficulty.Hard ? "Груз отправлен."
                    : targeted ? "Груз отправлен."
                    : "Груз летит мимо. После падения он вернётся в буфер.");
            else if (!Selected.ProductionEnabled)
                SetMessage("Проверьте питание и состояние здания.");
            else if (Selected.ReadyCargo == 0)
                SetMessage("В буфере пока нет готовых грузов.");
        }

        public void DemolishSelected()
        {
            // The building is deselected, marked Removing, and unlinked from anything targeting
            // it. Power is recomputed without its demand. The coroutine finishes the removal.
            if (Saving || finale.Active || !Selected || Selected.Removing) return;
            PhaseOneBuilding building = Selected;
            Select(null);
            choosingTarget = false;
            building.Removing = true;
            pendingRemoval++;
            foreach (PhaseOneBuilding other in buildings)
                if (other.Target == building) other.Disconnect();
            RefreshPower();
            SetMessage("Дождитесь грузов в пути. Затем здание будет разобрано.");
            StartCoroutine(Demolish(building));
        }

        private System.Collections.IEnumerator Demolish(PhaseOneBuilding building)
        {
            while (traffic.HasTrafficAt(building.transform)) yield return null;
            buildings.Remove(building);
            grid.Release(building.Cell, building.Kind);
            // The pair is dropped only when no other building of the same kind and circuit
            // remains, so a duplicate keeps its reservation.
            if (buildings.Find(other => other.Kind == building.Kind &&
                    other.Circuit == building.Circuit) == null)
                ordered.Remove((building.Kind, building.Circuit));
            // The full cost is refunded.
            storage.AddBlocks(building.Cost);
            Destroy(building.gameObject);
            pendingRemoval--;
            RefreshPower();
            SetMessage("Площадка свободна. Стройблоки возвращены на склад.");
        }

        public void SaveCampaign(Action<bool> complete)
        {
            // A second call while saving is ignored, and its callback is never invoked.
            if (Saving) return;
            Saving = true;
            CancelTool();
            // With Saving set, RefreshPower cuts grid power, so production halts while the save
            // waits.
            RefreshPower();
            NotifyChanged();
            StartCoroutine(SaveWhenSettled(complete));
        }

        private System.Collections.IEnumerator SaveWhenSettled(Action<bool> complete)
        {
            // Polls each frame until no cargo is in flight, no site is building, no demolition is
            // pending, and the finale is idle.
            while (traffic.InFlight > 0 || SitesInProgress > 0 ||
                   pendingRemoval > 0 || finale.Busy)
                yield return null;
            bool saved;
            try
            {
                CampaignSaveStore.Write(CaptureCampaign());
                saved = true;
            }
            catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
            {
                Debug.LogError(failure.Message, this);
                saved = false;
            }
            Saving = false;
            RefreshPower();
            NotifyChanged();
            complete?.Invoke(saved);
        }

        private CampaignSave CaptureCampaign()
        {
            var record = new CampaignSave
            {
                hardMode = CampaignDifficulty.Hard,
                stage = Stage,
                automaticDispatch = AutomaticDispatch,
                blocks = Blocks, producedBlock = ProducedBlock,
                regolithDelivered = HasRegolithDelivery,
                samples = Samples, oxygen = Oxygen,
                secondarySamples = ship.SecondarySamplesDelivered,
                secondaryOxygen = ship.SecondaryOxygenDelivered,
                collisions = Collisions,
                iceSampleBaseline = iceSampleBaseline,
                peakSampleBaseline = peakSampleBaseline,
                peakOxygenBaseline = peakOxygenBaseline,
                tutorialDismissed = TutorialDismissed,
                finale = finale.State, finalePower = finale.Power,
                buildings = new BuildingSave[buildings.Count]
            };
            for (int i = 0; i < buildings.Count; i++)
                record.buildings[i] = buildings[i].Capture(buildings.IndexOf(buildings[i].Target));
            return record;
        }

        private void RestoreCampaign(CampaignSave saved)
        {
            CampaignDifficulty.Hard = saved.hardMode;
            LoadedCampaign = true;
            // Older saves lack the delivery flag, so any delivered sample or produced block
            // implies regolith was delivered.
            HasRegolithDelivery = saved.regolithDelivered ||
                saved.samples > 0 || saved.producedBlock;
            // Saves older than version 4 always restore automatic dispatch, except in Hard mode.
            AutomaticDispatch = !saved.hardMode && (saved.version < 4 || saved.automaticDispatch);
            Stage = saved.stage;
            iceSampleBaseline = saved.iceSampleBaseline;
            peakSampleBaseline = saved.peakSampleBaseline;
            peakOxygenBaseline = saved.peakOxygenBaseline;
            TutorialDismissed = saved.hardMode || saved.tutorialDismissed;
            storage.Restore(saved.blocks, saved.producedBlock);
            ship.Restore(saved.samples, saved.oxygen,
                saved.secondarySamples, saved.secondaryOxygen);
            // Collision checking runs only from stage 3, matching OnShipment.
            traffic.CheckCollisions = PeakPhaseUnlocked;
            traffic.RestoreCollisions(saved.collisions);
            // Buildings are created in saved order, so indexes match the stored targets. Their
            // cells and ordered pairs are claimed the same way as at construction.
            foreach (BuildingSave record in saved.buildings)
            {
                PhaseOneBuilding building = Instantiate(PrefabFor(record.kind),
                    grid.CenterOf(record.cell, record.kind),
                    Quaternion.identity, transform);
                ConfigureBuilding(building, record.circuit, record.cell);
                // Saves before version 3 have no separate block angle, so it copies the main
                // angle.
                if (saved.version < 3) record.blockAngle = record.angle;
                building.Restore(record);
                buildings.Add(building);
                grid.Occupy(record.cell, record.kind);
                ordered.Add((record.kind, record.circuit));
            }
            // Links are made in a second pass because a target can appear later in the list than
            // its source.
            for (int i = 0; i < saved.buildings.Length; i++)
            {
                BuildingSave record = saved.buildings[i];
                PhaseOneBuilding building = buildings[i];
                if (record.target >= 0 && record.target < buildings.Count)
                    building.TryLinkTo(buildings[record.target], false);
                // Version 1 saves have no binding flags, so every processor and electrolyzer is
                // bound to the ship and every block output to storage. Aim assist on the storage
                // binding applies only before version 5.
                bool bound = record.exportBound ||
                    (saved.version == 1 && building.Kind is BuildingKind.Processor or BuildingKind.Electrolyzer);
                if (bound) BindShipDock(building, false);
                if (building.Processor &&
                    (record.blockBound || saved.version == 1))
                    BindStorage(building.Processor.BlockOutput, saved.version < 5);
                // Saves before version 3 get their power rebuilt. Version 1 saves also get their
                // heading snapped to the target.
                if (saved.version < 3)
                {
                    RestoreLegacyAim(building.Output, saved.version == 1);
                    if (building.Processor)
                        RestoreLegacyAim(building.Processor.BlockOutput,
                            saved.version == 1);
                }
            }
            finale.RestorePower(saved.finalePower);
            finale.Restore(saved.finale);
            RefreshPower();
            OnShipment(0);
            SetMessage(finale.State switch
            {
                FinaleState.Armed => "Квота выполнена. Начните предстартовую проверку кнопкой справа.",
                FinaleState.Ready => "Фиксатор сбит. Нажмите «Запустить ракету» справа.",
                FinaleState.Launched => "Миссия выполнена. Ракета стартовала.",
                _ => "Прогресс миссии восстановлен."
            });
        }

        private static void RestoreLegacyAim(BallisticRoute route, bool restoreHeading)
        {
            // Routes without a target are left unchanged.
            if (!route || !route.HasTarget) return;
            if (restoreHeading) route.SetHeading(route.TargetHeading);
            route.RestoreLegacyPower();
        }

        private void OnRegolithDelivered() => HasRegolithDelivery = true;

        /// <summary>
        /// At most one stage change per call. Stage 1→2 needs 4 samples, a produced block and two
        /// processors, records the sample baseline and grants 12 blocks. Stage 2→3 needs 6 samples
        /// since that baseline and 6 oxygen in total, records both peak baselines, enables
        /// collisions and grants 23 blocks. Completion ends every tool, focuses between ship and
        /// storage, and unlocks the finale once.
        /// </summary>
        private void OnShipment(int count)
        {
            if (!IcePhaseUnlocked && Samples >= SampleQuota && ProducedBlock &&
                BuiltCount(BuildingKind.Processor) >= 2)
            {
                iceSampleBaseline = Samples;
                Stage = 2;
                storage.AddBlocks(IcePhaseSupply);
                SetMessage($"Фаза 2 открыта. Штаб получил {IcePhaseSupply} блоков. Ледяной кратер находится к северу.");
                // SetMessage has already raised Changed, so the early return skips nothing the UI
                // needs.
                return;
            }
            else if (!PeakPhaseUnlocked && IcePhaseUnlocked &&
                     IcePhaseSamples >= IcePhaseQuota && Oxygen >= IcePhaseQuota)
            {
                peakSampleBaseline = Samples;
                peakOxygenBaseline = Oxygen;
                Stage = 3;
                traffic.CheckCollisions = true;
                storage.AddBlocks(PeakPhaseSupply);
                SetMessage($"Фаза 3: +{PeakPhaseSupply} блока. Нажмите оранжевую кнопку в задании справа, чтобы построить вторую цепочку. Цель: {PeakSampleQuota} образцов и {PeakOxygenQuota} кислорода.");
                return;
            }
            else if (Completed && !finale.Active)
            {
                FinishPlacement();
                choosingTarget = false;
                Select(null);
                view.GetComponent<PhaseOneCamera>().FocusAt(
                    (ship.transform.position + storage.transform.position) * 0.5f,
                    azimuth: -11f);
                finale.Unlock();
                RefreshPower();
            }
            NotifyChanged();
        }

        private void OnCargoReturned()
        {
            // The notice is suppressed while another mode's message is showing.
            if (!placing && !choosingTarget && !finale.Active && !Saving)
                SetMessage("Груз вернулся в буфер отправителя.");
        }

        private void OnCollision()
        {
            // During placement or target choice the current prompt is kept, and only a repaint is
            // raised.
            if (placing || choosingTarget) NotifyChanged();
            else SetMessage("Столкновение: два груза потеряны. Разведите пересекающиеся маршруты по высоте.");
        }

        private void NotifyChanged() => Changed?.Invoke();
    }
}
