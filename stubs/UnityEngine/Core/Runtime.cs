// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Time, Application, Debug, Resources and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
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
        public static int frameCount { get; internal set; }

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
                // LUNAR_DATA_DIR, when set, replaces the path, and otherwise a fixed folder under
                // local application data is used; Unity reads neither and builds a per-platform
                // path from the company and product names.
                string custom = Environment.GetEnvironmentVariable("LUNAR_DATA_DIR");
                if (!string.IsNullOrEmpty(custom)) return custom;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlneLin", "LunarBase");
            }
        }

        /// <summary>
        /// Only raises QuitRequested for a host loop to read, whereas Unity's Quit shuts the player
        /// down.
        /// </summary>
        public static void Quit() => QuitRequested = true;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Resources
    {
        /// <summary>
        /// Always returns null, whereas Unity returns the asset found at that path under a
        /// Resources folder.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> s_Values = new Dictionary<string, int>();
        private static string s_LoadedFrom;

        internal static void Reload() => s_LoadedFrom = null;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static void Ensure()
        {
            string path = FilePath;
            if (s_LoadedFrom == path) return;
            s_LoadedFrom = path;
            s_Values.Clear();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int tab = line.LastIndexOf('\t');
                if (tab > 0 && int.TryParse(line.Substring(tab + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                    s_Values[line.Substring(0, tab)] = value;
            }
        }

        /// <summary>
        /// Rewrites the whole file through Save on every call, where Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Ensure();
            s_Values[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            Ensure();
            return s_Values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void Save()
        {
            Ensure();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var lines = new List<string>();
                foreach (var pair in s_Values) lines.Add(pair.Key + "\t" + pair.Value.ToString(CultureInfo.InvariantCulture));
                File.WriteAllLines(FilePath, lines);
            }
            catch (IOException failure)
            {
                Debug.LogWarning("PlayerPrefs could not be saved: " + failure.Message);
            }
        }
    }
}
