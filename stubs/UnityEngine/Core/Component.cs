// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnabledCalled;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal bool m_StartQueued;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetName(value);
        }

        internal virtual bool IsEnabledForMessages => true;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_Destroyed) Engine.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal override bool IsEnabledForMessages => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine returns null silently here; Unity's StartCoroutine throws a
            // NullReferenceException for it.
            if (routine == null) return null;
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
    }

    public class ScriptableObject : Object
    {
    }
}
