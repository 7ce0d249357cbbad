// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime = float.NegativeInfinity;
        internal Func<bool> until;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting => !m_Predicate();
    }
}
