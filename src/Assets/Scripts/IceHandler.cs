/*
 * Buffers incoming ice and turns one queued unit into ready output every cycleSeconds while fewer
 * than 48 units are ready. Each frame it also tries to launch one ready unit through the output
 * route, and Fire does the same on demand. Cargo handed back through ReturnCargo rejoins the ready
 * count. The queue, the cycle timer and the ready count are what the save captures and restores.
 * While processing, the tanks pulse in time with the cycle, and an optional point light flashes at
 * the relay intake on arrival and at the muzzle on launch.
 */
using System;
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Stockpiles ice and feeds the external route.</summary>
    public sealed class IceHandler : MonoBehaviour, ICargoReceiver, IProductionSave, IManualProduction, ICargoReturnBuffer
    {
        /// <summary>
        /// What gets launched; the shot-interval limit and the relay flash are set up only when
        /// this is Ice.
        /// </summary>
        [SerializeField] private CargoType product = CargoType.Ice;
        [SerializeField, Min(.1f)] private float cycleSeconds = .4f;
        [SerializeField] private BallisticRoute output;
        [SerializeField] private Transform[] tanks = Array.Empty<Transform>();
        [SerializeField] private Transform relayIntake, relayMuzzle;

        /// <summary>
        /// Processing pauses while this many units are ready.
        /// </summary>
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
                // Stops the route from firing faster than one processing cycle.
                output.SetMinimumShotInterval(cycleSeconds);
                // The flash light exists only when both relay points are assigned, because
                // FlashRelay places it at one of them.
                if (relayIntake && relayMuzzle)
                {
                    relayFlash = new GameObject("Relay transfer flash").AddComponent<Light>();
                    relayFlash.transform.SetParent(transform, false);
                    relayFlash.type = LightType.Point;
                    relayFlash.range = 4f; relayFlash.shadows = LightShadows.None;
                    relayFlash.enabled = false;
                }
            }
            // Stores each tank's rest scale, so pulsing scales from that base and never builds up
            // drift.
            tankRest = new Vector3[tanks.Length];
            for (int index = 0; index < tanks.Length; index++) tankRest[index] = tanks[index].localScale;
        }
        private void LateUpdate()
        {
            PulseTanks(queuedIce > 0 && ready < OutputLimit);
            if (relayFlash && relayFlash.enabled)
            {
                // Fraction of the flash left, from 1 down to 0; intensity falls as its square.
                // Example: .12 s left of .24 gives .5 and an intensity of 2. The light switches
                // off at 0.
                float age = Mathf.Clamp01((flashEnds - Time.time) / FlashDuration);
                relayFlash.intensity = 8f * age * age;
                relayFlash.enabled = age > 0f;
            }
        }
        private void OnDisable()
        {
            // Puts the tanks back to rest scale and hides the flash.
            PulseTanks(false);
            if (relayFlash) relayFlash.enabled = false;
        }
        private void FlashRelay(Transform point, Color color)
        {
            // Nothing flashes without the light or while this component is disabled.
            if (!relayFlash || !isActiveAndEnabled) return;
            relayFlash.transform.position = point.position + Vector3.up * .25f;
            relayFlash.color = color; relayFlash.intensity = 8f;
            relayFlash.enabled = true; flashEnds = Time.time + FlashDuration;
        }
        private void PulseTanks(bool processing)
        {
            // Returns before Awake has stored the rest scales.
            if (tankRest == null) return;
            // Cycle progress runs from 0 at the start of a cycle to 1 at its end, and surge peaks
            // mid-cycle. tankPhase makes two full swings per cycle, with neighbouring tanks in
            // opposite phase. Example: at mid-cycle, surge is 1 and tank 0's phase is .5, so it
            // scales to 1.0475 of rest.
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
            // The timer restarts only when the queue was empty; otherwise the cycle already
            // running continues.
            if (queuedIce == 0) remaining = cycleSeconds;
            queuedIce++;
            FlashRelay(relayIntake, new Color(.22f, .72f, 1f));
            return true;
        }

        /// <summary>
        /// Manual launch; returns false and keeps the ready count when nothing is ready or the
        /// route refuses.
        /// </summary>
        public bool Fire()
        {
            if (ready == 0 || !output.Fire(product, this)) return false;
            ready--; FlashRelay(relayMuzzle, new Color(.36f, 1f, .88f)); return true;
        }

        /// <summary>
        /// Puts undeliverable cargo back into ready output; the cargo type is ignored.
        /// </summary>
        public void ReturnCargo(CargoType cargo)
        {
            ready++;
        }

        private void Update()
        {
            if (queuedIce > 0 && ready < OutputLimit)
            {
                // The timer clamps at zero, so at most one unit converts per frame however large
                // deltaTime is.
                remaining = Mathf.Max(0f, remaining - Time.deltaTime);
                if (remaining <= 0f) { queuedIce--; ready++; remaining = cycleSeconds; }
            }
            // At most one automatic launch per frame, and only if the route allows it.
            if (ready > 0 && output.TryLaunch(product, this))
            {
                ready--; FlashRelay(relayMuzzle, new Color(.36f, 1f, .88f));
            }
        }
    }
}
