/*
 * Provides menu actions that load a scene asynchronously behind an overlay and show percent
 * progress. Once loading starts, further requests are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlneLin.Prototype
{
    public sealed class ScenePortal : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text progress;
        [SerializeField] private GameObject overlay;
        private bool loading;
        /// <summary>
        /// Checking loading first keeps a second click from overwriting the continue flag.
        /// </summary>
        public void Campaign(bool resume) { if (loading) return; CampaignSaveStore.ContinueRequested = resume; Open("LunarPhaseOne"); }
        public void Sandbox() => Open("LunarPrototype");
        public void Menu() => Open("LunarMenu");
        /// <summary>
        /// Time scale is reset to 1 so the loaded scene does not start paused.
        /// </summary>
        private void Open(string scene) { if (loading) return; loading = true; Time.timeScale = 1f; overlay.SetActive(true); StartCoroutine(Load(scene)); }
        private IEnumerator Load(string scene)
        {
            progress.text = "Загрузка · 0%";
            // Waiting one frame lets the overlay and the 0% text draw before the load begins.
            yield return null;
            var operation = SceneManager.LoadSceneAsync(scene);
            while (!operation.isDone)
            {
                // Async progress stops at 0.9 until activation, so it is scaled by 1/0.9. A
                // progress of 0.45 shows 50%.
                progress.text = $"Загрузка · {Mathf.RoundToInt(Mathf.Clamp01(operation.progress / .9f) * 100f)}%";
                yield return null;
            }
        }
    }
}
