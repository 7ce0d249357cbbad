// Stand-in for the Unity engine, written for this game (AlneLin lunar base): GameObject (components, activation, layer, scene).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal int m_SceneHandle;
        private bool m_Active = true;
        private int m_Layer;
        private string m_Tag = "Untagged";

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components ?? Array.Empty<Type>(), typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            Engine.Register(this);
            foreach (Type type in components ?? Array.Empty<Type>())
            {
                if (type == typeof(Transform) || type == typeof(RectTransform)) continue;
                AddComponent(type);
            }
        }

        internal GameObject(bool bare)
        {
        }

        internal void SetActiveSilently(bool value) => m_Active = value;

        internal void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        public Transform transform => m_Components.Count > 0 ? m_Components[0] as Transform : null;

        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_Active) return false;
                }
                return true;
            }
        }

        public int layer
        {
            get => m_Layer;
            // Any integer is stored; Unity rejects a layer outside 0 to 31 with an error.
            set => m_Layer = value;
        }

        public string tag
        {
            get => m_Tag;
            // Any string is stored, and null becomes "Untagged". Unity throws when the tag is not
            // defined in the project.
            set => m_Tag = value ?? "Untagged";
        }

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false; Unity reports
        /// an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_Active == value) return;
            bool before = activeInHierarchy;
            m_Active = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.OnHierarchyActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType)) return null;
            if (componentType == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) Transform.ReplaceWithRect(this);
                return transform;
            }
            if (componentType == typeof(Transform)) return transform;
            foreach (RequireComponent require in (RequireComponent[])componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed == null || GetComponent(needed) != null) continue;
                    if (needed == typeof(RectTransform)) Transform.ReplaceWithRect(this);
                    else if (!needed.IsAbstract) AddComponent(needed);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Engine.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            if (m_Destroyed) return null;
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            Collect(type, includeInactive, list, true);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            var list = new List<Component>();
            Collect(typeof(T), includeInactive, list, false);
            foreach (Component c in list) results.Add((T)(object)c);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            if (m_Destroyed) return default;
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                Component c = go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        private void Collect(Type type, bool includeInactive, List<Component> list, bool first)
        {
            if (m_Destroyed || (!includeInactive && !activeInHierarchy)) return;
            Walk(this, type, includeInactive, list, first);
        }

        private static bool Walk(GameObject go, Type type, bool includeInactive, List<Component> list, bool first)
        {
            if (!includeInactive && !go.m_Active) return false;
            foreach (Component c in go.m_Components)
            {
                if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                list.Add(c);
                if (first) return true;
            }
            foreach (Transform child in go.transform.m_Children)
            {
                if (Walk(child.m_GameObject, type, includeInactive, list, first) && first) return true;
            }
            return false;
        }
    }
}
