/*
 * Follows one cargo item from launch to hand-off. The constructor fixes the capture timing and
 * triggers shot feedback, and Advance, called each frame, moves the visual along the trajectory.
 * After arrival the visual either eases into the receive point or falls to landingPoint. Deliver,
 * Crash or ReturnToBuffer end the flight; Deliver and Crash also destroy the visual.
 */
using UnityEngine;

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
        /// <summary>
        /// Extra wait after a ground fall before the flight counts as ready.
        /// </summary>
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
            // A landing point makes the fall time depend on the drop from the trajectory's end to
            // the ground; capture lasts that long plus 1.2 s.
            if (landingPoint != null)
            {
                fallTime = BallisticTrajectory.FallTime(
                    trajectory.PositionAt(trajectory.Duration).y - landingPoint.Value.y);
                captureTime = fallTime + GroundRecoveryTime;
            }
            else if (receivePoint && receivePoint.GetComponentInChildren<ICargoArrivalFeedback>() != null)
            {
                // Capture time grows with impact speed. For example, regolith arriving at speed 8
                // gives 8 × 2.5 × 0.017 = 0.34 s. With no landing point and no arrival feedback,
                // captureTime stays 0 and the flight is ready as soon as it arrives.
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
                    // The gap between the visual muzzle and the trajectory start; Advance fades it
                    // out early in flight.
                    visualLaunchOffset = muzzle - trajectory.PositionAt(0f);
                    visual.position = muzzle;
                }
            }
        }

        public bool Involves(Transform building) =>
            (visual && visual.IsChildOf(building)) || (receivePoint && receivePoint.IsChildOf(building));

        /// <summary>
        /// Time covered by the last Advance. It is zero once arrived, because elapsed no longer
        /// changes.
        /// </summary>
        public float StepDuration => elapsed - previousTime;
        public bool Arrived => elapsed >= trajectory.Duration;
        public bool ReadyToDeliver => Arrived && captureElapsed >= captureTime;
        internal bool IsRegolith => cargo == CargoType.Regolith;
        public bool IsRelayTransfer => cargo == CargoType.Ice && source is IceHandler;
        public bool Lost { get; private set; }
        public Vector3 PositionDuringStep(float time) => trajectory.PositionAt(previousTime + time);

        public void Advance(float deltaTime)
        {
            // A visual destroyed elsewhere marks the flight lost.
            if (!visual) { Lost = true; return; }
            previousTime = elapsed;
            if (Arrived)
            {
                captureElapsed += deltaTime;
                if (landingPoint is Vector3 ground) { AdvanceLanding(ground); return; }
                if (receivePoint && captureTime > 0f)
                {
                    // Ease-out t(2 - t); halfway through capture, 0.5 gives 0.75. The target sits
                    // 0.28 below the receive point.
                    float time = Mathf.Clamp01(captureElapsed / captureTime);
                    float ease = time * (2f - time);
                    Vector3 target = receivePoint.position - Vector3.up * 0.28f;
                    Vector3 impact = trajectory.PositionAt(trajectory.Duration);
                    visual.position = Vector3.Lerp(impact, target, ease);
                }
                return;
            }
            elapsed = Mathf.Min(elapsed + deltaTime, trajectory.Duration);
            // The launch offset fades quadratically over 0.18 s, or over the whole flight if that
            // is shorter. At elapsed 0.09 the blend is 0.5, so a quarter of the offset remains.
            float launchBlend = 1f - Mathf.Clamp01(elapsed / Mathf.Min(0.18f, trajectory.Duration));
            visual.position = trajectory.PositionAt(elapsed) + visualLaunchOffset * (launchBlend * launchBlend);
        }

        private void AdvanceLanding(Vector3 ground)
        {
            if (captureElapsed < fallTime)
            {
                // Quadratic ease-in makes the drop speed up toward the ground.
                float fall = captureElapsed / fallTime;
                Vector3 impact = trajectory.PositionAt(trajectory.Duration);
                visual.position = Vector3.Lerp(impact, ground, fall * fall);
                return;
            }

            // Runs once per flight: it snaps the visual to the ground, tilts it and plays the miss
            // cue.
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
            // Delivery needs the destination object to still exist and the receiver to accept the
            // cargo. The visual is destroyed either way, and arrival feedback plays only on
            // success.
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
}
