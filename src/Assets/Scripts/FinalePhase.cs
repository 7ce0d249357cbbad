using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    internal sealed class CargoFlight
    {
        private readonly BallisticTrajectory trajectory;
        private readonly CargoType cargo;
        private readonly Transform visual;
        private readonly ICargoReceiver receiver;
        private readonly MonoBehaviour destination;
        private readonly Transform receivePoint;
        private readonly Vector3 visualLaunchOffset;
        private const float GroundRecoveryTime = 1.2f;
        private readonly float captureTime;
        private readonly float fallTime;
        private readonly Vector3? landingPoint;
        private readonly ICargoReturnBuffer source;
        private bool playedImpact;
        private float captureElapsed;
        private float elapsed;
        private float previousTime;
        public CargoFlight(BallisticTrajectory trajectory, CargoType cargo, Transform visual, ICargoReceiver receiver,
            MonoBehaviour destination, Transform launchPoint = null, Transform receivePoint = null,
            LaunchAngle angle = LaunchAngle.Standard, ICargoReturnBuffer source = null,
            Vector3? landingPoint = null)
        {
            this.trajectory = trajectory; this.cargo = cargo; this.visual = visual;
            this.receiver = receiver; this.destination = destination;
            this.receivePoint = receivePoint;
            this.source = source; this.landingPoint = landingPoint;
            if (landingPoint != null)
            {
                fallTime = BallisticTrajectory.FallTime(
                    trajectory.PositionAt(trajectory.Duration).y - landingPoint.Value.y);
                captureTime = fallTime + GroundRecoveryTime;
            }
            else if (receivePoint && receivePoint.GetComponentInChildren<ICargoArrivalFeedback>() != null)
            {
                float captureScale = cargo == CargoType.Regolith || cargo == CargoType.ConstructionBlock
                    ? 2.5f : cargo == CargoType.Oxygen ? 1f : 1.5f;
                captureTime = Mathf.Clamp(trajectory.ImpactSpeed * captureScale * 0.017f, 0.08f, 0.42f);
            }
            MissionAudio.Play(AudioCue.Shot, trajectory.PositionAt(0f));
            if (launchPoint)
            {
                ICargoLaunchFeedback feedback =
                    launchPoint.GetComponentInChildren<ICargoLaunchFeedback>();
                if (feedback != null)
                {
                    Vector3 muzzle = feedback.PlayShot(trajectory.InitialVelocity, angle);
                    visualLaunchOffset = muzzle - trajectory.PositionAt(0f);
                    visual.position = muzzle;
                }
            }
        }

        public bool Involves(Transform building) =>
            (visual && visual.IsChildOf(building)) || (receivePoint && receivePoint.IsChildOf(building));

        public float StepDuration => elapsed - previousTime;
        public bool Arrived => elapsed >= trajectory.Duration;
        public bool ReadyToDeliver => Arrived && captureElapsed >= captureTime;
        internal bool IsRegolith => cargo == CargoType.Regolith;
        public bool IsRelayTransfer => cargo == CargoType.Ice && source is IceHandler;
        public bool Lost { get; private set; }
        public Vector3 PositionDuringStep(float time) => trajectory.PositionAt(previousTime + time);

        public void Advance(float deltaTime)
        {
            if (!visual) { Lost = true; return; }
            previousTime = elapsed;
            if (Arrived)
            {
                captureElapsed += deltaTime;
                if (landingPoint is Vector3 ground) { AdvanceLanding(ground); return; }
                if (receivePoint && captureTime > 0f)
                {
                    float time = Mathf.Clamp01(captureElapsed / captureTime);
                    float ease = time * (2f - time);
                    Vector3 target = receivePoint.position - Vector3.up * 0.28f;
                    Vector3 impact = trajectory.PositionAt(trajectory.Duration);
                    visual.position = Vector3.Lerp(impact, target, ease);
                }
                return;
            }
            elapsed = Mathf.Min(elapsed + deltaTime, trajectory.Duration);
            float launchBlend = 1f - Mathf.Clamp01(elapsed / Mathf.Min(0.18f, trajectory.Duration));
            visual.position = trajectory.PositionAt(elapsed) + visualLaunchOffset * (launchBlend * launchBlend);
        }

        private void AdvanceLanding(Vector3 ground)
        {
            if (captureElapsed < fallTime)
            {
                float fall = captureElapsed / fallTime;
                Vector3 impact = trajectory.PositionAt(trajectory.Duration);
                visual.position = Vector3.Lerp(impact, ground, fall * fall);
                return;
            }

            if (!playedImpact)
            {
                playedImpact = true;
                visual.position = ground;
                visual.rotation *= Quaternion.Euler(9f, 0f, 23f);
                MissionAudio.Play(AudioCue.Miss, ground);
            }
        }

        public bool ReturnToBuffer()
        {
            if (source == null) return false;
            source.ReturnCargo(cargo);
            return true;
        }

        public void Crash()
        {
            Lost = true;
            UnityEngine.Object.Destroy(visual.gameObject);
        }

        public bool Deliver()
        {
            bool delivered = destination && receiver.TryReceive(cargo);
            UnityEngine.Object.Destroy(visual.gameObject);
            if (delivered && receivePoint)
            {
                receivePoint.GetComponentInChildren<ICargoArrivalFeedback>()?.PlayArrival();
                MissionAudio.Play(AudioCue.Arrival, receivePoint.position);
            }
            return delivered;
        }
    }

    public sealed class CargoShip : MonoBehaviour, ICargoReceiver
    {
        public int SamplesDelivered { get; private set; }
        public int OxygenDelivered { get; private set; }
        public int SecondarySamplesDelivered { get; private set; }
        public int SecondaryOxygenDelivered { get; private set; }
        public bool Sealed { get; private set; }
        public event Action<int> SamplesChanged;
        public event Action<int> OxygenChanged;

        public void Restore(int samples, int oxygen, int secondarySamples, int secondaryOxygen)
        {
            SamplesDelivered = samples;
            OxygenDelivered = oxygen;
            SecondarySamplesDelivered = secondarySamples;
            SecondaryOxygenDelivered = secondaryOxygen;
        }

        public void Seal() => Sealed = true;

        public bool TryReceive(CargoType cargo)
            => TryReceive(cargo, ProductionCircuit.First);

        public bool TryReceive(CargoType cargo, ProductionCircuit circuit)
        {
            if (Sealed) return false;
            switch (cargo)
            {
                case CargoType.MineralSample: if (circuit == ProductionCircuit.Second) SecondarySamplesDelivered++;
                    SamplesDelivered++; SamplesChanged?.Invoke(SamplesDelivered); return true;
                case CargoType.Oxygen: if (circuit == ProductionCircuit.Second) SecondaryOxygenDelivered++;
                    OxygenDelivered++; OxygenChanged?.Invoke(OxygenDelivered); return true;
                default: return false;
            }
        }
    }

    /// <summary>Keeps non-colliding ballistic cargo airborne while checking pairwise trajectories.</summary>
    public sealed class CargoTraffic : MonoBehaviour
    {
        [SerializeField, Min(.1f)] private float contactDistance = .7f;
        [SerializeField] private GameObject crashMarker;
        private readonly List<CargoFlight> flights = new();
        public bool CheckCollisions { get; set; }
        public int Collisions { get; private set; }
        public int InFlight => flights.Count;
        public void RestoreCollisions(int count) => Collisions = count;
        public bool HasTrafficAt(Transform building)
            => flights.Exists(flight => flight.Involves(building));
        public event Action Collided;
        public event Action CargoReturned;
        internal event Action IceRelayed;
        internal event Action RegolithDelivered;

        internal float DepartureInterval(Vector3 velocity)
        {
            Vector2 flat = new(velocity.x, velocity.z);
            return (contactDistance + .15f) / Mathf.Max(.1f, flat.magnitude);
        }

        internal void Track(CargoFlight flight) => flights.Add(flight);

        private void LateUpdate()
        {
            if (Time.timeScale == 0f) return;
            foreach (CargoFlight flight in flights) flight.Advance(Time.deltaTime);
            if (CheckCollisions) CheckForCrashes();
            for (int i = flights.Count - 1; i >= 0; i--)
            {
                CargoFlight flight = flights[i];
                if (!flight.Lost && !flight.ReadyToDeliver) continue;
                flights.RemoveAt(i);
                if (flight.Lost) continue;
                if (flight.Deliver())
                {
                    if (flight.IsRelayTransfer) IceRelayed?.Invoke();
                    else if (flight.IsRegolith) RegolithDelivered?.Invoke();
                }
                else if (flight.ReturnToBuffer())
                    CargoReturned?.Invoke();
            }
        }

        private void CheckForCrashes()
        {
            float contactSquared = contactDistance * contactDistance;
            for (int first = 0; first < flights.Count - 1; first++)
            {
                CargoFlight a = flights[first];
                if (a.Lost || a.StepDuration <= 0f) continue;
                for (int onward = first + 1; onward < flights.Count; onward++)
                {
                    CargoFlight b = flights[onward];
                    if (b.Lost || b.StepDuration <= 0f) continue;
                    if (!TryFindContact(a, b, contactSquared, out Vector3 crash)) continue;

                    a.Crash();
                    b.Crash();
                    Collisions++;
                    MissionAudio.Play(AudioCue.Crash, crash);
                    if (crashMarker)
                        UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(
                            crashMarker, crash, Quaternion.identity), .65f);
                    Collided?.Invoke();
                    break;
                }
            }
        }

        private static bool TryFindContact(CargoFlight first, CargoFlight second,
            float contactSquared, out Vector3 point)
        {
            float shortestStep = Mathf.Min(first.StepDuration, second.StepDuration);
            Vector3 start = first.PositionDuringStep(0f) - second.PositionDuringStep(0f);
            Vector3 end = first.PositionDuringStep(shortestStep) -
                          second.PositionDuringStep(shortestStep);
            Vector3 relative = end - start;
            float speed = relative.sqrMagnitude;
            float approach = speed > 0f
                ? Mathf.Clamp01(-Vector3.Dot(start, relative) / speed) : 0f;
            Vector3 closest = start + relative * approach;
            if (closest.sqrMagnitude > contactSquared) { point = default; return false; }

            float time = approach * shortestStep;
            point = (first.PositionDuringStep(time) + second.PositionDuringStep(time)) * .5f;
            return true;
        }
    }

    public sealed class BlockStorage : MonoBehaviour, ICargoReceiver
    {
        [SerializeField, Min(0)] private int blocks = 9;
        public int Blocks => blocks;
        public bool ProducedBlock { get; private set; }
        public event Action Changed;

        public void Restore(int amount, bool producedBlock)
        {
            blocks = amount;
            ProducedBlock = producedBlock;
        }

        public bool TrySpend(int amount)
        {
            if (amount <= 0 || blocks < amount) return false;
            blocks -= amount;
            Changed?.Invoke();
            return true;
        }

        public bool TryReceive(CargoType cargo)
        {
            if (cargo != CargoType.ConstructionBlock) return false;
            ProducedBlock = true;
            AddBlocks(1);
            return true;
        }

        public void AddBlocks(int amount)
        {
            blocks += amount;
            Changed?.Invoke();
        }
    }

    public sealed class ConstructionSite : MonoBehaviour, ICargoReceiver
    {
        [SerializeField] private Transform receivePoint;
        [SerializeField] private LineRenderer hologram;
        private int received;
        private int dispatched;

        public PhaseOneBuilding Template { get; private set; }
        public ProductionCircuit Circuit { get; private set; }
        public Vector2Int Cell { get; private set; }
        public bool AllBlocksDispatched => dispatched >= Template.Cost;
        public event Action<ConstructionSite> Completed;

        public void Begin(PhaseOneBuilding template, ProductionCircuit circuit, Vector2Int cell)
        {
            Template = template; Circuit = circuit; Cell = cell;
            Fit(template.Kind);
        }

        public void Fit(BuildingKind kind)
        {
            float footprint = kind == BuildingKind.Relay ? .5f : 1f;
            transform.localScale = new Vector3(footprint, 1f, footprint);
        }

        public void ShowPlacementValidity(bool valid, Material allowed, Material denied)
            => hologram.sharedMaterial = valid ? allowed : denied;

        public bool TryDispatch(BallisticRoute launcher)
        {
            launcher.SetDestination(receivePoint, this);
            if (!launcher.TryLaunch(CargoType.ConstructionBlock)) return false;
            dispatched++;
            return true;
        }

        public bool TryReceive(CargoType cargo)
        {
            if (cargo != CargoType.ConstructionBlock || received >= dispatched) return false;
            received++;
            if (received == Template.Cost) Completed?.Invoke(this);
            return true;
        }
    }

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
            low.onClick.AddListener(() => finale.SelectAngle(LaunchAngle.Low));
            standard.onClick.AddListener(() => finale.SelectAngle(LaunchAngle.Standard));
            high.onClick.AddListener(() => finale.SelectAngle(LaunchAngle.High));
            fire.onClick.AddListener(finale.Fire);
            launch.onClick.AddListener(finale.Launch);
            power.onValueChanged.AddListener(finale.SetPower);
        }
        private void OnEnable() { finale.Changed += Refresh; Refresh(); }
        private void OnDisable() => finale.Changed -= Refresh;

        private void Refresh()
        {
            FinaleState state = finale.State;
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
            power.SetValueWithoutNotify(finale.Power);
            powerLabel.text = $"Мощность · {finale.Power * 100:0}%";
            power.interactable = state == FinaleState.Jammed;
            bool aiming = state == FinaleState.Jammed;
            shotControls.SetActive(aiming || state == FinaleState.ShotInFlight);
            low.interactable = aiming && finale.Angle != LaunchAngle.Low;
            standard.interactable = aiming && finale.Angle != LaunchAngle.Standard;
            high.interactable = aiming && finale.Angle != LaunchAngle.High;
            fire.interactable = finale.CanFire;
            launch.gameObject.SetActive(state == FinaleState.Ready || state == FinaleState.Armed);
            launch.interactable = state == FinaleState.Ready || state == FinaleState.Armed;
            launch.GetComponentInChildren<TMP_Text>(true).text =
                state == FinaleState.Armed ? "Начать предстартовую проверку" : "Запустить ракету";
        }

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

    /// <summary>Stockpiles ice and feeds the external route.</summary>
    public sealed class IceHandler : MonoBehaviour, ICargoReceiver, IProductionSave, IManualProduction, ICargoReturnBuffer
    {
        [SerializeField] private CargoType product = CargoType.Ice;
        [SerializeField, Min(.1f)] private float cycleSeconds = .4f;
        [SerializeField] private BallisticRoute output;
        [SerializeField] private Transform[] tanks = Array.Empty<Transform>();
        [SerializeField] private Transform relayIntake, relayMuzzle;

        private const int OutputLimit = 48;
        private int queuedIce;
        private int ready;
        private float remaining;
        private Vector3[] tankRest;
        private Light relayFlash;
        private float flashEnds;
        private const float FlashDuration = .24f;
        public int ReadyCargo => ready;

        private void Awake()
        {
            if (product == CargoType.Ice)
            {
                output.SetMinimumShotInterval(cycleSeconds);
                if (relayIntake && relayMuzzle)
                {
                    relayFlash = new GameObject("Relay transfer flash").AddComponent<Light>();
                    relayFlash.transform.SetParent(transform, false);
                    relayFlash.type = LightType.Point;
                    relayFlash.range = 4f; relayFlash.shadows = LightShadows.None;
                    relayFlash.enabled = false;
                }
            }
            tankRest = new Vector3[tanks.Length];
            for (int index = 0; index < tanks.Length; index++) tankRest[index] = tanks[index].localScale;
        }
        private void LateUpdate()
        {
            PulseTanks(queuedIce > 0 && ready < OutputLimit);
            if (relayFlash && relayFlash.enabled)
            {
                float age = Mathf.Clamp01((flashEnds - Time.time) / FlashDuration);
                relayFlash.intensity = 8f * age * age;
                relayFlash.enabled = age > 0f;
            }
        }
        private void OnDisable()
        {
            PulseTanks(false);
            if (relayFlash) relayFlash.enabled = false;
        }
        private void FlashRelay(Transform point, Color color)
        {
            if (!relayFlash || !isActiveAndEnabled) return;
            relayFlash.transform.position = point.position + Vector3.up * .25f;
            relayFlash.color = color; relayFlash.intensity = 8f;
            relayFlash.enabled = true; flashEnds = Time.time + FlashDuration;
        }
        private void PulseTanks(bool processing)
        {
            if (tankRest == null) return;
            float cycle = 1f - Mathf.Clamp01(remaining / cycleSeconds);
            float surge = processing ? Mathf.Sin(cycle * Mathf.PI) : 0f;
            for (int index = 0; index < tanks.Length; index++)
            {
                float tankPhase = .5f + .5f * Mathf.Sin(cycle * 4f * Mathf.PI + index * Mathf.PI);
                tanks[index].localScale = tankRest[index] * (1f + surge * tankPhase * .095f);
            }
        }
        public ProductionSave CaptureProduction()
        {
            return new()
            {
                stock = queuedIce, time = remaining, readyOutput = ready
            };
        }

        public void RestoreProduction(ProductionSave state)
        {
            queuedIce = state.stock; ready = state.readyOutput; remaining = state.time;
        }
        public bool TryReceive(CargoType cargo)
        {
            if (cargo != CargoType.Ice) return false;
            if (queuedIce == 0) remaining = cycleSeconds;
            queuedIce++;
            FlashRelay(relayIntake, new Color(.22f, .72f, 1f));
            return true;
        }

        public bool Fire()
        {
            if (ready == 0 || !output.Fire(product, this)) return false;
            ready--; FlashRelay(relayMuzzle, new Color(.36f, 1f, .88f)); return true;
        }

        public void ReturnCargo(CargoType cargo)
        {
            ready++;
        }

        private void Update()
        {
            if (queuedIce > 0 && ready < OutputLimit)
            {
                remaining = Mathf.Max(0f, remaining - Time.deltaTime);
                if (remaining <= 0f) { queuedIce--; ready++; remaining = cycleSeconds; }
            }
            if (ready > 0 && output.TryLaunch(product, this))
            {
                ready--; FlashRelay(relayMuzzle, new Color(.36f, 1f, .88f));
            }
        }
    }
}
