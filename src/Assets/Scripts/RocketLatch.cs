/*
 * Handles a latch crisis: once jammed, the latch enables its hitbox and takes the jammed material
 * until a construction block is delivered to it. The block clears the jam and plays a 0.9-second
 * drop by debrisOffset with a tumble. RestoreReleased jumps straight to that fallen pose.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>One-shot missing-latch crisis around the real rocket body.</summary>
    public sealed class RocketLatch : MonoBehaviour, ICargoReceiver
    {
        [SerializeField] private BoxCollider hitbox;
        [SerializeField] private Renderer latchVisual;
        [SerializeField] private Material jammedMaterial;
        [SerializeField] private Vector3 debrisOffset = new(1.1f, -5.7f, 1.1f);
        private bool jammed;

        public BoxCollider Hitbox => hitbox;
        public Vector3 Center => hitbox.transform.TransformPoint(hitbox.center);

        public void Jam()
        {
            jammed = true;
            hitbox.enabled = true;
            latchVisual.sharedMaterial = jammedMaterial;
        }

        public bool TryReceive(CargoType cargo)
        {
            // Only a construction block is accepted, and only while jammed; the hitbox is disabled
            // at once so no second block lands.
            if (!jammed || cargo != CargoType.ConstructionBlock)
                return false;
            jammed = false;
            hitbox.enabled = false;
            StartCoroutine(Fall());
            return true;
        }

        public void RestoreReleased()
        {
            jammed = false;
            hitbox.enabled = false;
            latchVisual.sharedMaterial = jammedMaterial;
            transform.position += debrisOffset;
            transform.rotation *= Quaternion.Euler(120f, 20f, 165f);
        }

        /// <summary>
        /// X and z move linearly while y grows with the factor squared, so the drop speeds up;
        /// halfway, the default offset gives (0.55, -1.425, 0.55). Elapsed is capped, so the last
        /// frame lands exactly on the pose RestoreReleased sets.
        /// </summary>
        private System.Collections.IEnumerator Fall()
        {
            var origin = transform.position;
            var initialRotation = transform.rotation;
            var elapsed = 0f;
            while (elapsed < 0.9f)
            {
                elapsed = Mathf.Min(elapsed + Time.deltaTime, 0.9f);
                var factor = elapsed / 0.9f;
                var step = new Vector3(debrisOffset.x * factor,
                    debrisOffset.y * factor * factor, debrisOffset.z * factor);
                var rotation = Quaternion.Euler(120f * factor, 20f * factor, 165f * factor);
                transform.SetPositionAndRotation(origin + step, initialRotation * rotation);
                yield return null;
            }
        }
    }
}
