// Stand-in for the Unity engine, written for this game (AlneLin lunar base): scenes built by registered builders, SceneManager and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string m_Scene;
        internal int m_FramesLeft;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);

        public GameObject[] GetRootGameObjects() => Engine.RootsOf(m_Handle).ToArray();
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        private static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        private static int s_NextHandle = 1;
        private static int s_Active;

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Only scenes registered here with a build callback can load; Unity has no such method and
        /// loads the scenes listed in the build settings.
        /// </summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Builders[name] = build;
        }

        internal static int ActiveHandle
        {
            get
            {
                if (s_Active == 0) s_Active = NewHandle("Untitled");
                return s_Active;
            }
        }

        private static int NewHandle(string name)
        {
            int handle = s_NextHandle++;
            s_Names[handle] = name;
            return handle;
        }

        internal static string NameOf(int handle) =>
            handle == DontDestroyHandle ? "DontDestroyOnLoad" : s_Names.TryGetValue(handle, out string n) ? n : null;

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        internal static void MoveToDontDestroyOnLoad(GameObject root) => Engine.SetRootScene(root, DontDestroyHandle);

        /// <summary>
        /// The old scene is destroyed and the builder runs before this call returns, whereas Unity
        /// finishes a LoadScene on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (!s_Builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' is not registered");
                return;
            }
            Scene previous = GetActiveScene();
            Engine.DestroyScene(previous.handle);
            s_Active = NewHandle(sceneName);
            Scene next = GetActiveScene();
            try
            {
                build?.Invoke();
            }
            catch (Exception failure)
            {
                Debug.LogException(failure);
            }
            activeSceneChanged?.Invoke(previous, next);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation { m_Scene = sceneName, m_FramesLeft = 3 };
            if (s_Builders.ContainsKey(sceneName)) s_Pending.Add(operation);
            else Debug.LogError($"Scene '{sceneName}' is not registered");
            return operation;
        }

        /// <summary>
        /// Each call moves only the first queued operation, adding 0.3 to progress up to 0.9, so an
        /// operation started with three frames left loads its scene on the fourth call; Unity's
        /// progress follows the real loading work instead.
        /// </summary>
        internal static void AdvanceLoading()
        {
            if (s_Pending.Count == 0) return;
            AsyncOperation operation = s_Pending[0];
            if (operation.m_FramesLeft > 0)
            {
                operation.m_FramesLeft--;
                operation.progress = Math.Min(.9f, operation.progress + .3f);
                return;
            }
            s_Pending.RemoveAt(0);
            LoadScene(operation.m_Scene);
            operation.Complete();
        }

        internal static void Reset()
        {
            s_Pending.Clear();
            s_Names.Clear();
            s_Active = 0;
        }
    }
}
