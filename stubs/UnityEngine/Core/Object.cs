// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.Object with Unity's null semantics, Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] private int m_InstanceID;
        private static int s_NextID;

        public Object() { m_InstanceID = ++s_NextID; }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        internal bool IsAlive => !m_Destroyed;

        public override string ToString() => IsAlive ? $"{name} ({GetType().FullName})" : "null";
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, default, default, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, position, rotation, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, position, rotation, true);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            // A child object here moves its whole root hierarchy, unlike Unity, which applies this
            // only to root objects and warns for a child.
            SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in Engine.FindAll(typeof(T), includeInactive)) return (T)o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (Object o in Engine.FindAll(typeof(T), includeInactive)) result.Add((T)o);
            return result.ToArray();
        }
    }
}
