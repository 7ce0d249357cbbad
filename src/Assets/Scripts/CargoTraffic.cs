/*
 * Keeps every airborne cargo flight in one list, advances them all each LateUpdate while the game
 * is unpaused, and can test each pair for contact over the frame's movement. A pair that comes
 * within contactDistance crashes together, raises the collision count, plays the crash cue, spawns
 * a short-lived marker and fires Collided. After that, flights that are lost or ready to deliver
 * leave the list. Delivered relay ice and regolith fire their events, and cargo that cannot be
 * delivered is offered back to its buffer. DepartureInterval turns the same contact distance into
 * a launch spacing for senders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Keeps non-colliding ballistic cargo airborne while checking pairwise trajectories.</summary>
    public sealed class CargoTraffic : MonoBehaviour
    {
        /// <summary>
        /// Separation at or below which two flights count as touching; it also sets the spacing in
        /// DepartureInterval.
        /// </summary>
        [SerializeField, Min(.1f)] private float contactDistance = .7f;
        [SerializeField] private GameObject crashMarker;
        private readonly List<CargoFlight> flights = new();
        public bool CheckCollisions { get; set; }
        public int Collisions { get; private set; }
        public int InFlight => flights.Count;
        /// <summary>
        /// Sets the counter directly, for example when loading, without raising Collided.
        /// </summary>
        public void RestoreCollisions(int count) => Collisions = count;
        public bool HasTrafficAt(Transform building)
            => flights.Exists(flight => flight.Involves(building));
        public event Action Collided;
        public event Action CargoReturned;
        internal event Action IceRelayed;
        internal event Action RegolithDelivered;

        /// <summary>
        /// Time needed to cover the contact distance plus a .15 margin at the launch's horizontal
        /// speed, ignoring height; the speed floor of .1 keeps a near-vertical launch from dividing
        /// by zero. Example: velocity (3, 5, 4) gives a flat speed of 5, so (.7 + .15) / 5 = .17 s.
        /// </summary>
        internal float DepartureInterval(Vector3 velocity)
        {
            Vector2 flat = new(velocity.x, velocity.z);
            return (contactDistance + .15f) / Mathf.Max(.1f, flat.magnitude);
        }

        internal void Track(CargoFlight flight) => flights.Add(flight);

        private void LateUpdate()
        {
            // While paused, flights neither move nor crash nor deliver.
            if (Time.timeScale == 0f) return;
            foreach (CargoFlight flight in flights) flight.Advance(Time.deltaTime);
            // Collision testing is opt-in and runs after every flight has advanced this frame and
            // before any flight is removed.
            if (CheckCollisions) CheckForCrashes();
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int i = flights.Count - 1; i >= 0; i--)
            {
                CargoFlight flight = flights[i];
                if (!flight.Lost && !flight.ReadyToDeliver) continue;
                flights.RemoveAt(i);
                // Lost flights are dropped without any event.
                if (flight.Lost) continue;
                // Delivered cargo that is neither a relay transfer nor regolith raises no event;
                // cargo that fails delivery raises CargoReturned only if the buffer takes it back,
                // and otherwise simply disappears.
                if (flight.Deliver())
                {
                    if (flight.IsRelayTransfer) IceRelayed?.Invoke();
                    else if (flight.IsRegolith) RegolithDelivered?.Invoke();
                }
                else if (flight.ReturnToBuffer())
                    CargoReturned?.Invoke();
            }
        }

        /// <summary>
        /// Visits each unordered pair once (onward starts after first) and skips lost flights and
        /// flights with no movement this step.
        /// </summary>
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
                    // After its first contact, a stops looking for further partners in this pass.
                    break;
                }
            }
        }

        /// <summary>
        /// Treats the two flights' relative motion over their shared step as a straight line and
        /// finds the closest approach by projecting the start offset onto that line, clamped to the
        /// step. Example: start offset (2,0,0) and end offset (-2,0,0) give relative (-4,0,0),
        /// speed 16 and approach -(-8)/16 = .5, so the closest offset is (0,0,0), a contact at half
        /// the step.
        /// </summary>
        private static bool TryFindContact(CargoFlight first, CargoFlight second,
            float contactSquared, out Vector3 point)
        {
            // Compares only the span that both flights actually moved this frame.
            float shortestStep = Mathf.Min(first.StepDuration, second.StepDuration);
            Vector3 start = first.PositionDuringStep(0f) - second.PositionDuringStep(0f);
            Vector3 end = first.PositionDuringStep(shortestStep) -
                          second.PositionDuringStep(shortestStep);
            Vector3 relative = end - start;
            float speed = relative.sqrMagnitude;
            // If the relative offset does not change, the distance is constant and the start
            // offset is tested.
            float approach = speed > 0f
                ? Mathf.Clamp01(-Vector3.Dot(start, relative) / speed) : 0f;
            Vector3 closest = start + relative * approach;
            // Compares squared lengths, which avoids a square root.
            if (closest.sqrMagnitude > contactSquared) { point = default; return false; }

            float time = approach * shortestStep;
            // Reports the midpoint of the two flights' real positions at the moment of closest
            // approach.
            point = (first.PositionDuringStep(time) + second.PositionDuringStep(time)) * .5f;
            return true;
        }
    }
}
