/*
 * Represents an immutable drag-free projectile arc, stored as origin, initial velocity and
 * duration under a constant downward 1.62 gravity. An arc is built either by solving a fixed
 * elevation angle through a target point (TryCalculate), or from angle and speed until it falls to
 * a floor height (Launch). Until shortens an arc along the same path, and TryHit tests it against
 * a collider as straight chords.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Ballistic arc under 1.62 m/s² lunar gravity.</summary>
    public readonly struct BallisticTrajectory
    {
        private const float Gravity = 1.62f;
        private readonly Vector3 origin;
        private readonly Vector3 velocity;
        private BallisticTrajectory(Vector3 origin, Vector3 velocity, float duration)
        {
            Duration = duration;
            this.origin = origin;
            this.velocity = velocity;
        }

        public float Duration { get; }
        /// <summary>
        /// This is the speed at the arc's end, after Duration seconds of gravity.
        /// </summary>
        public float ImpactSpeed => (velocity + Vector3.down * (Gravity * Duration)).magnitude;
        public Vector3 InitialVelocity => velocity;

        public Vector3 PositionAt(float time) =>
            origin + velocity * time + Vector3.down * (.5f * Gravity * time * time);

        public static BallisticTrajectory Launch(Vector3 origin, Vector3 direction, LaunchAngle angle,
            float speed, float floorHeight)
        {
            Vector3 horizontal = Vector3.ProjectOnPlane(direction, Vector3.up).normalized;
            // The LaunchAngle's integer value is used as degrees.
            float radians = (int)angle * Mathf.Deg2Rad;
            float vertical = Mathf.Sin(radians) * speed;
            Vector3 launchVelocity = horizontal * (Mathf.Cos(radians) * speed) + Vector3.up * vertical;
            // An origin below the floor counts as zero drop, so the arc then ends when it returns
            // to launch height.
            float drop = Mathf.Max(0, origin.y - floorHeight);
            // This is the positive root of falling to the floor. With zero vertical speed and a
            // drop of 3.24, it gives sqrt(2·1.62·3.24)/1.62 = 3.24/1.62 = 2 s.
            float time = (vertical + Mathf.Sqrt(vertical * vertical + 2f * Gravity * drop)) / Gravity;
            return new BallisticTrajectory(origin, launchVelocity, time);
        }

        public bool TryGetDescendingTime(float height, out float time)
        {
            float vertical = velocity.y;
            // The larger root is the crossing on the way down. It fails when the arc never reaches
            // that height, or reaches it only after Duration.
            float discriminant = vertical * vertical + 2f * Gravity * (origin.y - height);
            if (discriminant >= 0f)
            {
                time = (vertical + Mathf.Sqrt(discriminant)) / Gravity;
                return time > 0f && time <= Duration;
            }
            time = 0f;
            return false;
        }

        /// <summary>Constant-gravity drop time from the given height.</summary>
        public static float FallTime(float height) =>
            Mathf.Sqrt(2f * Mathf.Max(height, 0f) / Gravity);

        public BallisticTrajectory Until(float time) => new(origin, velocity, time);

        /// <summary>Finds the first segment-level collision of this same ballistic path, with no physics-step overshoot.</summary>
        public bool TryHit(Collider target, int segments, out float time)
        {
            Vector3 previous = PositionAt(0f);
            // Each chord is raycast over its own length. A zero Duration gives zero-length chords
            // and no hit.
            float step = Duration / segments;
            for (int i = 1; i <= segments; i++)
            {
                Vector3 point = PositionAt(step * i);
                Vector3 path = point - previous;
                float length = path.magnitude;
                if (length > 0 && target.Raycast(new Ray(previous, path / length), out RaycastHit hit, length))
                {
                    // The hit time is interpolated linearly within the segment. With a 0.5 s step,
                    // a hit halfway along the third chord gives 0.5·2.5 = 1.25 s.
                    time = step * (i - 1 + hit.distance / length);
                    return true;
                }
                previous = point;
            }
            time = 0;
            return false;
        }

        /// <summary>Returns whether the fixed-angle ballistic arc can reach the target point.</summary>
        public static bool TryCalculate(Vector3 origin, Vector3 target, LaunchAngle angle, out BallisticTrajectory trajectory)
        {
            Vector3 displacement = target - origin;
            Vector3 horizontal = new(displacement.x, 0f, displacement.z);
            float distance = horizontal.magnitude;
            // The arc aims along the angle's line and falls gT²/2 below it to meet the target, so
            // T = sqrt(2·(d·tan − dy)/g). For d = 10 at 45° and dy = 0, T = sqrt(20/1.62) ≈ 3.51
            // s. It fails when the target is nearly straight above or below, or is not below that
            // line.
            float tangent = Mathf.Tan((int)angle * Mathf.Deg2Rad);
            float drop = distance * tangent - displacement.y;
            if (distance < .001f || drop < .001f)
            {
                trajectory = default;
                return false;
            }

            float duration = Mathf.Sqrt(2f * drop / Gravity);
            Vector3 initial = (horizontal + Vector3.up * (distance * tangent)) / duration;
            trajectory = new BallisticTrajectory(origin, initial, duration);
            return true;
        }
    }
}
