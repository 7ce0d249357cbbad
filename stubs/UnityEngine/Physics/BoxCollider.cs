// Stand-in for the Unity engine, written for this game (AlneLin lunar base): BoxCollider (an oriented, scaled box).
using System;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Bounds ComputeBounds()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 half = m_Size * 0.5f;
            var extents = new Vector3(
                Math.Abs(m.m00 * half.x) + Math.Abs(m.m01 * half.y) + Math.Abs(m.m02 * half.z),
                Math.Abs(m.m10 * half.x) + Math.Abs(m.m11 * half.y) + Math.Abs(m.m12 * half.z),
                Math.Abs(m.m20 * half.x) + Math.Abs(m.m21 * half.y) + Math.Abs(m.m22 * half.z));
            return new Bounds(m.MultiplyPoint3x4(m_Center), extents * 2f);
        }

        internal override bool RaycastCollider(Ray ray, out float distance)
        {
            distance = 0f;
            Matrix4x4 toLocal = transform.localToWorldMatrix.inverse;
            Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin);
            Vector3 direction = toLocal.MultiplyVector(ray.direction);
            Vector3 half = new Vector3(Math.Abs(m_Size.x), Math.Abs(m_Size.y), Math.Abs(m_Size.z)) * 0.5f;
            if (!Bounds.IntersectSlab(origin, direction, m_Center - half, m_Center + half, out float enter, out int axis)
                || enter < 0f || axis < 0)
                return false;
            distance = enter;
            return true;
        }
    }
}
