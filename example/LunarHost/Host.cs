// Host for the AlneLin lunar base game: registers the scenes, runs frames and feeds typed keyboard and mouse input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LunarHost
{
    /// <summary>
    /// Static driver that advances the game in fixed steps and turns each text command into
    /// simulated input or printed state. Every helper moves time forward only through Engine.Step
    /// with the Frame length, so commands take effect in the order they are read.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Fixed step of one thirtieth of a second; durations given in seconds are converted to
        /// whole steps of this length, so 0.5 s becomes 15 steps.
        /// </summary>
        public const float Frame = 1f / 30f;
        /// <summary>
        /// Numbers read from commands and numbers printed by Show and Objects both use this
        /// culture, so '.' is the decimal separator whatever the machine's locale.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// The engine is reset before the three builders are registered, so these names are known
        /// when LoadScene runs. The single Step afterwards lets the loaded scene run one frame
        /// before any command is read.
        /// </summary>
        public static void Start(string scene = "LunarMenu")
        {
            Engine.Reset();
            SceneManager.RegisterScene("LunarMenu", MenuScene.Build);
            SceneManager.RegisterScene("LunarPrototype", SandboxScene.Build);
            SceneManager.RegisterScene("LunarPhaseOne", CampaignScene.Build);
            SceneManager.LoadScene(scene);
            Engine.Step(Frame);
        }

        /// <summary>
        /// Reads lines until the reader ends or Execute returns false, meaning a quit command or a
        /// quit request from the game, then flushes any remaining output.
        /// </summary>
        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Execute(line, output)) break;
            output.Flush();
        }

        /// <summary>
        /// Returns whether reading should go on. Blank lines and lines starting with '#' do
        /// nothing, but they still report the quit state.
        /// </summary>
        public static bool Execute(string line, TextWriter output)
        {
            // Removing empty entries lets several spaces separate two words.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return !Application.QuitRequested;
            // Only the command word is lower-cased; arguments such as object names keep their case
            // because Find compares names exactly.
            string command = words[0].ToLowerInvariant(), arg = words.Length > 1 ? words[1] : null;
            try
            {
                switch (command)
                {
                    case "quit": return false;
                    // For example, "wait 0.1" becomes 3 steps; see Wait for rounding and the
                    // one-step minimum.
                    case "wait": Wait(Number(words, 1)); break;
                    case "click": Click(arg); break;
                    case "slide": Slide(arg, Number(words, 2)); break;
                    case "key": Key(arg, Frame); break;
                    case "hold": Hold(words); break;
                    // Moves the pointer without stepping, so the game only sees the new position
                    // on the next command that steps.
                    case "mouse": Mouse.current.position.Set(new Vector2(Number(words, 1), Number(words, 2))); break;
                    case "aim": Aim(words); break;
                    // Each mouse button click is a press held for exactly one step.
                    case "left": Press(Mouse.current.leftButton.SetPressed); break;
                    case "right": Press(Mouse.current.rightButton.SetPressed); break;
                    case "scroll": Scroll(Number(words, 1)); break;
                    case "show": Show(output); break;
                    case "objects": Objects(output); break;
                    default: Console.Error.WriteLine($"unknown command: {line.Trim()}"); break;
                }
            }
            catch (Exception failure) when (failure is FormatException or IndexOutOfRangeException)
            {
                Console.Error.WriteLine($"bad command: {line.Trim()}");
            }
            output.Flush();
            // A quit requested by the game while a command ran also stops Run.
            return !Application.QuitRequested;
        }

        /// <summary>
        /// Throws FormatException for non-numeric text and IndexOutOfRangeException when the word
        /// is absent; Execute catches both.
        /// </summary>
        private static float Number(string[] words, int index) => float.Parse(words[index], NumberStyles.Float, Invariant);

        private static void Wait(float seconds)
        {
            // Always at least one step, even for zero or negative seconds; 0.1 s gives 3 steps.
            // The loop stops early once a quit is requested.
            for (int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Frame)); frames > 0 && !Application.QuitRequested; frames--)
                Engine.Step(Frame);
        }

        /// <summary>
        /// The button is down for exactly one step and released afterwards, so the press is visible
        /// to the game for that frame only.
        /// </summary>
        private static void Press(Action<bool> set)
        {
            set(true);
            Engine.Step(Frame);
            set(false);
        }

        /// <summary>
        /// A missing or unknown key name is reported and nothing steps. The "key" command passes
        /// Frame, which gives a one-step press.
        /// </summary>
        private static void Key(string name, float seconds)
        {
            KeyControl key = name == null ? null : Keyboard.current.FindKey(name);
            if (key == null) { Console.Error.WriteLine($"no key '{name}'"); return; }
            key.SetPressed(true);
            Wait(seconds);
            key.SetPressed(false);
        }

        /// <summary>hold KEY S, or hold left|right|middle S [X Y]: a mouse button held while the pointer moves to X Y (a drag).</summary>
        private static void Hold(string[] words)
        {
            Mouse mouse = Mouse.current;
            // Any word other than left, right or middle is treated as a key name, so "hold space
            // 2" holds that key for 2 seconds.
            ButtonControl button = words[1] == "left" ? mouse.leftButton : words[1] == "right" ? mouse.rightButton
                : words[1] == "middle" ? mouse.middleButton : null;
            if (button == null) { Key(words[1], Number(words, 2)); return; }
            Vector2 from = mouse.position.ReadValue();
            // Without both X and Y the pointer stays where it is, which makes this a plain timed
            // hold.
            Vector2 to = words.Length > 4 ? new Vector2(Number(words, 3), Number(words, 4)) : from;
            int frames = Mathf.Max(1, Mathf.RoundToInt(Number(words, 2) / Frame));
            button.SetPressed(true);
            // Runs frames + 1 steps so the pointer reaches exactly `to` while the button is still
            // down. "hold left 0.1 100 50" from (0,0) gives 3 frames and steps at t = 0, 1/3, 2/3
            // and 1.
            for (int frame = 0; frame <= frames && !Application.QuitRequested; frame++)
            {
                mouse.position.Set(Vector2.Lerp(from, to, (float)frame / frames));
                Engine.Step(Frame);
            }
            button.SetPressed(false);
        }

        private static void Scroll(float value)
        {
            // The scroll value is applied for one step and then cleared, so it does not repeat on
            // later frames.
            Mouse.current.scroll.Set(new Vector2(0, value));
            Engine.Step(Frame);
            Mouse.current.scroll.Set(Vector2.zero);
        }

        private static void Click(string name)
        {
            // Only an interactable button on an active, enabled object qualifies. With none, Find
            // has already printed why and nothing steps.
            Button button = Find<Button>(name, b => b.interactable);
            if (!button) return;
            // The handler runs through Guarded so an exception in it is logged instead of ending
            // the command loop; one step follows so its effects are processed.
            Guarded(button.onClick.Invoke);
            Engine.Step(Frame);
        }

        private static void Slide(string name, float value)
        {
            Slider slider = Find<Slider>(name, s => s.interactable);
            if (!slider) return;
            // The assignment is guarded in the same way as a click handler.
            Guarded(() => slider.value = value);
            Engine.Step(Frame);
        }

        /// <summary>Like Unity's event system, a handler that throws is logged and the program goes on.</summary>
        private static void Guarded(Action handler)
        {
            // Exceptions go to Debug.LogException and are not rethrown.
            try { handler(); }
            catch (Exception failure) { Debug.LogException(failure); }
        }

        private static void Aim(string[] words)
        {
            Vector3 point;
            // Exactly three or more words after "aim" are read as a world point. Otherwise the
            // second word is an object name, so "aim 1 2" looks for an object named "1".
            if (words.Length >= 4) point = new Vector3(Number(words, 1), Number(words, 2), Number(words, 3));
            else
            {
                Transform target = Find<Transform>(words.Length > 1 ? words[1] : null, null);
                if (!target) return;
                // The centre of a collider's bounds is preferred to the transform's pivot.
                point = target.TryGetComponent(out Collider collider) ? collider.bounds.center : target.position;
            }
            Camera camera = Camera.main;
            if (!camera) { Console.Error.WriteLine("aim: no active camera"); return; }
            // The screen depth (z) is dropped; only x and y become the pointer position.
            Vector3 screen = camera.WorldToScreenPoint(point);
            Mouse.current.position.Set(new Vector2(screen.x, screen.y));
        }

        /// <summary>Active objects of the active scene, then the kept (DontDestroyOnLoad) ones, in hierarchy order.</summary>
        public static List<Transform> ActiveObjects(bool sceneOnly = false)
        {
            var result = new List<Transform>();
            Scene scene = SceneManager.GetActiveScene();
            // Roots that are null or inactive in the hierarchy are left out.
            var roots = scene.GetRootGameObjects().Where(root => root && root.activeInHierarchy).Select(root => root.transform).ToList();
            // Parentless transforms outside the active scene's roots are appended after them;
            // Contains prevents duplicates. With sceneOnly these extra objects are omitted.
            if (!sceneOnly)
                roots.AddRange(UnityEngine.Object.FindObjectsOfType<Transform>()
                    .Where(t => t.parent == null && !roots.Contains(t)));
            // Each root adds itself and its descendants. Without the includeInactive argument,
            // GetComponentsInChildren skips inactive children.
            foreach (Transform root in roots) result.AddRange(root.GetComponentsInChildren<Transform>());
            return result;
        }

        /// <summary>The front-most (last in hierarchy order) active object named `name` carrying an enabled T.</summary>
        public static T Find<T>(string name, Func<T, bool> usable) where T : Component
        {
            // Each match overwrites the previous one, so when several objects share a name the
            // last one in ActiveObjects order is returned.
            T found = null;
            foreach (Transform node in ActiveObjects())
                if (node.name == name && node.TryGetComponent(out T component) &&
                    (component is not Behaviour behaviour || behaviour.isActiveAndEnabled) && (usable == null || usable(component)))
                    found = component;
            // A null `usable` means a plain object lookup, and the message says so.
            if (!found) Console.Error.WriteLine($"no active {(usable == null ? "object" : "usable " + typeof(T).Name)} named '{name}'");
            return found;
        }

        private static void Show(TextWriter output)
        {
            output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
            foreach (Transform node in ActiveObjects())
            {
                // Text under a CanvasGroup with alpha 0 is treated as invisible and skipped.
                // GetComponentInParent also checks the node itself.
                if (node.TryGetComponent(out TMP_Text text) && text.isActiveAndEnabled && !(text.GetComponentInParent<CanvasGroup>() is { alpha: 0f }))
                    output.WriteLine($"{node.name}: {text.text}");
                if (node.TryGetComponent(out Button button) && button.isActiveAndEnabled)
                    output.WriteLine($"[{node.name}]" + (button.interactable ? "" : " (disabled)"));
                if (node.TryGetComponent(out Slider slider) && slider.isActiveAndEnabled)
                    output.WriteLine($"{node.name} = {slider.value.ToString("0.##", Invariant)}");
                if (node.TryGetComponent(out ScrollRect scroll) && scroll.isActiveAndEnabled)
                    output.WriteLine($"{node.name} position = {scroll.verticalNormalizedPosition.ToString("0.###", Invariant)}");
            }
        }

        private static void Objects(TextWriter output)
        {
            // Only the active scene's objects are listed, without the kept ones.
            foreach (Transform node in ActiveObjects(sceneOnly: true))
            {
                Vector3 p = node.position;
                int depth = 0;
                // Depth counts ancestors, and each level adds two spaces of indent.
                for (Transform t = node.parent; t; t = t.parent) depth++;
                output.WriteLine(string.Format(Invariant, "{0}{1} ({2:0.##}, {3:0.##}, {4:0.##})", new string(' ', depth * 2), node.name, p.x, p.y, p.z));
            }
        }
    }
}
