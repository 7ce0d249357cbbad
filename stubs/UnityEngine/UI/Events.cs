// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.Events (UnityEvent, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_Calls;

        protected List<Delegate> Calls => m_Calls ??= new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        protected Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        /// <summary>
        /// Calls only listeners added through AddListener; unlike Unity, no persistent listeners
        /// set in the Inspector run.
        /// </summary>
        public void Invoke()
        {
            foreach (var call in Snapshot()) ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Snapshot()) ((UnityAction<T0>)call)(arg0);
        }
    }
}
