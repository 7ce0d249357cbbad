/*
 * Plays a short arrival response lasting 0.34 s: the cup dips and returns while one material
 * slot's emission flares and fades. LateUpdate drives it from an elapsed timer that PlayArrival
 * resets to zero. Emission goes through a MaterialPropertyBlock, so the shared material is left
 * unchanged.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    public sealed class ReceiverView : MonoBehaviour, ICargoArrivalFeedback
    {
        [SerializeField] private Transform cup;
        [SerializeField] private Renderer lights;
        [SerializeField] private int lightSlot = 1;
        private static readonly int Emission = Shader.PropertyToID("_EmissionColor");
        private const float CompressionTime = .075f;
        private const float Duration = .34f;
        private const float Travel = .16f;
        private MaterialPropertyBlock properties;
        private Vector3 restPosition;
        private Color restEmission;
        /// <summary>
        /// Starting at Duration keeps the view idle until the first arrival.
        /// </summary>
        private float elapsed = Duration;

        private void Awake()
        {
            restPosition = cup.localPosition;
            restEmission = lights.sharedMaterials[lightSlot].GetColor(Emission);
            properties = new MaterialPropertyBlock();
        }

        public void PlayArrival()
        {
            // An arrival during the animation restarts it from zero.
            if (isActiveAndEnabled) elapsed = 0;
        }

        private void LateUpdate()
        {
            if (elapsed >= Duration) return;
            elapsed = Mathf.Min(elapsed + Time.deltaTime, Duration);
            // Dips over the first 0.075 s, then returns over the remaining 0.265 s; the deepest
            // point is 0.16 units down.
            float compression = elapsed < CompressionTime ?
                Mathf.SmoothStep(0, 1, elapsed / CompressionTime) :
                Mathf.SmoothStep(1, 0, (elapsed - CompressionTime) / (Duration - CompressionTime));
            cup.localPosition = restPosition + Vector3.down * (Travel * compression);
            float response = 1 - elapsed / Duration;
            // Emission starts at 4× rest and falls off quadratically; halfway through it is 1 + 3
            // × 0.25 = 1.75×.
            SetEmission(restEmission * (1 + 3 * response * response));
        }

        private void OnDisable()
        {
            // Skips the reset if Awake has not run; otherwise restores the rest pose and stops the
            // animation.
            if (properties != null)
            {
                cup.localPosition = restPosition;
                SetEmission(restEmission);
                elapsed = Duration;
            }
        }

        private void SetEmission(Color color)
        {
            // Reads the slot's current block first, so other properties set on it are kept.
            lights.GetPropertyBlock(properties, lightSlot);
            properties.SetColor(Emission, color);
            lights.SetPropertyBlock(properties, lightSlot);
        }
    }
}
