// Host for the AlneLin lunar base game: scene LunarMenu (main menu, difficulty, intro, credits, radio) built in code.
using System;
using System.Linq;
using AlneLin.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace LunarHost
{
    using static SceneKit;

    /// <summary>
    /// Builds the main menu scene in code: audio, the root, and a canvas holding the radio, the
    /// main menu, the difficulty flow with its intro, the credits and a shared portal. The root and
    /// the audio are activated only after every view has been built and wired.
    /// </summary>
    public static class MenuScene
    {
        public static void Build()
        {
            MissionAudio audio = Audio();
            GameObject root = Root("LunarMenu");
            Transform canvas = Canvas("canvas", root.transform).transform;
            canvas.gameObject.AddComponent<UISoundFeedback>();
            At(UiNode("consoleFrame", canvas, typeof(ConsoleFrame)), 0, 0, 1200, 660);

            // The radio's next button is named "radio.next", keeping its name apart from the
            // intro's "next" button.
            var radio = UiNode("radio", canvas, typeof(RadioView)).GetComponent<RadioView>();
            At(radio, 480, 310, 300, 60);
            Wire(radio, "station", At(Text("station", radio.transform, "Радио"), 0, 0, 300, 30));
            Wire(radio, "power", At(Button("power", radio.transform, "Вкл/выкл"), -80, -30, 120, 26));
            Wire(radio, "next", At(Button("radio.next", radio.transform, "Следующая"), 80, -30, 120, 26));

            var menu = Stretch(UiNode("mainMenu", canvas, typeof(MainMenuView))).GetComponent<MainMenuView>();
            Text("gameTitle", menu.transform, "Лунная база · Фаза один");
            string[] names = { "newMission", "continueMission", "credits", "quit" };
            string[] labels = { "Новая миссия", "Продолжить", "Титры", "Выход" };
            // The four menu buttons are stacked, with the vertical value running 120, 60, 0 and
            // -60.
            for (int i = 0; i < names.Length; i++)
                Wire(menu, names[i], At(Button(names[i], menu.transform, labels[i]), 0, 120 - i * 60, 320, 48));
            // The sandbox button is not passed to the menu view. Its click goes straight to
            // portal.Sandbox, as hooked up below.
            Button sandbox = At(Button("sandbox", menu.transform, "Полигон"), 0, -140, 320, 48);

            // Difficulty also builds the intro and nests it inside the difficulty view.
            Wire(menu, "difficulty", Difficulty(canvas));
            CreditsRollView credits = Credits(canvas, menu);
            Wire(menu, "creditsRoll", credits);
            Wire(menu, "creditPanel", credits.gameObject);
            ScenePortal portal = Portal(canvas);
            // One portal instance serves the main menu, the intro and credits. The intro is read
            // back from the difficulty view's "intro" field through Wired.
            foreach (object view in new object[] { menu, Wired<IntroCutsceneView>(Wired<DifficultyMenuView>(menu, "difficulty"), "intro"), credits })
                Wire(view, "portal", portal);
            sandbox.onClick.AddListener(portal.Sandbox);

            root.SetActive(true);
            audio.gameObject.SetActive(true);
        }

        /// <summary>
        /// The overlay holds both the choice step and the confirmation step. Confirmation is hidden
        /// inside it, and the whole overlay starts hidden.
        /// </summary>
        private static DifficultyMenuView Difficulty(Transform canvas)
        {
            var view = Stretch(UiNode("difficulty", canvas, typeof(DifficultyMenuView))).GetComponent<DifficultyMenuView>();
            RectTransform overlay = Panel("overlay", view.transform);
            RectTransform choices = Stretch(UiNode("choices", overlay));
            RectTransform confirmation = Stretch(UiNode("confirmation", overlay));
            Text("choicesTitle", choices, "Выбери сложность");
            Wire(view, "overlay", overlay);
            Wire(view, "choices", choices);
            Wire(view, "confirmation", confirmation);
            Wire(view, "normal", At(Button("normal", choices, "Обычная"), -180, 0, 300, 60));
            Wire(view, "hard", At(Button("hard", choices, "Хард"), 180, 0, 300, 60));
            Wire(view, "warningArt", At(UiNode("warningArt", confirmation, typeof(RawImage)), 0, 140, 360, 200));
            // Three textures, warning1 to warning3, are passed as one array.
            Wire(view, "warningImages", Enumerable.Range(1, 3).Select(i => Texture("warning" + i)).ToArray());
            Wire(view, "question", At(Text("question", confirmation, ""), 0, 10, 800, 40));
            Wire(view, "warning", At(Text("warning", confirmation, ""), 0, -50, 800, 80));
            Button confirm = At(Button("confirm", confirmation, ""), 120, -160, 220, 48);
            Wire(view, "confirm", confirm);
            Wire(view, "confirmLabel", Label(confirm));
            Wire(view, "back", At(Button("back", confirmation, "Назад"), -120, -160, 220, 48));
            Wire(view, "cancel", At(Button("cancel", overlay, "Отмена"), 0, -290, 220, 40));
            confirmation.gameObject.SetActive(false);
            overlay.gameObject.SetActive(false);
            // The intro goes under the canvas, not under the difficulty view; only a reference to
            // it is handed over.
            Wire(view, "intro", Intro(canvas));
            return view;
        }

        /// <summary>
        /// One intro beat is built for each line, in this order.
        /// </summary>
        private static readonly string[] Lines =
        {
            "Диспетчер: посадка прошла штатно. Добро пожаловать на плато, инженер.",
            "Лира на связи. Я помогу с расчётами траекторий.",
            "Контракт простой: добыть, переработать и отправить образцы на корабль.",
            "Пристегнись. Через минуту начинаем разворачивать базу."
        };

        private static IntroCutsceneView Intro(Transform canvas)
        {
            var view = Stretch(UiNode("intro", canvas, typeof(IntroCutsceneView))).GetComponent<IntroCutsceneView>();
            RectTransform overlay = Panel("overlay", view.transform);
            RectTransform frame = At(UiNode("frame", overlay), 0, 40, 1180, 640);
            Wire(view, "overlay", overlay);
            Wire(view, "frame", frame);
            Wire(view, "speaker", At(Text("speaker", overlay, ""), -300, -250, 300, 30));
            Wire(view, "dialogue", At(Text("dialogue", overlay, ""), 80, -290, 800, 60));
            Wire(view, "portrait", At(Image("portrait", overlay), -520, -270, 96, 96));
            Wire(view, "hologramMaterial", Material("hologram"));
            // A 6-unit-high bar spanning the frame's width is passed as the timer.
            Wire(view, "timer", At(Image("timer", overlay), 0, -340, 1180, 6));
            Button next = At(Button("next", overlay, "Далее"), 520, -290, 160, 44);
            Wire(view, "next", next);
            Wire(view, "nextLabel", Label(next));
            Wire(view, "skip", At(Button("skip", overlay, "Пропустить"), 540, 320, 160, 36));
            Type beat = typeof(IntroCutsceneView);
            // Index i from 0 gives pages and panels beat1 to beat4 and artwork intro1 to intro4.
            // Odd indices, the second and fourth lines, get the ЛИРА speaker with the hologram
            // flag, and even indices get the dispatcher. Only the first beat uses the Transmission
            // cue, and only the second has a voice clip.
            Wire(view, "beats", Lines.Select((line, i) =>
            {
                RectTransform page = Stretch(UiNode($"beat{i + 1}.page", frame));
                var panel = Stretch(UiNode($"beat{i + 1}.panel", page, typeof(CutscenePanel))).GetComponent<CutscenePanel>();
                Wire(panel, "artwork", Texture($"intro{i + 1}", 1024));
                // Only the fourth outline point changes between beats; its x is 40 + 20·i, so 40,
                // 60, 80 and 100.
                Wire(panel, "outline", new[] { new Vector2(24, 30), new Vector2(1000, 12), new Vector2(1010, 990), new Vector2(40 + i * 20, 1000), new Vector2(12, 512) });
                // Every page starts hidden.
                page.gameObject.SetActive(false);
                return Make(beat, "Beat", "page", page.gameObject, "panel", panel, "heading", $"Глава {i + 1}",
                    "speaker", i % 2 == 1 ? "ЛИРА" : "ДИСПЕТЧЕР", "portrait", Sprite($"portrait{i + 1}"), "hologram", i % 2 == 1,
                    "line", line, "duration", 7f, "cue", i == 0 ? AudioCue.Transmission : AudioCue.Reveal,
                    "voice", i == 1 ? Clip("intro02", 8) : null);
            }).ToArray());
            overlay.gameObject.SetActive(false);
            return view;
        }

        private static CreditsRollView Credits(Transform canvas, MainMenuView menu)
        {
            CreditsRollView view = CreditsRoll("creditsRoll", canvas, "menu");
            // The close button is a child of the credits view but is passed to the main menu view,
            // not to credits.
            Wire(menu, "closeCredits", At(Button("closeCredits", view.transform, "×"), 560, 320, 40, 40));
            view.gameObject.SetActive(false);
            return view;
        }
    }
}
