/*
 * Computes, previews and fires a ballistic arc from a launch transform to a receive transform, and
 * spawns cargo instances along it. In automatic aiming the arc is solved at the fixed launch
 * angle, and the route is Ready unless terrain or an obstacle cuts it short. In manual aiming,
 * heading and power drive BallisticTrajectory.Launch, and the shot is Ready only if its descending
 * pass at the receiver's height lands within ReceiverRadius. The heading, power, angle, terrain,
 * obstacle and destination setters each end in SelectAngle, which recomputes State and redraws the
 * LineRenderer. Launches go to a shared CargoTraffic when one is set, otherwise to a local Fly
 * coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Ballistic shot between a launch point and a receiving point.</summary>
    public sealed class BallisticRoute : MonoBehaviour
    {
        [SerializeField] private Transform launchPoint;
        [SerializeField] private Transform receivePoint;
        [SerializeField] private MonoBehaviour receiverComponent;
        [SerializeField] private LineRenderer preview;
        [SerializeField] private Transform cargoPrefab;
        [SerializeField] private LaunchAngle angle = LaunchAngle.Standard;
        private Collider obstacle;
        private Collider[] terrain;
        private TerrainCollider lunarSurface;
        private BallisticRoute sharedLauncher;
        private CargoTraffic traffic;
        private TrajectoryGuide guide;
        private bool manual;
        private bool automatic;
        /// <summary>
        /// nextShot is only read and written through Launcher, so routes sharing a launcher share
        /// one cooldown. aimSettledAt is pushed AimSettleTime ahead on each manual re-aim and each
        /// dispatch toggle, and TryLaunch waits for it.
        /// </summary>
        private float nextShot, minimumShotInterval = DefaultShotInterval, aimSettledAt;
        public float Power { get; private set; } = 8f;
        public const float MinPower = 1, MaxPower = 20;
        private const int PreviewPointCount = 81;
        private const float FlightFloor = -30f;
        private const float ReceiverRadius = 1.25f;
        private const float DefaultShotInterval = 0.55f, AimSettleTime = 0.4f;
        /// <summary>
        /// With a shared launcher set, the cooldown lives on that route instead of this one.
        /// </summary>
        private BallisticRoute Launcher => sharedLauncher ? sharedLauncher : this;

        public LaunchAngle Angle => angle;
        public RouteState State { get; private set; }
        private BallisticTrajectory manualTrajectory;
        /// <summary>
        /// A zero-duration manual arc never fires, and firing waits for the launcher's cooldown to
        /// pass.
        /// </summary>
        public bool CanFire => manual && manualTrajectory.Duration > 0 && Time.time >= Launcher.nextShot;
        public bool HasTarget => receivePoint;
        public float Heading { get; private set; }
        /// <summary>
        /// Atan2(x, z) gives a compass bearing from +Z toward +X, wrapped into [0, 360). A receiver
        /// offset of (1, 0, 0) gives 90, and (0, 0, -1) gives 180.
        /// </summary>
        public float TargetHeading => Mathf.Repeat(Mathf.Atan2((receivePoint.position - launchPoint.position).x, (receivePoint.position - launchPoint.position).z) * Mathf.Rad2Deg, 360f);

        /// <summary>
        /// The line width is multiplied on every call, so calling twice leaves it 2.25 times wider.
        /// The starting heading is the object's current yaw.
        /// </summary>
        public void UseManualAim() { manual = true; preview.widthMultiplier *= 1.5f; SetHeading(transform.eulerAngles.y); }
        public void SetHeading(float heading) { Heading = Mathf.Repeat(heading, 360f); SelectAngle(angle); }
        /// <summary>
        /// Power is rounded to one decimal and then clamped to [1, 20], so 7.46 becomes 7.5 and 25
        /// becomes 20.
        /// </summary>
        public void SetPower(float power) { Power = Mathf.Clamp(Mathf.Round(power * 10f) / 10f, MinPower, MaxPower); SelectAngle(angle); }
        /// <summary>Sets the power to the launch speed of the calculated arc to the receiver.</summary>
        public void RestoreLegacyPower() { if (TryCalculate(out BallisticTrajectory shot)) SetPower(shot.InitialVelocity.magnitude); }

        /// <summary>Legacy easy-mode assistance; hard missions keep the supplied heading and power.</summary>
        public void AssistAim()
        {
            // The current angle is tried first, then Standard, High and Low in turn, stopping at
            // the first that gives Ready. If none does, the angle is left at Low.
            if (!HasTarget || CampaignDifficulty.Hard) return;
            AimAtReceiver();
            if (State == RouteState.Ready) return;
            foreach (LaunchAngle candidate in new[] { LaunchAngle.Standard, LaunchAngle.High, LaunchAngle.Low })
            { SelectAngle(candidate); AimAtReceiver(); if (State == RouteState.Ready) return; }
        }

        public void AimAtReceiver()
        { SetHeading(TargetHeading); RestoreLegacyPower(); }

        public void SetTerrain(Collider[] blockers)
        {
            terrain = blockers;
            // FindLandingPoint uses the first TerrainCollider in the array; a null array clears
            // it.
            lunarSurface = blockers == null ? null
                : Array.Find(blockers, blocker => blocker is TerrainCollider) as TerrainCollider;
            SelectAngle(angle);
        }

        /// <summary>Minimum interval between manual shots.</summary>
        public void SetMinimumShotInterval(float seconds) => minimumShotInterval = seconds;
        public void ShareLauncherWith(BallisticRoute route) => sharedLauncher = route;

        public void SetAutomaticDispatch(bool enabled)
        {
            automatic = enabled;
            // Toggling dispatch restarts the settle delay, so TryLaunch cannot fire a manual shot
            // within the next 0.4 s.
            aimSettledAt = Time.time + AimSettleTime;
        }

        private void Awake() => SelectAngle(angle);

        public void SetDestination(Transform point, MonoBehaviour destination)
        {
            receivePoint = point;
            receiverComponent = destination;
            SelectAngle(angle);
        }
        public void ShowPreview(bool visible)
        {
            // Hard difficulty always hides the preview and the impact marker.
            visible &= !CampaignDifficulty.Hard;
            preview.enabled = visible;
            if (visible && manual)
            {
                // The guide is created on first use and wraps the same LineRenderer.
                if (guide == null) guide = new TrajectoryGuide(preview);
                DrawImpact(manualTrajectory);
            }
            else guide?.Hide();
        }

        public void SetObstacle(Collider blocker)
        {
            obstacle = blocker;
            SelectAngle(angle);
        }

        public void SetTraffic(CargoTraffic sharedTraffic) => traffic = sharedTraffic;

        public bool TryGetAim(out Vector3 direction)
        {
            // In manual mode the direction comes from Heading. Otherwise it points toward the
            // receiver, or is zero when there is none. The result is false when the horizontal
            // part is nearly zero, for example with the receiver straight above.
            direction = manual
                ? Quaternion.Euler(0f, Heading, 0f) * Vector3.forward
                : receivePoint ? receivePoint.position - launchPoint.position : Vector3.zero;
            return Vector3.ProjectOnPlane(direction, Vector3.up).sqrMagnitude > 1e-6f;
        }

        public void SelectAngle(LaunchAngle newAngle)
        {
            angle = newAngle;
            BallisticTrajectory trajectory;
            if (manual)
            {
                // AimManualShot sets State itself. The stored arc is what Fire and TryTestShot use
                // later.
                trajectory = manualTrajectory = AimManualShot();
                aimSettledAt = Time.time + AimSettleTime;
            }
            else if (TryCalculate(out trajectory))
            {
                // The arc is cut at the first terrain or obstacle hit, and a cut arc means
                // Blocked.
                trajectory = TraceTerrain(trajectory, out bool closed);
                State = closed ? RouteState.Blocked : RouteState.Ready;
            }
            else
            {
                // With no solvable arc the preview is emptied and nothing more is drawn.
                State = receivePoint ? RouteState.Unreachable : RouteState.NoTarget;
                preview.positionCount = 0;
                return;
            }

            if (manual && preview.enabled) DrawImpact(trajectory);
            // Points are sampled evenly from time 0 to Duration. For example, 41 points over a 4 s
            // arc are 0.1 s apart.
            int pointCount = manual ? PreviewPointCount : 41;
            preview.positionCount = pointCount;
            for (int i = 0; i < pointCount; i++)
            {
                float t = trajectory.Duration * i / (pointCount - 1);
                preview.SetPosition(i, trajectory.PositionAt(t));
            }
        }

        private void DrawImpact(BallisticTrajectory trajectory)
        {
            // When Ready, the marker sits at the arc's end, which is the receiver. Otherwise it is
            // placed on the terrain below the arc's end.
            Color color = State switch { RouteState.Blocked => TrajectoryGuide.Obstructed,
                RouteState.Ready => TrajectoryGuide.Hit, _ => TrajectoryGuide.Miss };
            Vector3 point = State == RouteState.Ready
                ? trajectory.PositionAt(trajectory.Duration) : FindLandingPoint(trajectory);
            guide?.Draw(point, color);
        }

        private BallisticTrajectory AimManualShot()
        {
            // The floor of -30 lets a missed shot keep falling until y = -30, unless terrain
            // tracing cuts it first.
            TryGetAim(out Vector3 direction);
            var shot = BallisticTrajectory.Launch(launchPoint.position, direction, angle,
                Power, FlightFloor);
            if (!receivePoint)
            {
                State = RouteState.NoTarget;
                return TraceTerrain(shot, out _);
            }
            Vector3 target = receivePoint.position;
            // The descending crossing of the receiver's height has the same y as the target, so
            // this check is a horizontal distance of at most 1.25. On a hit the arc is cut at that
            // moment before terrain tracing.
            if (shot.TryGetDescendingTime(target.y, out float time) &&
                (shot.PositionAt(time) - target).sqrMagnitude <= ReceiverRadius * ReceiverRadius)
            {
                shot = TraceTerrain(shot.Until(time), out bool blocked);
                State = blocked ? RouteState.Blocked : RouteState.Ready;
                return shot;
            }
            // An off-target shot keeps its full arc, shortened only by terrain.
            State = RouteState.OffTarget;
            return TraceTerrain(shot, out _);
        }

        private BallisticTrajectory TraceTerrain(BallisticTrajectory trajectory, out bool blocked)
        {
            // Each collider is sampled in 80 segments and the earliest hit time wins. The obstacle
            // is skipped in the terrain list so it is not tested twice.
            float landingTime = trajectory.Duration;
            if (obstacle && trajectory.TryHit(obstacle, 80, out float obstacleTime))
                landingTime = obstacleTime;
            if (terrain != null)
                foreach (Collider blocker in terrain)
                    if (blocker && blocker != obstacle && trajectory.TryHit(blocker, 80, out float hitTime))
                        landingTime = Mathf.Min(landingTime, hitTime);
            // Blocked only when a hit comes strictly before the arc's own end.
            blocked = landingTime < trajectory.Duration;
            return trajectory.Until(landingTime);
        }

        /// <summary>Launches an empty test canister without touching cargo-station stock.</summary>
        public bool TryTestShot()
        {
            // Manual mode fires the stored arc even when it is off target. Automatic mode
            // re-solves and traces it. The test canister is not handed to traffic and is flown by
            // the local coroutine.
            var trajectory = manualTrajectory;
            if (!manual && !TryCalculate(out trajectory)) return false;
            if (!manual) trajectory = TraceTerrain(trajectory, out _);
            var cargo = Instantiate(cargoPrefab, trajectory.PositionAt(0), Quaternion.identity, transform);
            StartCoroutine(Fly(new CargoFlight(trajectory, CargoType.Regolith, cargo, null, null,
                launchPoint, null, angle)));
            return true;
        }

        public bool TryLaunch(CargoType cargo, ICargoReturnBuffer source = null)
        {
            // This is the automatic-dispatch path and always needs Ready. Manual routes also need
            // dispatch enabled, a settled aim and CanFire.
            if (State != RouteState.Ready || manual && (!automatic || Time.time < aimSettledAt || !CanFire)) return false;
            return LaunchCargo(cargo, source);
        }

        /// <summary>Player firing is intentionally allowed during a soft mission miss; the aimed shot decides placement.</summary>
        public bool Fire(CargoType cargo, ICargoReturnBuffer source) => CanFire && LaunchCargo(cargo, source);

        private bool LaunchCargo(CargoType cargo, ICargoReturnBuffer source)
        {
            // A receiver is used only when the route is Ready and the component implements
            // ICargoReceiver. Without one, a launch still proceeds if a source buffer was given.
            var destination = State == RouteState.Ready && receiverComponent
                ? receiverComponent as ICargoReceiver : null;
            if (destination == null && source == null) return false;
            var trajectory = manualTrajectory;
            // In automatic mode Ready already means terrain tracing found no hit, so the untraced
            // solution is launched.
            if (!manual && !TryCalculate(out trajectory)) return false;
            if (manual)
            {
                // The cooldown is the larger of the minimum interval and the traffic departure
                // delay. For example, 0.55 and 0.8 give 0.8 s, and it is stored on the shared
                // launcher.
                float departureDelay = traffic && traffic.CheckCollisions
                    ? traffic.DepartureInterval(trajectory.InitialVelocity) : 0f;
                Launcher.nextShot = Time.time + Mathf.Max(minimumShotInterval, departureDelay);
            }
            // A landing point is computed only for flights with no receiver.
            Vector3? landingPoint = destination == null ? FindLandingPoint(trajectory) : null;

            var instance = Instantiate(cargoPrefab, trajectory.PositionAt(0), Quaternion.identity, transform);
            var flight = new CargoFlight(trajectory, cargo, instance, destination,
                destination == null ? null : receiverComponent, launchPoint,
                destination == null ? null : receivePoint, angle, source, landingPoint);
            if (traffic) traffic.Track(flight);
            else StartCoroutine(Fly(flight));
            return true;
        }

        /// <summary>Finds the lunar surface point under the end of a missed shot.</summary>
        private Vector3 FindLandingPoint(BallisticTrajectory trajectory)
        {
            // The arc's end is clamped 0.05 inside the terrain bounds and sampled with normalized
            // coordinates, then lifted 0.12. On 100-wide terrain at x = 0, an end at x = 120 lands
            // at x = 99.95.
            Vector3 candidate = trajectory.PositionAt(trajectory.Duration);
            if (!lunarSurface) return candidate;
            var data = lunarSurface.terrainData;
            Vector3 bounds = data.size;
            Vector3 origin = lunarSurface.transform.position;
            float x = Mathf.Clamp(candidate.x - origin.x, .05f, bounds.x - .05f);
            float z = Mathf.Clamp(candidate.z - origin.z, .05f, bounds.z - .05f);
            float height = data.GetInterpolatedHeight(x / bounds.x, z / bounds.z);
            return origin + new Vector3(x, height + .12f, z);
        }

        private bool TryCalculate(out BallisticTrajectory trajectory)
        {
            if (!receivePoint)
            {
                trajectory = default;
                return false;
            }
            return BallisticTrajectory.TryCalculate(launchPoint.position, receivePoint.position, angle, out trajectory);
        }

        private IEnumerator Fly(CargoFlight flight)
        {
            // Each step first yields a frame and then advances by that frame's delta time. If
            // delivery fails, the cargo goes back to its buffer; a lost flight ends with neither.
            while (!flight.ReadyToDeliver && !flight.Lost)
            {
                yield return null;
                flight.Advance(Time.deltaTime);
            }
            if (!flight.Lost && !flight.Deliver()) flight.ReturnToBuffer();
        }
    }
}
