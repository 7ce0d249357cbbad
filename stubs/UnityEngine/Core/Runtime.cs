// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Time, Application, Debug, Resources and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - Engine.LevelLoadTime;
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = .02f;
        public static float smoothDeltaTime => deltaTime;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = Math.Max(0f, value);
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * s_TimeScale;
            time += deltaTime;
        }
    }

    public static class Application
    {
        public static bool QuitRequested { get; set; }

        public static string persistentDataPath
        {
            get
            {
                string custom = Environment.GetEnvironmentVariable("LUNAR_DATA_DIR");
                if (!string.IsNullOrEmpty(custom)) return custom;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlneLin", "LunarBase");
            }
        }

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string productName => "AlneLin Lunar Base";
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => QuitRequested = true;

        public static void Quit(int exitCode) => QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;

        public static Object Load(string path) => null;

        public static Object Load(string path, Type systemTypeInstance) => null;

        public static T[] LoadAll<T>(string path) where T : Object => Array.Empty<T>();
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();
        private static string s_LoadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static void Ensure()
        {
            string path = FilePath;
            if (s_LoadedFrom == path) return;
            s_LoadedFrom = path;
            s_Values.Clear();
            try
            {
                if (!File.Exists(path)) return;
                foreach (string line in File.ReadAllLines(path))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) s_Values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                }
            }
            catch (IOException) { }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        private static string Unescape(string s)
        {
            var b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
                }
                else b.Append(s[i]);
            }
            return b.ToString();
        }

        private static void Set(string key, string value)
        {
            Ensure();
            s_Values[key] = value;
            Save();
        }

        private static string Get(string key)
        {
            Ensure();
            return s_Values.TryGetValue(key, out string v) ? v : null;
        }

        public static void SetInt(string key, int value) => Set(key, "i" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + value);

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key);
            return v != null && v[0] == 'i' && int.TryParse(v.Substring(1), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int r) ? r : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key);
            return v != null && v[0] == 'f' && float.TryParse(v.Substring(1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float r) ? r : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v = Get(key);
            return v != null && v[0] == 's' ? v.Substring(1) : defaultValue;
        }

        public static bool HasKey(string key) => Get(key) != null;

        public static void DeleteKey(string key)
        {
            Ensure();
            if (s_Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Ensure();
            s_Values.Clear();
            Save();
        }

        public static void Save()
        {
            Ensure();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var lines = new List<string>();
                foreach (var pair in s_Values) lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
                File.WriteAllLines(FilePath, lines);
            }
            catch (IOException failure)
            {
                Debug.LogWarning("PlayerPrefs could not be saved: " + failure.Message);
            }
        }
    }
}
