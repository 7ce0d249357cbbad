// Stand-in for the Unity engine, written for this game (AlneLin lunar base): the frame loop (UnityEngine.Engine, stand-in only), object registry, lifecycle messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<Component> s_StartQueue = new List<Component>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> s_PendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// One frame here runs no FixedUpdate, physics step, rendering or OnGUI, unlike Unity's
        /// player loop; scripts see only Start, Update, coroutine resumption and LateUpdate.
        /// </summary>
        public static void Step(float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);
            Keyboard.current.Latch();
            Mouse.current.Latch();
            SceneManager.AdvanceLoading();
            RunDestroys(); // destroys requested before this frame's scripts (e.g. in Awake during a scene load)
            RunStarts();
            RunMessage("Update");
            RunCoroutines();
            RunMessage("LateUpdate");
            RunDestroys();
        }

        public static void Reset()
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root.m_Destroyed) DestroyNow(root);
            }
            s_Objects.Clear();
            s_Roots.Clear();
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            Time.Reset();
            Keyboard.current.Clear();
            Mouse.current.Clear();
            Application.QuitRequested = false;
            PlayerPrefs.Reload();
            SceneManager.Reset();
        }

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            AddRoot(go, SceneManager.ActiveHandle);
        }

        internal static void RegisterChild(GameObject go) => s_Objects.Add(go);

        internal static void AddRoot(GameObject go, int sceneHandle)
        {
            go.m_SceneHandle = sceneHandle;
            s_Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go);

        internal static void SetRootScene(GameObject root, int handle) => root.m_SceneHandle = handle;

        internal static List<GameObject> RootsOf(int handle)
        {
            var list = new List<GameObject>();
            foreach (GameObject root in s_Roots)
            {
                if (!root.m_Destroyed && root.m_SceneHandle == handle) list.Add(root);
            }
            return list;
        }

        internal static void DestroyScene(int handle)
        {
            foreach (GameObject root in RootsOf(handle)) DestroyNow(root);
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            bool objects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject root in s_Roots.ToArray())
            {
                foreach (GameObject go in Subtree(root))
                {
                    if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                    if (objects) yield return go;
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                    }
                }
            }
        }

        internal static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject>();
            AddSubtree(go, list);
            return list;
        }

        private static void AddSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_Children) AddSubtree(child.m_GameObject, list);
        }

        private static List<Component> ComponentsOf(List<GameObject> objects)
        {
            var list = new List<Component>();
            foreach (GameObject go in objects) list.AddRange(go.m_Components);
            return list;
        }

        internal static void OnComponentAdded(Component component)
        {
            if (component.m_GameObject.activeInHierarchy) Activate(component);
        }

        private static void Activate(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, "Awake");
            }
            if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy || !c.IsEnabledForMessages || c.m_EnabledCalled) return;
            c.m_EnabledCalled = true;
            Call(c, "OnEnable");
            QueueStart(c);
        }

        private static void Deactivate(Component c)
        {
            if (!c.m_EnabledCalled) return;
            c.m_EnabledCalled = false;
            Call(c, "OnDisable");
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            var objects = Subtree(go);
            if (active)
            {
                foreach (Component c in ComponentsOf(objects))
                {
                    if (c.m_GameObject.activeInHierarchy) Activate(c);
                }
                return;
            }
            StopCoroutinesIn(objects);
            foreach (Component c in ComponentsOf(objects)) Deactivate(c);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.enabled)
            {
                if (b.m_GameObject.activeInHierarchy) Activate(b);
            }
            else Deactivate(b);
        }

        private static void QueueStart(Component c)
        {
            if (c.m_Started || c.m_StartQueued) return;
            c.m_StartQueued = true;
            s_StartQueue.Add(c);
        }

        private static void RunStarts()
        {
            var queue = s_StartQueue.ToArray();
            s_StartQueue.Clear();
            foreach (Component c in queue)
            {
                c.m_StartQueued = false;
                if (c.m_Destroyed || c.m_Started || !c.m_EnabledCalled) continue;
                c.m_Started = true;
                object result = Call(c, "Start");
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
        }

        private static void RunMessage(string message)
        {
            var targets = new List<(Component, MethodInfo)>();
            foreach (GameObject root in s_Roots.ToArray()) CollectTargets(root, message, targets);
            foreach (var (c, method) in targets)
            {
                if (!c.m_Destroyed && c.m_EnabledCalled) Invoke(c, method);
            }
        }

        private static void CollectTargets(GameObject go, string message, List<(Component, MethodInfo)> targets)
        {
            if (go.m_Destroyed || !go.activeSelf) return;
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Started || !c.m_EnabledCalled) continue;
                MethodInfo method = Find(c.GetType(), message);
                if (method != null) targets.Add((c, method));
            }
            foreach (Transform child in go.transform.m_Children) CollectTargets(child.m_GameObject, message, targets);
        }

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethod(name, MethodFlags, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            s_Methods[(type, name)] = found;
            return found;
        }

        internal static object Call(Object target, string message)
        {
            MethodInfo method = Find(target.GetType(), message);
            return method == null ? null : Invoke(target, method);
        }

        private static object Invoke(Object target, MethodInfo method)
        {
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException failure)
            {
                Debug.LogException(failure.InnerException ?? failure);
                return null;
            }
        }

        internal static void ScheduleDestroy(Object target, float delay) => s_PendingDestroy.Add((target, Time.time + Math.Max(0f, delay)));

        private static void RunDestroys()
        {
            for (int pass = 0; pass < 8 && s_PendingDestroy.Count > 0; pass++)
            {
                var due = s_PendingDestroy.FindAll(p => p.time <= Time.time);
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.time <= Time.time);
                foreach (var (target, _) in due)
                {
                    if (!target.m_Destroyed) DestroyNow(target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.m_Destroyed) return;
            if (target is GameObject go)
            {
                var objects = Subtree(go);
                var components = ComponentsOf(objects);
                StopCoroutinesIn(objects);
                foreach (Component c in components) Deactivate(c);
                foreach (Component c in components)
                {
                    if (c.m_Awoken && !c.m_Destroyed) Call(c, "OnDestroy");
                }
                foreach (Component c in components) c.m_Destroyed = true;
                Transform parent = go.transform.m_Parent;
                if (parent != null) parent.m_Children.Remove(go.transform);
                else s_Roots.Remove(go);
                foreach (GameObject o in objects)
                {
                    o.m_Destroyed = true;
                    s_Objects.Remove(o);
                }
            }
            else if (target is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                Deactivate(c);
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                if (c.m_Awoken) Call(c, "OnDestroy");
                c.m_Destroyed = true;
                c.m_GameObject.m_Components.Remove(c);
            }
            else
            {
                if (target is ScriptableObject) Call(target, "OnDestroy");
                target.m_Destroyed = true;
            }
        }

        /// <summary>
        /// A coroutine started on an inactive or destroyed owner just ends without any message in
        /// this stub, whereas Unity logs an error and does not start it.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Run(co);
            if (co.done) s_Coroutines.Remove(co);
            return co;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (ReferenceEquals(co.owner, owner)) co.done = true;
            }
        }

        private static void StopCoroutinesIn(List<GameObject> objects)
        {
            var set = new HashSet<GameObject>(objects, ReferenceEqualityComparer.Instance);
            foreach (Coroutine co in s_Coroutines)
            {
                if (set.Contains(co.owner.m_GameObject)) co.done = true;
            }
        }

        private static void Run(Coroutine co)
        {
            co.until = null;
            co.waitFor = null;
            co.resumeTime = float.NegativeInfinity;
            while (!co.done)
            {
                if (co.owner.m_Destroyed || !co.owner.m_GameObject.activeInHierarchy)
                {
                    co.done = true;
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception failure)
                {
                    Debug.LogException(failure);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                if (co.done) return;
                co.resumeFrame = Time.frameCount + 1;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        co.resumeTime = Time.time + wait.m_Seconds;
                        return;
                    case Coroutine other:
                        if (other.done) continue;
                        co.waitFor = other;
                        return;
                    case AsyncOperation operation:
                        if (operation.isDone) continue;
                        co.until = () => operation.isDone;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        co.until = () => !custom.keepWaiting;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (Time.frameCount < co.resumeFrame) return false;
            if (Time.time < co.resumeTime) return false;
            if (co.waitFor != null && !co.waitFor.done) return false;
            if (co.until == null) return true;
            try
            {
                return co.until();
            }
            catch (Exception failure)
            {
                Debug.LogException(failure);
                co.done = true;
                return false;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.m_Destroyed || !co.owner.m_GameObject.activeInHierarchy) co.done = true;
                else if (Ready(co)) Run(co);
            }
            s_Coroutines.RemoveAll(co => co.done);
        }
    }
}
