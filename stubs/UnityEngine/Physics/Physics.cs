// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Physics raycasts over the scene's colliders.
namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}
