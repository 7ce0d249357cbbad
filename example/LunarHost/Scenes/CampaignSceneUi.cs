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

        private static T Put<T>(T component, float x, float y, float w, float h) where T : Component => At(component, x, y, w, h);

        private static void Ui(Transform root, PhaseOneController phase, LaunchFinale finale)
        {
            Transform canvas = Canvas("canvas", root).transform;
            canvas.gameObject.AddComponent<UISoundFeedback>();
            ScenePortal portal = Portal(canvas);
            var hud = Stretch(UiNode("hud", canvas, typeof(PhaseOneHud))).GetComponent<PhaseOneHud>();
            RectTransform production = Stretch(UiNode("productionPanel", hud.transform));
            W(hud, "phase", phase, "finale", finale, "productionPanel", production.gameObject);

            RectTransform goals = Put(UiNode("objectivePanel", production, typeof(ConsoleFrame)), 500, 200, 260, 205);
            RectTransform oxygenBar = Put(UiNode("oxygenBar", goals), 0, -40, 240, 8);
            RectTransform peak = Put(UiNode("peakPanel", goals, typeof(ConsoleFrame)), 0, -256, 260, 196);
            Button circuit = Put(Button("circuit", peak, ""), 0, 70, 240, 32);
            W(hud, "stageLabel", Put(Text("stageLabel", goals, ""), 0, 80, 240, 24), "objective", Put(Text("objective", goals, ""), 0, 30, 240, 80),
                "samplesMeter", Put(Image("samplesMeter", goals), 0, -25, 240, 8), "oxygenMeter", Stretch(Image("oxygenMeter", oxygenBar).rectTransform).GetComponent<Image>(),
                "peakPanel", peak.gameObject, "circuit", circuit, "circuitLabel", Label(circuit),
                "traffic", Put(Text("hud.traffic", peak, ""), 0, -10, 240, 110), "objectiveAction", Put(Button("objectiveAction", peak, ""), 0, -80, 240, 32));
            string[] builds = { "drill", "processor", "solar", "iceDrill", "relay", "electrolyzer" };
            for (int i = 0; i < builds.Length; i++) Wire(hud, builds[i], Put(Button(builds[i], production, builds[i]), -450 + i * 180, -320, 170, 40));
            W(hud, "resources", Put(Text("resources", production, ""), -400, 320, 460, 50), "status", Put(Text("status", production, ""), 0, 270, 760, 40));

            RectTransform inspector = Put(UiNode("inspector", production, typeof(ConsoleFrame)), -480, -20, 300, 480);
            W(hud, "inspector", inspector.gameObject, "selection", Put(Text("selection", inspector, ""), 0, 215, 280, 40));
            string[] angles = { "low", "standard", "high" }, angleLabels = { "30°", "45°", "70°" };
            for (int i = 0; i < 3; i++) Wire(hud, angles[i], Put(Button(angles[i], inspector, angleLabels[i]), -90 + i * 90, 175, 80, 30));
            foreach (var (name, y) in new[] { ("link", 135), ("recipe", 100), ("standby", 65) })
            {
                Button button = Put(Button(name, inspector, ""), 0, y, 260, 30);
                W(hud, name, button, name + "Label", Label(button));
            }

            var tools = Stretch(UiNode("tools", canvas, typeof(CampaignToolsView))).GetComponent<CampaignToolsView>();
            RectTransform aiming = Put(UiNode("aimingPanel", inspector), 0, -90, 280, 200);
            Button dispatch = Put(Button("dispatchMode", tools.transform, ""), -560, 250, 150, 32);
            RectTransform tutorial = Put(UiNode("tutorial", production, typeof(ConsoleFrame)), 0, 190, 640, 90);
            RectTransform pausePanel = Panel("pausePanel", canvas);
            W(tools, "phase", phase, "portal", portal, "pausePanel", pausePanel.gameObject, "tutorial", tutorial.gameObject, "aimingPanel", aiming.gameObject,
                "pause", Put(Button("pause", canvas, "Пауза"), 600, 330, 70, 36),
                "resume", Put(Button("resume", pausePanel, "Продолжить"), 0, 60, 260, 44), "save", Put(Button("save", pausePanel, "Сохранить"), 0, 0, 260, 44),
                "menu", Put(Button("menu", pausePanel, "Сохранить и выйти"), 0, -60, 260, 44), "saveStatus", Put(Text("saveStatus", pausePanel, "Пауза"), 0, 130, 600, 40),
                "instruction", Put(Text("instruction", tutorial, ""), 0, 15, 600, 50), "dismiss", Put(Button("dismiss", tutorial, "Пропустить"), 240, -30, 140, 28),
                "demolish", Put(Button("demolish", inspector, "Разобрать"), 0, 30, 260, 30),
                "bufferStatus", Put(Text("bufferStatus", inspector, ""), 0, 0, 260, 24), "routeStatus", Put(Text("routeStatus", inspector, ""), 0, -20, 260, 24),
                "turnLeft", Put(Button("turnLeft", aiming, "◀ J"), -90, 80, 80, 30), "turnRight", Put(Button("turnRight", aiming, "L ▶"), 90, 80, 80, 30),
                "aimStatus", Put(Text("aimStatus", aiming, ""), 0, 45, 260, 24), "shotPower", Put(Slider("shotPower", aiming, 1, 20, 8), 0, 15, 260, 20),
                "powerValue", Put(Text("powerValue", aiming, ""), 0, -10, 260, 24), "testShot", Put(Button("testShot", tools.transform, "Автонастройка"), -560, 210, 150, 32),
                "fire", Put(Button("fire", aiming, "Выстрелить"), 0, -50, 200, 30), "dispatchMode", dispatch, "dispatchModeLabel", Label(dispatch));
            pausePanel.gameObject.SetActive(false);

            RectTransform finalePanel = Stretch(UiNode("finalePanel", hud.transform));
            Wire(hud, "finalePanel", finalePanel.gameObject);
            FinaleControls(finalePanel, finale);
            finalePanel.gameObject.SetActive(false);

            var radio = Put(UiNode("radio", canvas, typeof(RadioView)), 380, 330, 300, 40).GetComponent<RadioView>();
            W(radio, "station", Put(Text("station", radio.transform, "Радио"), -60, 0, 180, 30),
                "power", Put(Button("power", radio.transform, "Вкл"), 70, 0, 60, 30), "next", Put(Button("radio.next", radio.transform, "»"), 130, 0, 40, 30));

            CreditsRollView credits = Credits(canvas, portal);
            StoryCutsceneView story = Story(canvas, credits);
            Comms(canvas, phase, finale, story);
            portal.transform.SetAsLastSibling();
        }

        private static TMP_Text Label(Button button) => button.GetComponentInChildren<TMP_Text>(true);

        private static void FinaleControls(Transform panel, LaunchFinale finale)
        {
            var view = Put(UiNode("finaleHud", panel, typeof(FinaleHud), typeof(ConsoleFrame)), 480, 0, 300, 360).GetComponent<FinaleHud>();
            RectTransform shot = Put(UiNode("shotControls", view.transform), 0, -40, 280, 160);
            W(view, "finale", finale, "title", Put(Text("title", view.transform, ""), 0, 150, 280, 40), "hint", Put(Text("hint", view.transform, ""), 0, 90, 280, 70),
                "shotControls", shot.gameObject, "launch", Put(Button("launch", view.transform, ""), 0, -150, 280, 40),
                "low", Put(Button("finale.low", shot, "30°"), -90, 60, 80, 30), "standard", Put(Button("finale.standard", shot, "45°"), 0, 60, 80, 30),
                "high", Put(Button("finale.high", shot, "70°"), 90, 60, 80, 30), "power", Put(Slider("finale.power", shot, .4f, 1f, .7f), 0, 20, 260, 20),
                "powerLabel", Put(Text("finale.powerLabel", shot, ""), 0, -10, 260, 24), "fire", Put(Button("finale.fire", shot, "Выстрелить стройблоком"), 0, -55, 260, 34));
        }

        private static void Comms(Transform canvas, PhaseOneController phase, LaunchFinale finale, StoryCutsceneView story)
        {
            var comms = Stretch(UiNode("comms", canvas, typeof(MissionCommsView))).GetComponent<MissionCommsView>();
            RectTransform card = Put(UiNode("card", comms.transform, typeof(CanvasGroup), typeof(ConsoleFrame)), -300, -230, 560, 110);
            Type owner = typeof(MissionCommsView);
            object[] lines = CommsLines.Select(entry => entry.Split('|')).Select(part => Make(owner, "CommsLine", "id", part[0],
                "text", part[2], "ai", !part[1].Contains('d'), "alert", part[1].Contains('a'), "concerned", part[1].Contains('c'))).ToArray();
            W(comms, "phase", phase, "traffic", Wired<CargoTraffic>(phase, "traffic"), "finale", finale, "card", card.GetComponent<CanvasGroup>(),
                "story", story, "portrait", Put(Image("portrait", card), -220, 0, 90, 90), "hologramMaterial", Material("hologram"),
                "speaker", Put(Text("speaker", card, ""), 50, 35, 420, 24), "line", Put(Text("line", card, ""), 50, -10, 420, 60),
                "lira", Sprite("lira"), "liraAlert", Sprite("liraAlert"), "dispatcher", Sprite("dispatcher"),
                "dispatcherConcerned", Sprite("dispatcherConcerned"), "dispatcherAlert", Sprite("dispatcherAlert"), "lines", lines);
        }

        private static StoryCutsceneView Story(Transform canvas, CreditsRollView credits)
        {
            var story = Panel("story", canvas).gameObject.AddComponent<StoryCutsceneView>();
            var illustration = Stretch(UiNode("illustration", story.transform, typeof(RawImage))).GetComponent<RawImage>();
            var parallax = Put(UiNode("parallax", story.transform, typeof(RawImage), typeof(RectMask2D), typeof(CutsceneParallax)), 0, 60, 1100, 520).GetComponent<CutsceneParallax>();
            var foreground = Stretch(UiNode("foreground", parallax.transform, typeof(RawImage))).GetComponent<RawImage>();
            var mask = Stretch(UiNode("panelMask", parallax.transform, typeof(CutsceneLayerMask))).GetComponent<CutsceneLayerMask>();
            object[] frames = Enumerable.Range(3, 6).Select(f => Make(typeof(CutsceneParallax), "Frame", "background", Texture($"frame{f}.back"),
                "foreground", Texture($"frame{f}.front"), "travel", new Vector2(.04f * (f % 2 == 0 ? 1 : -1), .02f), "foregroundZoom", 1.065f)).ToArray();
            W(parallax, "frames", frames, "foreground", foreground, "panelMask", mask);
            var panel = Put(UiNode("panel", story.transform, typeof(CutscenePanel)), 420, 200, 300, 170).GetComponent<CutscenePanel>();
            W(panel, "artwork", Texture("panel"), "outline", new[] { V2(0, 0), V2(4, 0), V2(3.6f, 4), V2(0, 4) });
            Button next = Put(Button("story.next", story.transform, "Далее"), 520, -300, 160, 44);
            W(story, "artwork", Enumerable.Range(3, 6).Select(f => Texture($"frame{f}")).ToArray(), "illustration", illustration, "parallax", parallax,
                "portrait", Put(Image("story.portrait", story.transform), -520, -270, 96, 96), "hologramMaterial", Material("hologram"),
                "speaker", Put(Text("story.speaker", story.transform, ""), -300, -250, 300, 30), "subtitle", Put(Text("subtitle", story.transform, ""), 80, -290, 760, 60),
                "next", next, "skip", Put(Button("skip", story.transform, "Пропустить"), 540, 320, 160, 36), "credits", credits);
            story.gameObject.SetActive(false);
            return story;
        }

        private static Vector2 V2(float x, float y) => new Vector2(x, y);

        private static CreditsRollView Credits(Transform canvas, ScenePortal portal)
        {
            var view = Panel("credits", canvas).gameObject.AddComponent<CreditsRollView>();
            W(view, "teamCredits", TextFile("<b>Лунная база</b>\n" + string.Join("\n", Enumerable.Range(1, 36).Select(i => $"Участник команды {i} — роль {i}"))),
                "licenses", TextFile("Музыка и материалы\n" + string.Join("\n", Enumerable.Range(1, 40).Select(i => $"Источник {i}: лицензия CC BY 4.0, автор {i}"))));
            var scroll = Put(UiNode("scroll", view.transform, typeof(ScrollRect)), 0, 20, 900, 560).GetComponent<ScrollRect>();
            RectTransform viewport = Stretch(UiNode("viewport", scroll.transform, typeof(RectMask2D)));
            TMP_Text text = Text("text", viewport, "");
            RectTransform rect = text.rectTransform;
            rect.anchorMin = V2(0, 1);
            rect.anchorMax = Vector2.one;
            rect.pivot = V2(.5f, 1);
            rect.offsetMin = V2(24, -600);
            rect.offsetMax = V2(-24, 0);
            scroll.viewport = viewport;
            scroll.content = rect;
            Button sources = Put(Button("sources", view.transform, "Музыка и материалы"), 200, -320, 260, 40);
            W(view, "text", text, "scroll", scroll, "close", Put(Button("close", view.transform, "Закрыть"), 380, 320, 160, 40),
                "menu", Put(Button("credits.menu", view.transform, "В меню"), -200, -320, 200, 40), "sources", sources,
                "sourcesLabel", Label(sources), "portal", portal);
            view.gameObject.SetActive(false);
            return view;
        }
    }
}
