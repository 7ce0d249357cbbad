// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Collider and RaycastHit.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        internal bool InPhysicsScene => this && m_Enabled && gameObject != null && gameObject.activeInHierarchy;

        public Bounds bounds => InPhysicsScene ? ComputeBounds() : default;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!InPhysicsScene || maxDistance < 0f) return false;
            if (!RaycastCollider(ray, out float distance) || distance > maxDistance) return false;
            hitInfo = new RaycastHit(ray.GetPoint(distance), distance, this);
            return true;
        }

        internal virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);

        internal virtual bool RaycastCollider(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    /// <summary>
    /// This stub keeps only point, distance and collider; Unity's RaycastHit also gives normal,
    /// transform, rigidbody and other details.
    /// </summary>
    public struct RaycastHit
    {
        private Vector3 m_Point;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Vector3 point, float distance, Collider collider)
        {
            m_Point = point;
            m_Distance = distance;
            m_Collider = collider;
        }

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
    }
}
