// Stand-in for the Unity engine, written for this game (AlneLin lunar base): TerrainData (a height field) and TerrainCollider.
using System;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        private Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        private int m_Resolution = 33;
        /// <summary>
        /// No member of this stub writes the heights, and setting heightmapResolution only
        /// reallocates them as zeros, so GetInterpolatedHeight always returns 0 and the terrain is
        /// flat; Unity's TerrainData keeps the heights set through SetHeights.
        /// </summary>
        private float[,] m_Heights = new float[33, 33];

        public Vector3 size { get => m_Size; set => m_Size = value; }

        public int heightmapResolution
        {
            get => m_Resolution;
            set
            {
                m_Resolution = Math.Max(2, value);
                m_Heights = new float[m_Resolution, m_Resolution];
            }
        }

        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (m_Resolution - 1), fy = Mathf.Clamp01(y) * (m_Resolution - 1);
            int x0 = Math.Min((int)fx, m_Resolution - 2), y0 = Math.Min((int)fy, m_Resolution - 2);
            float tx = fx - x0, ty = fy - y0;
            float a = m_Heights[y0, x0] + (m_Heights[y0, x0 + 1] - m_Heights[y0, x0]) * tx;
            float b = m_Heights[y0 + 1, x0] + (m_Heights[y0 + 1, x0 + 1] - m_Heights[y0 + 1, x0]) * tx;
            return (a + (b - a) * ty) * m_Size.y;
        }
    }

    public class TerrainCollider : Collider
    {
        private TerrainData m_TerrainData;

        public TerrainData terrainData { get => m_TerrainData; set => m_TerrainData = value; }

        internal override Bounds ComputeBounds()
        {
            Vector3 size = m_TerrainData != null ? m_TerrainData.size : Vector3.zero;
            return new Bounds(transform.position + size * 0.5f, size);
        }

        internal override bool RaycastCollider(Ray ray, out float distance)
        {
            distance = 0f;
            if (m_TerrainData == null) return false;
            Vector3 origin = transform.position, size = m_TerrainData.size;
            if (size.x <= 0f || size.z <= 0f) return false;
            const float margin = 0.01f;
            Vector3 lo = origin - new Vector3(0f, margin, 0f), hi = origin + size + new Vector3(0f, margin, 0f);
            if (!Bounds.IntersectSlab(ray.origin, ray.direction, lo, hi, out float enter, out _)) return false;
            float exit = ExitDistance(ray, lo, hi);
            enter = Math.Max(0f, enter);
            if (exit < enter) return false;
            int resolution = m_TerrainData.heightmapResolution;
            float step = Math.Min(size.x, size.z) / (resolution - 1) * 0.125f;
            int steps = Math.Min(100000, Math.Max(1, (int)Math.Ceiling((exit - enter) / step)));
            step = (exit - enter) / steps;
            float previousT = enter, previous = Above(ray.GetPoint(enter));
            for (int i = 1; i <= steps; i++)
            {
                float t = enter + step * i;
                float current = Above(ray.GetPoint(t));
                if (previous > 0f && current <= 0f)
                {
                    float a = previousT, b = t;
                    for (int k = 0; k < 32; k++)
                    {
                        float mid = (a + b) * 0.5f;
                        if (Above(ray.GetPoint(mid)) > 0f) a = mid;
                        else b = mid;
                    }
                    distance = b;
                    return true;
                }
                previous = current;
                previousT = t;
            }
            return false;
        }

        private float Above(Vector3 point)
        {
            Vector3 p = point - transform.position, size = m_TerrainData.size;
            return p.y - m_TerrainData.GetInterpolatedHeight(p.x / size.x, p.z / size.z);
        }

        private static float ExitDistance(Ray ray, Vector3 lo, Vector3 hi)
        {
            float exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = ray.direction[i];
                if (Math.Abs(d) < 1E-12f) continue;
                float t = ((d > 0f ? hi[i] : lo[i]) - ray.origin[i]) / d;
                exit = Math.Min(exit, t);
            }
            return exit;
        }
    }
}
