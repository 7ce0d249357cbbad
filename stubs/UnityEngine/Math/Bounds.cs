// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Bounds (axis-aligned box).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
        public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        public bool IntersectRay(Ray ray, out float distance)
        {
            bool hit = IntersectSlab(ray.origin, ray.direction, min, max, out distance, out _);
            if (hit && distance < 0f) distance = 0f;
            if (!hit) distance = 0f;
            return hit;
        }

        internal static bool IntersectSlab(Vector3 origin, Vector3 direction, Vector3 lo, Vector3 hi, out float enter, out int enterAxis)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            enterAxis = -1;
            enter = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = direction[i];
                if (Math.Abs(d) < 1E-12f)
                {
                    if (o < lo[i] || o > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    enterAxis = i;
                }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMax < 0f) return false;
            enter = tMin;
            return true;
        }
    }
}
