/*
 * Scene ambience for the lunar level. It spins the Earth transform slowly and pulses the emission
 * of the beacon renderers in a travelling wave. It also plays the liftoff dust when the launch
 * finale raises Departing. The event subscription follows enable and disable, so a disabled object
 * does not react.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    public sealed class LunarAmbience : MonoBehaviour
    {
        private static readonly int Emission = Shader.PropertyToID("_EmissionColor");

        [SerializeField] private Transform earth;
        [SerializeField] private Renderer[] beacons;
        [SerializeField] private ParticleSystem liftoffDust;
        [SerializeField] private LaunchFinale finale;

        /// <summary>
        /// One property block is reused for every beacon and applied per renderer, so the materials
        /// stay shared.
        /// </summary>
        private MaterialPropertyBlock properties;

        private void Awake() => properties = new MaterialPropertyBlock();

        private void OnEnable() => finale.Departing += KickUpDust;

        private void OnDisable() => finale.Departing -= KickUpDust;

        private void LateUpdate()
        {
            // 0.48 degrees per second around local Y in scaled time, so the rotation stops while
            // time scale is zero.
            earth.Rotate(0, Time.deltaTime * .48f, 0, Space.Self);
            var pulse = Time.time * 2.7f;
            for (var i = 0; i < beacons.Length; i++)
            {
                // Intensity swings between 0.95 and 1.75. Each beacon lags the previous one by
                // 0.65 radians, so the glow runs along the array with a period of about 2.3
                // seconds.
                var intensity = 1.35f + .4f * Mathf.Sin(pulse + i * .65f);
                properties.SetColor(Emission, new Color(.12f, .84f, 1f) * intensity);
                beacons[i].SetPropertyBlock(properties);
            }
        }

        private void KickUpDust() => liftoffDust.Play();
    }
}
