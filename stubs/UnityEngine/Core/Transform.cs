// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Transform (hierarchy, local and world pose), RectTransform and Space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        /// <summary>
        /// A root object keeps its place, since only the parent's child list is reordered; in Unity
        /// this call also reorders root objects within their scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, parent)) return true;
            }
            return false;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) || p.m_Destroyed) p = null;
            if (ReferenceEquals(p, m_Parent) || m_Destroyed) return;
            if (p != null && p.IsChildOf(this)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool before = m_GameObject.activeInHierarchy;
            int sceneHandle = root.m_GameObject.m_SceneHandle;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else Engine.RemoveRoot(m_GameObject);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else Engine.AddRoot(m_GameObject, sceneHandle);
            if (worldPositionStays)
            {
                Vector3 parentScale = p != null ? p.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
                rotation = rot;
                position = pos;
            }
            bool after = m_GameObject.activeInHierarchy;
            if (before != after) Engine.OnHierarchyActiveChanged(m_GameObject, after);
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 value) { m_LocalPosition = value; }

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set => SetLocalPosition(value);
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value.normalized;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }

        public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
            return m_Parent != null ? m_Parent.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_Parent != null ? m_Parent.InverseTransformPoint(point) : point;
            return InverseScale(Quaternion.Inverse(m_LocalRotation) * (p - localPosition));
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformVector(vector) : vector;
            return InverseScale(Quaternion.Inverse(m_LocalRotation) * v);
        }

        private Vector3 InverseScale(Vector3 v) => new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        internal static void ReplaceWithRect(GameObject go)
        {
            Transform old = go.transform;
            var rect = new RectTransform
            {
                m_GameObject = go,
                m_LocalPosition = old.m_LocalPosition,
                m_LocalRotation = old.m_LocalRotation,
                m_LocalScale = old.m_LocalScale,
                m_Parent = old.m_Parent,
            };
            rect.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rect.m_Children) child.m_Parent = rect;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rect;
            go.m_Components[0] = rect;
            old.m_Destroyed = true;
            rect.m_Awoken = old.m_Awoken;
            rect.m_EnabledCalled = old.m_EnabledCalled;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 m_AnchorMin = new Vector2(.5f, .5f);
        private Vector2 m_AnchorMax = new Vector2(.5f, .5f);
        private Vector2 m_AnchoredPosition = Vector2.zero;
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(.5f, .5f);

        public static readonly Vector2 ScreenSize = new Vector2(1280f, 720f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        private Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(-m_Pivot.x * ScreenSize.x, -m_Pivot.y * ScreenSize.y, ScreenSize.x, ScreenSize.y);

        private bool HasRectParent => m_Parent is RectTransform;

        /// <summary>
        /// With no RectTransform parent the rect is ScreenSize offset by the pivot and sizeDelta is
        /// ignored, whereas Unity sizes such a rect from sizeDelta.
        /// </summary>
        public Rect rect
        {
            get
            {
                if (!HasRectParent) return ParentRect;
                Vector2 size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                if (!HasRectParent) return Vector2.zero;
                Rect p = ParentRect;
                var anchor = new Vector2(m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x, m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
                return new Vector2(p.x + p.width * anchor.x, p.y + p.height * anchor.y);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            m_LocalPosition = value;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = HasRectParent ? ParentRect.size : Vector2.zero;
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - parentSize.x * (m_AnchorMax.x - m_AnchorMin.x);
            else m_SizeDelta.y = size - parentSize.y * (m_AnchorMax.y - m_AnchorMin.y);
        }
    }
}
