/*
 * Turns a launcher's azimuth and elevation transforms toward a target every LateUpdate and plays a
 * shot clip on request. A playing shot overrides aiming. Otherwise the finale's aim wins while it
 * is active, then the parent building's active route, and finally constructionRoute.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Aims the launch barrel and plays the short authored shot clip.</summary>
    public sealed class CannonView : MonoBehaviour, ICargoLaunchFeedback
    {
        [SerializeField] private Transform azimuth, elevation, visualMuzzle;
        [SerializeField] private GameObject shotRig;
        [SerializeField] private AnimationClip shot;
        [SerializeField] private BallisticRoute constructionRoute;
        [SerializeField] private LaunchFinale finale;
        private const float AimSpeed = 270f;
        private PhaseOneBuilding building;
        /// <summary>
        /// A value below zero means no shot is playing.
        /// </summary>
        private float shotTime = -1f;
        private void Awake() => building = GetComponentInParent<PhaseOneBuilding>();

        private void LateUpdate()
        {
            if (shotTime >= 0f)
            {
                // Clamping makes the last sample land exactly at the clip's end before the timer
                // resets.
                shotTime = Mathf.Min(shotTime + Time.deltaTime, shot.length);
                shot.SampleAnimation(shotRig, shotTime);
                if (shotTime >= shot.length) shotTime = -1f;
                return;
            }
            if (finale && finale.Active && finale.HasAim)
            {
                Aim(finale.AimDirection, finale.Angle, AimSpeed * Time.deltaTime);
                return;
            }
            var route = building ? building.ActiveRoute : constructionRoute;
            if (route && route.TryGetAim(out var direction)) Aim(direction, route.Angle, AimSpeed * Time.deltaTime);
        }

        public Vector3 PlayShot(Vector3 direction, LaunchAngle angle)
        {
            // An unlimited turn snaps the barrel into place, so the returned muzzle position
            // matches the shot direction.
            Aim(direction, angle, float.PositiveInfinity);
            shotTime = 0f;
            shot.SampleAnimation(shotRig, 0f);
            return visualMuzzle.position;
        }

        private void Aim(Vector3 direction, LaunchAngle angle, float maxDegrees)
        {
            var local = azimuth.parent.InverseTransformDirection(direction);
            // The heading points the azimuth's local -z along the direction; for example,
            // direction (0, 0, 1) gives a heading of 180 degrees. The LaunchAngle value is used
            // directly as the elevation in degrees.
            var heading = Mathf.Atan2(-local.x, -local.z) * Mathf.Rad2Deg;
            var wanted = Quaternion.Euler(0, heading, 0);
            var wantedElevation = Quaternion.Euler((int)angle, 0, 0);
            azimuth.localRotation = Quaternion.RotateTowards(azimuth.localRotation, wanted, maxDegrees);
            elevation.localRotation = Quaternion.RotateTowards(elevation.localRotation, wantedElevation, maxDegrees);
        }
    }
}
