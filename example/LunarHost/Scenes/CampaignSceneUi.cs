// Host for the AlneLin lunar base game: scene LunarPhaseOne (the campaign) built in code — HUD, tools, comms, story and credits.
using System;
using System.Linq;
using AlneLin.Prototype;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LunarHost
{
    using static SceneKit;

    public static partial class CampaignScene
    {
        // id | flags (d: dispatcher, not the AI; a: alert; c: concerned) | placeholder text
        private static readonly string[] CommsLines =
        {
            "rad01|d|rad01 · Связь с Землёй установлена. Начинайте.", "rad02||rad02 · Первое здание готово.",
            "rad03||rad03 · Стройплощадка принята.", "rad04|c|rad04 · Груз вернулся в буфер.",
            "rad05|dc|rad05 · Снова промах. Проверьте дугу.", "rad06||rad06 · Угол пуска изменён.",
            "rad07|a|rad07 · Столкновение грузов.", "rad08|da|rad08 · Ещё одно столкновение.",
            "rad09|a|rad09 · Перегрузка сети.", "rad10|dc|rad10 · Снова перегрузка.",
            "rad11||rad11 · Панель в тени даёт мало энергии.", "rad12|d|rad12 · Фаза 2 открыта.",
            "rad13||rad13 · Лёд ждёт в кратере.", "rad14||rad14 · Лёд дошёл до ретранслятора.",
            "rad15|d|rad15 · Ретранслятор передаёт лёд дальше.", "rad16|d|rad16 · Фаза 3 открыта.",
            "rad17|dc|rad17 · В небе тесно.", "rad18|d|rad18 · Фиксатор сбит.",
            "cs06||cs06 · Посадка завершена.", "cs07|d|cs07 · Добро пожаловать на плато.",
            "cs08||cs08 · Первый реголит дошёл.", "cs09|d|cs09 · Линия работает.",
            "cs10|d|cs10 · Квота выполнена.", "cs11||cs11 · Груз загружен.",
            "cs12|a|cs12 · Фиксатор башни заклинило.", "cs13|da|cs13 · Ракета не уйдёт.",
            "cs14||cs14 · Собьём фиксатор блоком.", "cs15|d|cs15 · Цельтесь точно.",
            "cs16||cs16 · Последний взгляд на базу.", "cs17|d|cs17 · Взлёт.",
            "cs18||cs18 · Курс домой.", "cs19|d|cs19 · Эпилог."
        };

        /// <summary>
        /// Builds the campaign canvas under `root` and gives the existing phase controller and
        /// finale to the views that use them. The build order follows the data: credits are built
        /// before the story that receives them, and the story before comms, which is given the
        /// story.
        /// </summary>
        private static void Ui(Transform root, PhaseOneController phase, LaunchFinale finale)
        {
            Transform canvas = Canvas("canvas", root).transform;
            canvas.gameObject.AddComponent<UISoundFeedback>();
            // The portal is created first so the same instance can be passed to the tools view and
            // to credits. It is moved to the end of the canvas children at the finish.
            ScenePortal portal = Portal(canvas);
            var hud = Stretch(UiNode("hud", canvas, typeof(PhaseOneHud))).GetComponent<PhaseOneHud>();
            // The objective panel, build buttons, inspector and tutorial are parented to this
            // panel, not to the canvas.
            RectTransform production = Stretch(UiNode("productionPanel", hud.transform));
            W(hud, "phase", phase, "finale", finale, "productionPanel", production.gameObject);

            RectTransform goals = At(UiNode("objectivePanel", production, typeof(ConsoleFrame)), 500, 200, 260, 205);
            RectTransform oxygenBar = At(UiNode("oxygenBar", goals), 0, -40, 240, 8);
            RectTransform peak = At(UiNode("peakPanel", goals, typeof(ConsoleFrame)), 0, -256, 260, 196);
            // The circuit button is created with an empty label. Its text object is fetched
            // through Label and passed alongside it under "circuitLabel".
            Button circuit = At(Button("circuit", peak, ""), 0, 70, 240, 32);
            // The oxygen meter is stretched inside oxygenBar. The traffic text is named
            // "hud.traffic" while it is passed under the key "traffic".
            W(hud, "stageLabel", At(Text("stageLabel", goals, ""), 0, 80, 240, 24), "objective", At(Text("objective", goals, ""), 0, 30, 240, 80),
                "samplesMeter", At(Image("samplesMeter", goals), 0, -25, 240, 8), "oxygenMeter", Stretch(Image("oxygenMeter", oxygenBar).rectTransform).GetComponent<Image>(),
                "peakPanel", peak.gameObject, "circuit", circuit, "circuitLabel", Label(circuit),
                "traffic", At(Text("hud.traffic", peak, ""), 0, -10, 240, 110), "objectiveAction", At(Button("objectiveAction", peak, ""), 0, -80, 240, 32));
            // Each id serves three purposes: object name, button text and wiring key. The
            // horizontal value runs -450, -270, -90, 90, 270, 450 across the row.
            string[] builds = { "drill", "processor", "solar", "iceDrill", "relay", "electrolyzer" };
            for (int i = 0; i < builds.Length; i++) Wire(hud, builds[i], At(Button(builds[i], production, builds[i]), -450 + i * 180, -320, 170, 40));
            W(hud, "resources", At(Text("resources", production, ""), -400, 320, 460, 50), "status", At(Text("status", production, ""), 0, 270, 760, 40));

            RectTransform inspector = At(UiNode("inspector", production, typeof(ConsoleFrame)), -480, -20, 300, 480);
            W(hud, "inspector", inspector.gameObject, "selection", At(Text("selection", inspector, ""), 0, 215, 280, 40));
            // The names and visible labels are paired by index: low shows 30°, standard 45° and
            // high 70°.
            string[] angles = { "low", "standard", "high" }, angleLabels = { "30°", "45°", "70°" };
            for (int i = 0; i < 3; i++) Wire(hud, angles[i], At(Button(angles[i], inspector, angleLabels[i]), -90 + i * 90, 175, 80, 30));
            // Each of these buttons is passed with a companion text under name + "Label", for
            // example "linkLabel".
            foreach (var (name, y) in new[] { ("link", 135), ("recipe", 100), ("standby", 65) })
            {
                Button button = At(Button(name, inspector, ""), 0, y, 260, 30);
                W(hud, name, button, name + "Label", Label(button));
            }

            // The tools view hangs off the canvas. Its dispatchMode and testShot buttons are
            // parented to it, while the rest of its controls sit in the inspector, the aiming
            // panel, the tutorial or the pause panel.
            var tools = Stretch(UiNode("tools", canvas, typeof(CampaignToolsView))).GetComponent<CampaignToolsView>();
            // The aiming panel is a child of the inspector, so it is hidden whenever the inspector
            // is inactive.
            RectTransform aiming = At(UiNode("aimingPanel", inspector), 0, -90, 280, 200);
            Button dispatch = At(Button("dispatchMode", tools.transform, ""), -560, 250, 150, 32);
            RectTransform tutorial = At(UiNode("tutorial", production, typeof(ConsoleFrame)), 0, 190, 640, 90);
            RectTransform pausePanel = Panel("pausePanel", canvas);
            W(tools, "phase", phase, "portal", portal, "pausePanel", pausePanel.gameObject, "tutorial", tutorial.gameObject, "aimingPanel", aiming.gameObject,
                "pause", At(Button("pause", canvas, "Пауза"), 600, 330, 70, 36),
                "resume", At(Button("resume", pausePanel, "Продолжить"), 0, 60, 260, 44), "save", At(Button("save", pausePanel, "Сохранить"), 0, 0, 260, 44),
                "menu", At(Button("menu", pausePanel, "Сохранить и выйти"), 0, -60, 260, 44), "saveStatus", At(Text("saveStatus", pausePanel, "Пауза"), 0, 130, 600, 40),
                "instruction", At(Text("instruction", tutorial, ""), 0, 15, 600, 50), "dismiss", At(Button("dismiss", tutorial, "Пропустить"), 240, -30, 140, 28),
                "demolish", At(Button("demolish", inspector, "Разобрать"), 0, 30, 260, 30),
                "bufferStatus", At(Text("bufferStatus", inspector, ""), 0, 0, 260, 24), "routeStatus", At(Text("routeStatus", aiming, ""), 0, -80, 260, 24),
                "turnLeft", At(Button("turnLeft", aiming, "◀ J"), -90, 80, 80, 30), "turnRight", At(Button("turnRight", aiming, "L ▶"), 90, 80, 80, 30),
                "aimStatus", At(Text("aimStatus", aiming, ""), 0, 45, 260, 24), "shotPower", At(Slider("shotPower", aiming, 1, 20, 8), 0, 15, 260, 20),
                "powerValue", At(Text("powerValue", aiming, ""), 0, -10, 260, 24), "testShot", At(Button("testShot", tools.transform, "Автонастройка"), -560, 210, 150, 32),
                "fire", At(Button("fire", aiming, "Выстрелить"), 0, -50, 200, 30), "dispatchMode", dispatch, "dispatchModeLabel", Label(dispatch));
            // The pause panel starts hidden; only the pause button sits directly on the canvas.
            pausePanel.gameObject.SetActive(false);

            // The finale panel is a sibling of productionPanel under the hud. It is filled by
            // FinaleControls and then hidden.
            RectTransform finalePanel = Stretch(UiNode("finalePanel", hud.transform));
            Wire(hud, "finalePanel", finalePanel.gameObject);
            FinaleControls(finalePanel, finale);
            finalePanel.gameObject.SetActive(false);

            // The radio's next button is named "radio.next", which keeps it apart by name from the
            // story's "story.next".
            var radio = At(UiNode("radio", canvas, typeof(RadioView)), 380, 330, 300, 40).GetComponent<RadioView>();
            W(radio, "station", At(Text("station", radio.transform, "Радио"), -60, 0, 180, 30),
                "power", At(Button("power", radio.transform, "Вкл"), 70, 0, 60, 30), "next", At(Button("radio.next", radio.transform, "»"), 130, 0, 40, 30));

            // Credits come first because the story is given them, and the story is built before
            // Comms because comms is given the story.
            CreditsRollView credits = Credits(canvas, portal);
            StoryCutsceneView story = Story(canvas, credits);
            Comms(canvas, phase, finale, story);
            // As the last sibling, the portal is drawn above every other canvas child, including
            // views added after it.
            portal.transform.SetAsLastSibling();
        }

        /// <summary>
        /// The search includes inactive children and returns the first TMP_Text found under the
        /// button.
        /// </summary>
        private static TMP_Text Label(Button button) => button.GetComponentInChildren<TMP_Text>(true);

        /// <summary>
        /// Object names carry a "finale." prefix while the keys stay plain. This lets Find by name
        /// tell these controls apart from the inspector's low, standard, high and fire buttons.
        /// </summary>
        private static void FinaleControls(Transform panel, LaunchFinale finale)
        {
            var view = At(UiNode("finaleHud", panel, typeof(FinaleHud), typeof(ConsoleFrame)), 480, 0, 300, 360).GetComponent<FinaleHud>();
            RectTransform shot = At(UiNode("shotControls", view.transform), 0, -40, 280, 160);
            W(view, "finale", finale, "title", At(Text("title", view.transform, ""), 0, 150, 280, 40), "hint", At(Text("hint", view.transform, ""), 0, 90, 280, 70),
                "shotControls", shot.gameObject, "launch", At(Button("launch", view.transform, ""), 0, -150, 280, 40),
                "low", At(Button("finale.low", shot, "30°"), -90, 60, 80, 30), "standard", At(Button("finale.standard", shot, "45°"), 0, 60, 80, 30),
                "high", At(Button("finale.high", shot, "70°"), 90, 60, 80, 30), "power", At(Slider("finale.power", shot, .4f, 1f, .7f), 0, 20, 260, 20),
                "powerLabel", At(Text("finale.powerLabel", shot, ""), 0, -10, 260, 24), "fire", At(Button("finale.fire", shot, "Выстрелить стройблоком"), 0, -55, 260, 34));
        }

        private static void Comms(Transform canvas, PhaseOneController phase, LaunchFinale finale, StoryCutsceneView story)
        {
            var comms = Stretch(UiNode("comms", canvas, typeof(MissionCommsView))).GetComponent<MissionCommsView>();
            // The card carries a CanvasGroup, and that group is what is passed as "card". Show
            // hides the card's texts while the group's alpha is 0.
            RectTransform card = At(UiNode("card", comms.transform, typeof(CanvasGroup), typeof(ConsoleFrame)), -300, -230, 560, 110);
            Type owner = typeof(MissionCommsView);
            // Each entry is split into id, flags and text, and flag letters become booleans.
            // "rad05|dc|..." gives ai false, alert false and concerned true. "rad07|a|..." gives
            // ai true and alert true.
            object[] lines = CommsLines.Select(entry => entry.Split('|')).Select(part => Make(owner, "CommsLine", "id", part[0],
                "text", part[2], "ai", !part[1].Contains('d'), "alert", part[1].Contains('a'), "concerned", part[1].Contains('c'))).ToArray();
            // The traffic object is not built here; it is read back from the phase controller's
            // "traffic" field through Wired.
            W(comms, "phase", phase, "traffic", Wired<CargoTraffic>(phase, "traffic"), "finale", finale, "card", card.GetComponent<CanvasGroup>(),
                "story", story, "portrait", At(Image("portrait", card), -220, 0, 90, 90), "hologramMaterial", Material("hologram"),
                "speaker", At(Text("speaker", card, ""), 50, 35, 420, 24), "line", At(Text("line", card, ""), 50, -10, 420, 60),
                "lira", Sprite("lira"), "liraAlert", Sprite("liraAlert"), "dispatcher", Sprite("dispatcher"),
                "dispatcherConcerned", Sprite("dispatcherConcerned"), "dispatcherAlert", Sprite("dispatcherAlert"), "lines", lines);
        }

        private static StoryCutsceneView Story(Transform canvas, CreditsRollView credits)
        {
            var story = Panel("story", canvas).gameObject.AddComponent<StoryCutsceneView>();
            var illustration = Stretch(UiNode("illustration", story.transform, typeof(RawImage))).GetComponent<RawImage>();
            // The parallax node has its own RawImage and a RectMask2D. The foreground image and
            // the panel mask are its children, so they are clipped by it.
            var parallax = At(UiNode("parallax", story.transform, typeof(RawImage), typeof(RectMask2D), typeof(CutsceneParallax)), 0, 60, 1100, 520).GetComponent<CutsceneParallax>();
            var foreground = Stretch(UiNode("foreground", parallax.transform, typeof(RawImage))).GetComponent<RawImage>();
            var mask = Stretch(UiNode("panelMask", parallax.transform, typeof(CutsceneLayerMask))).GetComponent<CutsceneLayerMask>();
            // Range(3, 6) yields frames 3 to 8. Horizontal travel alternates by parity: frame 3
            // gets (-0.04, 0.02) and frame 4 gets (0.04, 0.02). Each frame loads a "back" and a
            // "front" texture.
            object[] frames = Enumerable.Range(3, 6).Select(f => Make(typeof(CutsceneParallax), "Frame", "background", Texture($"frame{f}.back"),
                "foreground", Texture($"frame{f}.front"), "travel", new Vector2(.04f * (f % 2 == 0 ? 1 : -1), .02f), "foregroundZoom", 1.065f)).ToArray();
            W(parallax, "frames", frames, "foreground", foreground, "panelMask", mask);
            var panel = At(UiNode("panel", story.transform, typeof(CutscenePanel)), 420, 200, 300, 170).GetComponent<CutscenePanel>();
            // A four-point outline whose top edge is shorter, with x reaching 3.6 instead of 4.
            W(panel, "artwork", Texture("panel"), "outline", new[] { V2(0, 0), V2(4, 0), V2(3.6f, 4), V2(0, 4) });
            Button next = At(Button("story.next", story.transform, "Далее"), 520, -300, 160, 44);
            // The artwork uses the same frames, 3 to 8, in the same order, so the k-th artwork and
            // the k-th parallax frame share one frame number.
            W(story, "artwork", Enumerable.Range(3, 6).Select(f => Texture($"frame{f}")).ToArray(), "illustration", illustration, "parallax", parallax,
                "portrait", At(Image("story.portrait", story.transform), -520, -270, 96, 96), "hologramMaterial", Material("hologram"),
                "speaker", At(Text("story.speaker", story.transform, ""), -300, -250, 300, 30), "subtitle", At(Text("subtitle", story.transform, ""), 80, -290, 760, 60),
                "next", next, "skip", At(Button("skip", story.transform, "Пропустить"), 540, 320, 160, 36), "credits", credits);
            // The story view starts hidden and returns with its credits already attached.
            story.gameObject.SetActive(false);
            return story;
        }

        private static Vector2 V2(float x, float y) => new Vector2(x, y);

        private static CreditsRollView Credits(Transform canvas, ScenePortal portal)
        {
            CreditsRollView view = CreditsRoll("credits", canvas, "credits.menu");
            // Credits get the shared portal before being hidden.
            Wire(view, "portal", portal);
            view.gameObject.SetActive(false);
            return view;
        }
    }
}
