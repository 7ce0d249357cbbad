using System;
using System.IO;
using System.Linq;
using AlneLin.Prototype;
using LunarHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LunarHost.Tests
{
    /// <summary>Starts the host in a scene with its own data folder and drives it with typed commands.</summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// A fresh folder per test, so saves never carry over between tests.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lunar-tests-" + Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            Directory.CreateDirectory(DataFolder);
            // The data folder is process-wide, as are Host and the static flags, which is why
            // parallel runs are turned off.
            Environment.SetEnvironmentVariable("LUNAR_DATA_DIR", DataFolder);
            CampaignDifficulty.Hard = false;
            CampaignSaveStore.ContinueRequested = false;
        }

        protected static void Start(string scene = "LunarMenu") => Host.Start(scene);

        /// <summary>Runs the commands; returns what the host printed.</summary>
        protected static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands)
                Host.Execute(command, output);
            return output.ToString();
        }

        protected static string Screen() => Run("show");

        /// <summary>The text shown by the active object of that name, or null.</summary>
        protected static string Text(string name) =>
            Screen().Split('\n').Select(line => line.TrimEnd('\r'))
                .LastOrDefault(line => line.StartsWith(name + ": "))?.Substring(name.Length + 2);

        /// <summary>
        /// Returns the first match found, or null when there is none.
        /// </summary>
        protected static T One<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        public void Dispose()
        {
            // The engine is reset before the variable is cleared. IOException is ignored when
            // files in the folder are still held.
            Engine.Reset();
            Environment.SetEnvironmentVariable("LUNAR_DATA_DIR", null);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
