// Stand-in for the Unity engine, written for this game (AlneLin lunar base): scenes built by registered builders, SceneManager and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string m_Scene;
        internal int m_FramesLeft;
        internal bool m_Failed;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);
        public bool isLoaded => SceneManager.IsLoaded(m_Handle);
        public int buildIndex => SceneManager.BuildIndexOf(m_Handle);
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => m_Handle != 0;

        public GameObject[] GetRootGameObjects() => Engine.RootsOf(m_Handle).ToArray();

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(Engine.RootsOf(m_Handle));
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<string> s_Order = new List<string>();
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        private static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        private static int s_NextHandle = 1;
        private static int s_Active;

        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => s_Order.Count;

        public static void RegisterScene(string name, Action build)
        {
            if (!s_Builders.ContainsKey(name)) s_Order.Add(name);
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

        internal static bool IsLoaded(int handle) => handle == DontDestroyHandle || handle == s_Active;

        internal static int BuildIndexOf(int handle) => s_Order.IndexOf(NameOf(handle) ?? "");

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static Scene GetSceneByName(string name) => NameOf(ActiveHandle) == name ? GetActiveScene() : default;

        public static bool SetActiveScene(Scene scene) => scene.handle == ActiveHandle;

        internal static void MoveToDontDestroyOnLoad(GameObject root) => Engine.SetRootScene(root, DontDestroyHandle);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go && go.transform.parent == null) Engine.SetRootScene(go, scene.handle);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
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
            Engine.LevelLoadTime = Time.time;
            try
            {
                build?.Invoke();
            }
            catch (Exception failure)
            {
                Debug.LogException(failure);
            }
            sceneUnloaded?.Invoke(previous);
            sceneLoaded?.Invoke(next, mode);
            activeSceneChanged?.Invoke(previous, next);
        }

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex >= 0 && sceneBuildIndex < s_Order.Count ? s_Order[sceneBuildIndex] : "#" + sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation { m_Scene = sceneName, m_FramesLeft = 3 };
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' is not registered");
                operation.m_Failed = true;
            }
            else s_Pending.Add(operation);
            return operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) =>
            LoadSceneAsync(sceneBuildIndex >= 0 && sceneBuildIndex < s_Order.Count ? s_Order[sceneBuildIndex] : "#" + sceneBuildIndex);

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
            if (!operation.allowSceneActivation) return;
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
