/*
 * Runs the finale as a state machine. Unlock or Restore leaves Locked, and a first Launch plays a
 * short check countdown that jams the latch. While Jammed, the player aims, picks an angle and
 * power, and fires a block at the latch. Aim, SelectAngle and SetPower each rebuild the predicted
 * trajectory in UpdatePreview, and Fire reuses that same trajectory and its hit prediction for the
 * real shot. ResolveShot turns a delivered block into Ready, or a miss back into Jammed with the
 * block refunded. A second Launch then runs the timed ascent into Launched, and each visible
 * change raises Changed.
 */
using System.Collections;
using UnityEngine;

namespace AlneLin.Prototype
{
    // Brief in-story check of the command launcher. A miss only recovers the
    // block and lets the player fire again.
    public sealed class LaunchFinale : MonoBehaviour
    {
        public FinaleState State { get; private set; }
        /// <summary>
        /// True while a coroutine owns the state: the block is flying, the rocket is counting down
        /// or climbing, or the opening check is running.
        /// </summary>
        public bool Busy => State switch
        {
            FinaleState.ShotInFlight => true,
            FinaleState.Launching => true,
            FinaleState.Checking => true,
            _ => false
        };

        [SerializeField]
        private Transform muzzle;
        [SerializeField]
        private BlockStorage storage;
        [SerializeField]
        private Transform blockPrefab;
        [SerializeField]
        private LineRenderer preview;
        [SerializeField]
        private RocketLatch latch;
        [SerializeField]
        private CargoShip ship;
        [SerializeField]
        private Transform rocket;
        [SerializeField]
        private GameObject flame;

        public bool Active => State != FinaleState.Locked;
        public bool HasAim { get; private set; }
        public Vector3 AimDirection => aim - muzzle.position;
        public bool WillHit { get; private set; }
        public bool Missed { get; private set; }
        /// <summary>
        /// Needs both an aim and a stored block. Fire still asks storage to spend the block and
        /// does nothing if that fails.
        /// </summary>
        public bool CanFire => State == FinaleState.Jammed && HasAim && storage.Blocks > 0;
        public int Countdown { get; private set; }

        private const int PreviewSegments = 80;
        private const float FloorHeight = 0f;
        /// <summary>
        /// The speed that carries a low-angle shot from the muzzle exactly to the latch centre.
        /// Power scales it, so only a full-power shot reproduces that arc.
        /// </summary>
        private float launchSpeed;
        private Vector3 aim;
        public LaunchAngle Angle { get; private set; } = LaunchAngle.Standard;
        /// <summary>
        /// SetPower and RestorePower keep this between 0.4 and 1. The default 0.7 fires at 70% of
        /// launchSpeed.
        /// </summary>
        public float Power { get; private set; } = 0.7f;
        private BallisticTrajectory shot;
        private TrajectoryGuide guide;
        public event System.Action Changed, Departing;

        public void Unlock()
        {
            if (Active)
            {
                return;
            }

            // Only the speed of this trajectory is kept. The out variable is local, so the shot
            // field is left untouched.
            if (!BallisticTrajectory.TryCalculate(
                muzzle.position, latch.Center, LaunchAngle.Low, out BallisticTrajectory shot))
            {
                Debug.LogError("The command launcher cannot reach the latch at 30 degrees.", this);
                return;
            }

            launchSpeed = shot.InitialVelocity.magnitude;
            State = FinaleState.Armed;
            // With an empty store CanFire would be false at the Jammed stage, so one block is
            // granted here.
            if (storage.Blocks == 0)
            {
                storage.AddBlocks(1);
            }
            Changed?.Invoke();
        }

        public void Restore(FinaleState saved)
        {
            if (saved == FinaleState.Locked)
            {
                return;
            }

            // Recover the base velocity from the hardcoded trajectory contract.
            if (BallisticTrajectory.TryCalculate(
                muzzle.position, latch.Center, LaunchAngle.Low, out BallisticTrajectory shot))
            {
                launchSpeed = shot.InitialVelocity.magnitude;
            }

            // Only Jammed, Ready and Launched get scene work below. Any other saved state is
            // assigned as it is, and no coroutine is started.
            State = saved;
            if (State == FinaleState.Jammed)
            {
                // Return the latch to the stuck state before the player can
                // fire again.
                latch.Jam();
            }
            else if (State == FinaleState.Ready || State == FinaleState.Launched)
            {
                latch.RestoreReleased();
                if (State == FinaleState.Launched)
                {
                    // Puts the rocket at the same 34-unit height LaunchSequence ends at, without
                    // the countdown or flame.
                    rocket.position += Vector3.up * 34f;
                    ship.Seal();
                    Departing?.Invoke();
                }
            }

            Changed?.Invoke();
        }

        public void Aim(Ray ray)
        {
            if (State != FinaleState.Jammed)
            {
                return;
            }

            // Pointing at the latch snaps the aim to its centre; otherwise the
            // aim lands on the floor. Missing both keeps the last aim.
            if (latch.Hitbox.Raycast(ray, out _, float.PositiveInfinity))
            {
                aim = latch.Center;
            }
            else if (new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float distance))
            {
                // The floor plane passes through the origin, matching the FloorHeight of 0 used
                // for the simulated landing.
                aim = ray.GetPoint(distance);
            }
            else
            {
                return;
            }

            // A horizontal offset under about 0.03 units (0.001 squared) gives no heading. Aiming
            // straight down at the muzzle therefore clears HasAim and blocks firing.
            HasAim = Vector3.ProjectOnPlane(aim - muzzle.position, Vector3.up).sqrMagnitude > 0.001f;
            // Any new input clears the miss notice; ResolveShot sets it again after a failed shot.
            Missed = false;
            UpdatePreview();
        }

        public void SelectAngle(LaunchAngle angle)
        {
            if (State != FinaleState.Jammed)
            {
                return;
            }

            Angle = angle;
            Missed = false;
            UpdatePreview();
        }

        public void SetPower(float power)
        {
            if (State != FinaleState.Jammed)
            {
                return;
            }

            // For example, 0.2 becomes 0.4 and 1.3 becomes 1.
            Power = Mathf.Clamp(power, 0.4f, 1f);
            Missed = false;
            UpdatePreview();
        }

        public void RestorePower(float power)
        {
            // Unlike SetPower, this ignores the state. A stored value of 0 or less means full
            // power, so 0 restores 1 while 0.25 restores 0.4.
            Power = power > 0f ? Mathf.Clamp(power, 0.4f, 1f) : 1f;
        }

        public void Fire()
        {
            if (!CanFire || !storage.TrySpend(1))
            {
                return;
            }

            State = FinaleState.ShotInFlight;
            preview.enabled = false;
            guide?.Hide();
            // The block starts at the muzzle and is parented to the launcher.
            Transform block = Instantiate(
                blockPrefab, muzzle.position, Quaternion.identity, transform);
            // The latch is passed only when the last preview predicted a hit, so a predicted miss
            // flies with no receiver.
            RocketLatch target = WillHit ? latch : null;
            // Uses the trajectory built by UpdatePreview, which is already cut short at the latch
            // when it hits.
            var flight = new CargoFlight(
                shot,
                CargoType.ConstructionBlock,
                block,
                target,
                target,
                muzzle,
                null, Angle);
            StartCoroutine(ResolveShot(flight));
            Changed?.Invoke();
        }

        public void Launch()
        {
            // The first press from Armed runs the check countdown that ends in Jammed. A press
            // from Ready starts the ascent, and other states ignore it.
            if (State == FinaleState.Armed)
            {
                State = FinaleState.Checking;
                StartCoroutine(InitialCountdown());
            }
            else if (State == FinaleState.Ready)
            {
                State = FinaleState.Launching;
                Changed?.Invoke();
                StartCoroutine(LaunchSequence());
            }
        }

        private void UpdatePreview()
        {
            // On Hard the line renderer stays hidden but is still filled below, and WillHit is
            // still computed so a shot can connect.
            preview.enabled = HasAim && !CampaignDifficulty.Hard;
            WillHit = false;
            if (!HasAim)
            {
                guide?.Hide();
                Changed?.Invoke();
                return;
            }

            // The guide simulates the actual projectile and ends at the latch
            // or the floor, telling the player a miss is coming before they
            // commit cargo. On Hard it stays hidden.
            shot = BallisticTrajectory.Launch(
                muzzle.position, aim - muzzle.position, Angle, launchSpeed * Power, FloorHeight);
            // Samples the arc in 80 segments against the latch hitbox. On a hit, the impact value
            // is passed to Until so the arc stops at the latch.
            WillHit = shot.TryHit(latch.Hitbox, PreviewSegments, out float impact);
            if (WillHit)
                shot = shot.Until(impact);
            guide ??= new TrajectoryGuide(preview);
            if (!CampaignDifficulty.Hard)
                guide.Draw(shot.PositionAt(shot.Duration),
                    WillHit ? TrajectoryGuide.Hit : TrajectoryGuide.Miss);
            // 80 segments need 81 points, covering time 0 through Duration inclusive.
            preview.positionCount = PreviewSegments + 1;
            for (int i = 0; i <= PreviewSegments; i++)
                preview.SetPosition(i, shot.PositionAt(shot.Duration * i / PreviewSegments));

            Changed?.Invoke();
        }

        private IEnumerator ResolveShot(CargoFlight flight)
        {
            // The physical ammunition is already in flight.
            while (!flight.Arrived && !flight.Lost)
            {
                // Yields before the first Advance, so the block first moves on the next frame and
                // each step uses that frame's deltaTime.
                yield return null;
                flight.Advance(Time.deltaTime);
            }

            // A lost block and a refused delivery both count as a miss.
            if (!flight.Lost && flight.Deliver())
            {
                State = FinaleState.Ready;
                Changed?.Invoke();
                yield break;
            }

            // The spent block goes back to storage, so a miss costs only time.
            storage.AddBlocks(1);
            State = FinaleState.Jammed;
            Missed = true;
            // Recomputes WillHit for the unchanged aim. Missed stays true because UpdatePreview
            // never clears it.
            UpdatePreview();
        }

        private IEnumerator InitialCountdown()
        {
            // Ticks only at 3 and 2: the loop exits when Countdown reaches 1, so the check lasts
            // two seconds and then jumps to 0.
            Countdown = 3;
            while (Countdown >= 2)
            {
                MissionAudio.PlayInterface(AudioCue.Countdown);
                Changed?.Invoke();
                yield return new WaitForSeconds(1f);
                Countdown--;
            }
            Countdown = 0;
            latch.Jam();
            State = FinaleState.Jammed;
            Changed?.Invoke();
        }

        private IEnumerator LaunchSequence()
        {
            // Never automatic: wait out a pause before counting down.
            if (Time.timeScale == 0f)
            {
                yield return new WaitUntil(() => Time.timeScale > 0f);
            }

            // Three ticks, at 3, 2 and 1, each followed by one second of scaled time before
            // liftoff.
            Countdown = 3;
            while (Countdown > 0)
            {
                MissionAudio.PlayInterface(AudioCue.Countdown);
                Changed?.Invoke();
                yield return new WaitForSeconds(1f);
                Countdown--;
            }

            ship.Seal();
            Departing?.Invoke();
            flame.SetActive(true);
            MissionAudio.Play(AudioCue.Launch, rocket.position);
            Changed?.Invoke();
            Vector3 origin = rocket.position;
            float elapsed = 0f;
            const float duration = 4f;
            while (elapsed < duration)
            {
                elapsed = Mathf.Min(elapsed + Time.deltaTime, duration);
                float normalized = elapsed / duration;
                // Quadratic ease-in. After 2 of 4 seconds, normalized is 0.5 and the rocket is 34
                // × 0.25 = 8.5 units up. Elapsed is capped at duration, so the last frame lands
                // exactly 34 up.
                rocket.position = origin + Vector3.up * (34f * normalized * normalized);
                yield return null;
            }
            flame.SetActive(false);
            // Set only after the climb, which matches the full 34-unit offset that Restore applies
            // for Launched.
            State = FinaleState.Launched;
            Changed?.Invoke();
        }
    }
}
