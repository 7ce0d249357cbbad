/*
 * Drives the LunarPhaseOne scene with typed commands and checks pause and save, the finale, story
 * chapters and radio lines, HUD text, scene presentation and the Hard rules. Most tests build a
 * CampaignSave and hand it to Continue, which writes it and sets ContinueRequested before loading
 * the scene. Each test then reads the outcome from the host's screen dump, from scene objects or
 * from the save file. Text returns only one line of that dump, so Full is used for labels that
 * span several lines. HostTest gives each test its own data folder and resets difficulty and the
 * continue flag, so setting either stays within one test.
 */
using System.IO;
using System.Linq;
using AlneLin.Prototype;
using TMPro;
using UnityEngine;
using Xunit;
using static AlneLin.Prototype.BuildingKind;

namespace LunarHost.Tests
{
    /// <summary>Jobs 14-18 (pause and save, finale, comms and story, HUD, presentation), then the save, finale and Hard rules they rest on.</summary>
    public sealed class CampaignStoryTests : HostTest
    {
        /// <summary>
        /// These cells are the drill and processor spots used by the saves below. Tests select the
        /// buildings there by aiming at -10 2 -6 and -4 2 -8.
        /// </summary>
        private static readonly Vector2Int DrillCell = new Vector2Int(-6, -4), ProcessorCell = new Vector2Int(-3, -5);
        /// <summary>
        /// An empty building list for saves that need a stage and counters but no base.
        /// </summary>
        private static readonly BuildingSave[] None = new BuildingSave[0];
        /// <summary>
        /// These are the exact prefixes of the objective text's sample and oxygen lines. Oxygen
        /// starts with a newline, so joining the two gives the two-line phase 2 and phase 3
        /// objective.
        /// </summary>
        private const string Samples = "<sprite name=\"MineralSample\"> Образцы  ", Oxygen = "\n<sprite name=\"Oxygen\"> Кислород  ";

        /// <summary>
        /// Builds a minimal building save with standard angles and a sample recipe. The default
        /// target of -1 matches what a loaded save gives a building whose target field is missing,
        /// as RuleTests expects.
        /// </summary>
        private static BuildingSave B(BuildingKind kind, Vector2Int cell, int target = -1, int stock = 0) =>
            new BuildingSave { kind = kind, cell = cell, target = target, angle = LaunchAngle.Standard, blockAngle = LaunchAngle.Standard,
                production = new ProductionSave { stock = stock, recipe = CargoType.MineralSample } };

        /// <summary>
        /// Writing the save before setting ContinueRequested and starting the scene makes the scene
        /// load from this save rather than open a new campaign.
        /// </summary>
        private static PhaseOneController Continue(CampaignSave save)
        {
            CampaignSaveStore.Write(save);
            CampaignSaveStore.ContinueRequested = true;
            Start("LunarPhaseOne");
            return One<PhaseOneController>();
        }

        /// <summary>
        /// Reads the TMP_Text component directly. Text splits the screen dump at newlines and would
        /// return only the first line of a multi-line label.
        /// </summary>
        private static string Full(string name) => Host.Find<TMP_Text>(name, null)?.text;
        /// <summary>
        /// Counts active objects with this exact name, for example the four suggested footprint
        /// edges shown while a drill is being placed.
        /// </summary>
        private static int Active(string name) => Host.ActiveObjects().Count(node => node.name == name);
        /// <summary>
        /// Passing true includes inactive children. First throws if the name is missing, which
        /// fails the test.
        /// </summary>
        private static Transform Child(Component owner, string name) => owner.GetComponentsInChildren<Transform>(true).First(node => node.name == name);
        /// <summary>
        /// This is the same file name RuleTests writes and corrupts, inside the per-test data
        /// folder.
        /// </summary>
        private string SavePath => Path.Combine(DataFolder, "lunar-campaign.json");

        // A chapter waits for the comms card on screen: wait for it, skip it, return its first line.
        private static string SkipChapter()
        {
            // Polls for up to 30 × 0.5 s = 15 s. If no card appears, shown stays null and escape
            // is still sent.
            for (int i = 0; i < 30 && Text("subtitle") == null; i++) Run("wait 0.5");
            var shown = Text("subtitle");
            Run("key escape", "wait 0.1");
            return shown;
        }

        [Fact]
        public void PauseSaveAndContinueKeepTheCampaign()
        {
            // The loaded base has 14 blocks and two buildings that carry every production and
            // route field, so the byte-for-byte JSON check below covers each field the save keeps.
            var saved = new CampaignSave
            {
                stage = 2, blocks = 14, samples = 6, oxygen = 2, producedBlock = true, regolithDelivered = true, automaticDispatch = false,
                tutorialDismissed = true, iceSampleBaseline = 4, collisions = 1, buildings = new[]
                {
                    new BuildingSave { kind = Drill, cell = DrillCell, target = 1, angle = LaunchAngle.High, blockAngle = LaunchAngle.Standard,
                        heading = 100, power = 9.3f, standby = true, production = new ProductionSave { stock = 2, time = 1.25f } },
                    new BuildingSave { kind = Processor, cell = ProcessorCell, angle = LaunchAngle.Low, heading = 250, power = 6,
                        blockAngle = LaunchAngle.Standard, blockHeading = 40, blockPower = 7.5f, exportBound = true, blockBound = true, standby = true,
                        production = new ProductionSave { stock = 3, time = 2, processing = true, recipe = CargoType.ConstructionBlock,
                            activeRecipe = CargoType.ConstructionBlock, sampleOutput = 1, blockOutput = 2 } }
                }
            };
            // The save's hardMode is false, so the assertion below expecting Hard to be false
            // shows that a continued campaign takes its difficulty from the save, not from the
            // flag set before it.
            CampaignDifficulty.Hard = true;
            var phase = Continue(saved);
            // Escape skips the opening card, then the solar panel is placed, giving exactly one
            // site in progress. With automaticDispatch false the dispatch label reads manual
            // launch.
            Run("wait 0.5", "key escape", "wait 0.5", "click solar", "aim 8 0 -12", "left");
            Assert.Equal((false, "Ручной пуск", 1), (CampaignDifficulty.Hard, Text("dispatchModeLabel"), phase.SitesInProgress));

            Run("click pause");
            // Time.time is captured just after pausing. With timeScale 0 it must still equal this
            // value after two real seconds, and the construction site count must not change.
            float now = Time.time;
            Run("wait 2");
            Assert.Equal((0f, now, 1, "Пауза"), (Time.timeScale, Time.time, phase.SitesInProgress, Text("saveStatus")));
            Run("click resume");
            Assert.Equal((1f, null), (Time.timeScale, Text("saveStatus")));

            // The file is not written at once. The status says current flights are being finished,
            // and Read still returns the old file with two buildings.
            Run("click pause", "click save");
            Assert.Equal((true, "Завершаем текущие рейсы и сохраняем…", 2), (phase.Saving, Text("saveStatus"), CampaignSaveStore.Read().buildings.Length));
            Run("wait 6");
            // After saving, the game stays paused at timeScale 0.
            Assert.Equal(("Прогресс сохранён", 0f), (Text("saveStatus"), Time.timeScale));
            var written = CampaignSaveStore.Read();
            // Blocks go from 14 to 12 after the solar panel was placed. Every other counter must
            // come back exactly as loaded.
            Assert.Equal((2, 12, 6, 2, 4, 1, false, true, true), (written.stage, written.blocks, written.samples, written.oxygen,
                written.iceSampleBaseline, written.collisions, written.automaticDispatch, written.tutorialDismissed, written.producedBlock));
            for (int i = 0; i < 2; i++)
                Assert.Equal(JsonUtility.ToJson(saved.buildings[i], false), JsonUtility.ToJson(written.buildings[i], false));
            // The third building is the solar panel placed at aim point 8 0 -12, stored at cell
            // (3, -7).
            Assert.Equal((SolarPanel, new Vector2Int(3, -7)), (written.buildings[2].kind, written.buildings[2].cell));

            // The file is deleted first, so its presence after the click proves that going back to
            // the menu writes a fresh save.
            File.Delete(SavePath);
            Run("click menu", "wait 1");
            Assert.Equal(("LunarMenu", true), (Scene, File.Exists(SavePath)));
        }

        [Fact]
        public void FinaleFreesTheLatchAndLaunchesTheRocket()
        {
            // Phase 3 with one Electrolyzer that already has an output ready and is bound for
            // export. The finale starts Locked until cargo reaches the ship.
            var phase = Continue(new CampaignSave
            {
                stage = 3, blocks = 5, samples = 14, oxygen = 13, iceSampleBaseline = 4, peakSampleBaseline = 4, peakOxygenBaseline = 6,
                buildings = new[] { new BuildingSave { kind = Electrolyzer, cell = new Vector2Int(5, 5), exportBound = true,
                    production = new ProductionSave { readyOutput = 1 } } }
            });
            Run("wait 0.5", "key escape", "wait 0.5");
            var electrolyzer = phase.FindBuilt(Electrolyzer);
            Assert.Equal(FinaleState.Locked, phase.LaunchState);
            // The electrolyzer is selected and linked to the ship. After six seconds of deliveries
            // PeakOxygen reaches 8 and the finale is Armed, and the resources line is hidden.
            Run("aim 12 2 12", "left", "click link", "aim ship", "left", "wait 6");
            Assert.Equal((8, FinaleState.Armed, "Груз загружен · к запуску", null), (phase.PeakOxygen, phase.LaunchState, Text("title"), Text("resources")));

            // Pressing launch starts a three-step pre-launch check. After 2.2 s it ends Jammed,
            // and chapter cs12 plays before the latch hint appears.
            Run("click launch");
            Assert.Equal("Предстартовая проверка · 3", Text("title"));
            Run("wait 2.2");
            Assert.Equal(FinaleState.Jammed, phase.LaunchState);
            Assert.StartsWith("cs12", SkipChapter());
            Assert.StartsWith("Щёлкните по красному фиксатору", Text("hint"));
            // Selecting the latch, choosing the low angle and full power must give an arc through
            // the latch, which the hint confirms.
            Run("aim latch", "left", "click finale.low", "slide finale.power 1");
            Assert.Equal("Дуга проходит через фиксатор. Нажмите «Выстрелить стройблоком».", Text("hint"));
            int blocks = phase.Blocks;
            // A finale shot costs one construction block at the moment it is fired.
            Run("click finale.fire");
            Assert.Equal((blocks - 1, FinaleState.ShotInFlight), (phase.Blocks, phase.LaunchState));
            Run("wait 4");
            Assert.Equal((FinaleState.Ready, "Фиксатор сбит · к запуску"), (phase.LaunchState, Text("title")));

            // The rocket is taken before launching, so the same transform can be checked after the
            // launch cutscene.
            var rocket = Host.Find<Transform>("rocket", null);
            Run("click launch");
            Assert.Equal((FinaleState.Launching, "До запуска «Ковчега-7» · 3"), (phase.LaunchState, Text("title")));
            Assert.StartsWith("cs16", SkipChapter());
            Run("wait 7.5");
            // 7.5 s after chapter cs16 is skipped, the rocket stands at height 34 and the state is
            // Launched.
            Assert.Equal((34f, FinaleState.Launched, "Миссия выполнена · «Ковчег-7» стартовал"), (rocket.position.y, phase.LaunchState, Text("title")));
            // Launching seals the ship and clears the electrolyzer's output target, but production
            // stays enabled.
            Assert.Equal((true, false, true), (One<CargoShip>().Sealed, electrolyzer.Output.HasTarget, electrolyzer.ProductionEnabled));
        }

        [Fact]
        public void StoryChaptersAndCommsLinesFollowTheMission()
        {
            // A new campaign opens on chapter cs06 with time frozen at timeScale 0. story.next
            // moves to cs07, which closes by itself within 5.5 s and restores timeScale 1.
            Start("LunarPhaseOne");
            Run("wait 0.2");
            Assert.Equal(("cs06 · Посадка завершена.", 0f), (Text("subtitle"), Time.timeScale));
            Run("click story.next");
            Assert.Equal("cs07 · Добро пожаловать на плато.", Text("subtitle"));
            Run("wait 5.5");
            Assert.Equal((null, 1f), (Text("subtitle"), Time.timeScale));
            Run("wait 0.5");
            // Radio lines follow progress. rad01 comes after the story, rad03 once the drill is
            // placed, rad02 later. After another 12 s the line and the speaker are both cleared.
            Assert.StartsWith("rad01", Text("line"));
            Run("click drill", "aim -10 0 -6", "left", "wait 8");
            Assert.StartsWith("rad03", Text("line"));
            Run("wait 8");
            Assert.StartsWith("rad02", Text("line"));
            Run("wait 12");
            Assert.Equal((null, null), (Text("line"), Text("speaker")));

            // A save in the Ready finale state goes straight to the launch, so chapter cs16 plays
            // with time frozen and the countdown already at 0.
            Continue(new CampaignSave { stage = 3, finale = FinaleState.Ready, buildings = None });
            Run("wait 0.2", "click launch", "wait 2");
            Assert.Equal(("cs16 · Последний взгляд на базу.", 0f, 0), (Text("subtitle"), Time.timeScale, One<LaunchFinale>().Countdown));
            // Space advances to cs17. Escape then jumps to cs19 and enter opens the same credits
            // roll the menu shows.
            Run("key space", "wait 7.5");
            Assert.Equal("cs17 · Взлёт.", Text("subtitle"));
            Run("key escape", "wait 0.1");
            Assert.Equal("cs19 · Эпилог.", Text("subtitle"));
            Run("key enter", "wait 0.1");
            Assert.True(CreditsRollView.Visible);
            Assert.StartsWith("<b>Лунная база</b>", Text("text"));
        }

        [Fact]
        public void HudFollowsTheTutorialThePhasesAndTheSelection()
        {
            Start("LunarPhaseOne");
            // CampaignPlay.Landing skips the opening story so the HUD starts at tutorial step 1/5
            // with 0/4 samples and no processors.
            Run(CampaignPlay.Landing);
            var phase = One<PhaseOneController>();
            Assert.Equal("ОБЫЧНЫЙ  ·  ФАЗА 01 / 03", Text("stageLabel"));
            Assert.Equal(Samples + "0/4\nДоставьте стройблок на склад\nПереработчики  0/2", Full("objective"));
            Assert.EndsWith("> 9 блоков   <sprite name=\"Energy\"> Энергия 0/3\nВ строительстве · 0", Full("resources"));
            Assert.StartsWith("1/5 ·", Text("instruction"));
            // The arrow head, the second active Arrow segment, is compared against the deposit's
            // viewport point scaled to 1280 × 720. The test expects these to fall within 16 units
            // of each other.
            Vector3 deposit = phase.MapCamera.WorldToViewportPoint(phase.TutorialDeposit);
            var head = (RectTransform)Host.ActiveObjects().Where(node => node.name == "Arrow segment").ElementAt(1);
            Assert.True((head.anchoredPosition - new Vector2(deposit.x * 1280, deposit.y * 720)).magnitude < 16f);

            Run("click drill");
            Assert.StartsWith("Крот: свободная оранжевая жила", Text("instruction"));
            // While a drill is being placed, the dismiss button reads cancel, and four edges mark
            // a suggested footprint with its label.
            Assert.Equal(("Отменить", 4, "Подходящая площадка"), (Text("dismissLabel"), Active("Suggested footprint edge"), Text("Placement hint label")));
            Run("aim -10 0 -6", "left", "wait 6");
            Assert.StartsWith("2/5 ·", Text("instruction"));
            Assert.Equal(0, Active("Suggested footprint edge"));
            // The name chip's parent is the chip rect. Its lower anchor must lie above the drill's
            // viewport height, so the chip sits over the building.
            var chip = (RectTransform)Host.ActiveObjects().First(node => node.name == "Name" && node.GetComponent<TMP_Text>().text == "Буровая «Крот»").parent;
            Assert.True(chip.anchorMin.y > phase.MapCamera.WorldToViewportPoint(phase.FindBuilt(Drill).transform.position).y);

            // After the second processor is placed, the drill is selected. With no receiver yet,
            // step 3/5 asks to choose the drill, and the route status asks for a receiver.
            Run("click processor", "aim -4 0 -8", "left", "wait 6", "aim -10 2 -6", "left");
            Assert.StartsWith("3/5 · Выберите буровую", Text("instruction"));
            Assert.Equal(("Буровая «Крот» · нет приёмника", "Выберите приёмник на карте"), (Text("selection"), Text("routeStatus")));
            // Linking the drill to the processor puts the target in the sights and moves the
            // tutorial to step 4/5.
            Run("click link", "aim -4 2 -8", "left");
            Assert.Equal("Буровая «Крот» · цель в прицеле", Text("selection"));
            Assert.StartsWith("4/5 ·", Text("instruction"));
            // Holding j for half a second moves the arc off the receiver. The route is reported as
            // a miss, and the tutorial falls back to the 3/5 adjust-the-arc step.
            Run("hold j 0.5");
            Assert.Equal(("Буровая «Крот» · мимо цели", "Дуга мимо приёмника"), (Text("selection"), Text("routeStatus")));
            Assert.StartsWith("3/5 · Настройте дугу", Text("instruction"));

            // With a block already produced and two processors, the tutorial jumps to 5/5. One
            // sample out of four fills the meter to 0.25.
            Continue(new CampaignSave { stage = 1, samples = 1, producedBlock = true,
                buildings = new[] { B(Drill, DrillCell, 1), B(Processor, ProcessorCell), B(Processor, new Vector2Int(-3, -8)) } });
            Assert.StartsWith("5/5 ·", Text("instruction"));
            Assert.Equal(Samples + "1/4\nСтройблоки доставлены\nПереработчики  2/2", Full("objective"));
            Assert.Equal(.25f, Host.Find<UnityEngine.UI.Image>("samplesMeter", null).fillAmount);

            // In phase 2, samples count from iceSampleBaseline: 6 - 4 = 2 of 6. Oxygen has no
            // baseline here, so it reads 3 of 6 and the oxygen meter shows 0.5. The tutorial
            // instruction is gone.
            Continue(new CampaignSave { stage = 2, samples = 6, iceSampleBaseline = 4, oxygen = 3, buildings = None });
            Assert.Equal(("ОБЫЧНЫЙ  ·  ФАЗА 02 / 03", null), (Text("stageLabel"), Text("instruction")));
            Assert.Equal(Samples + "2/6" + Oxygen + "3/6", Full("objective"));
            Assert.Equal(.5f, Host.Find<UnityEngine.UI.Image>("oxygenMeter", null).fillAmount);

            // Phase 3 counts from the peak baselines: samples 9 - 6 = 3 of 10, oxygen 10 - 6 = 4
            // of 8.
            Continue(new CampaignSave { stage = 3, samples = 9, peakSampleBaseline = 6, oxygen = 10, peakOxygenBaseline = 6, buildings = None });
            Assert.Equal(Samples + "3/10" + Oxygen + "4/8", Full("objective"));
            Assert.Equal(("Цепочка 1  ·  переключить на 2", "Поставить второго Крота"), (Text("circuitLabel"), Text("objectiveActionLabel")));
        }

        [Fact]
        public void PresentationFollowsTheGame()
        {
            // The menu scene's console frame mesh is pinned to exact vertex and index counts, so
            // any change to its shape shows up here.
            Start();
            UnityEngine.UI.VertexHelper frame = One<ConsoleFrame>().builtMesh;
            Assert.Equal((46, 72), (frame.currentVertCount, frame.indices.Count));

            // The drill has stock 3 and target 1, so it starts sending to the second listed
            // building as soon as its route is linked below.
            var phase = Continue(new CampaignSave { stage = 1, buildings = new[] { B(Drill, DrillCell, 1, 3), B(Processor, ProcessorCell),
                B(Processor, new Vector2Int(-3, -8)), B(Drill, new Vector2Int(-6, 2)), B(SolarPanel, new Vector2Int(3, -7)) } });
            Transform earth = Host.Find<Transform>("earth", null), sun = Host.Find<Transform>("sun", null);
            var earthStart = earth.localRotation;
            PhaseOneBuilding drill = phase.FindBuilt(Drill), processor = phase.FindBuilt(Processor);
            // The receiver cup drops below 0.19 local height when cargo lands. The loop polls
            // every 0.03 s for up to 6 s.
            var cup = Child(processor.ReceiverPoint, "cup");
            Run("aim -10 2 -6", "left", "click link", "aim -4 2 -8", "left");
            bool pressed = false;
            for (int i = 0; i < 200 && !pressed; i++)
            {
                Run("wait 0.03");
                pressed = cup.localPosition.y < .19f;
            }
            Assert.True(pressed);
            Run("wait 2");
            Transform azimuth = Child(drill, "azimuth"), solarHead = Child(phase.FindBuilt(SolarPanel), "solarHead");
            // The drill's azimuth part must face the receiver on the horizontal plane within one
            // degree. The turret's -forward is the side that points at the target.
            Assert.True(Vector3.Angle(-azimuth.forward, Vector3.ProjectOnPlane(processor.ReceiverPoint.position - azimuth.position, Vector3.up)) < 1f);
            // The solar head's up axis must point against the sun's forward direction, and the
            // earth must have rotated more than half a degree since load.
            Assert.True(Vector3.Angle(solarHead.rotation * Vector3.up, -sun.forward) < 1f);
            Assert.True(Quaternion.Angle(earthStart, earth.localRotation) > .5f);
            var dust = Child(drill, "Regolith drill dust").GetComponent<ParticleSystem>();
            Assert.True(dust.isPlaying);

            var ui = Object.FindObjectsOfType<AudioSource>().First(source => source.name == "Interface and comms");
            // lastOneShot is cleared first, so the uiClick name proves the pause button itself
            // played the sound.
            ui.lastOneShot = null;
            Run("click pause");
            Assert.Equal("uiClick", ui.lastOneShot?.name);
            // The building at 8 2 -12 is demolished. The resources line must then report overload,
            // the drill lamps switch to the emission colour below, and the dust stops.
            Run("click resume", "aim 8 2 -12", "left", "click demolish", "wait 0.5");
            Assert.Contains("перегрузка", Full("resources"));
            var lamps = drill.GetComponentsInChildren<MeshRenderer>().First(model => model.sharedMaterials.Any(lamp => lamp.name == "instrumentLights"));
            var lamp = new MaterialPropertyBlock();
            // The property block is read for the index of the instrumentLights slot only, since a
            // per-material block holds that slot's colour.
            lamps.GetPropertyBlock(lamp, System.Array.FindIndex(lamps.sharedMaterials, material => material.name == "instrumentLights"));
            Assert.Equal(new Color(1.25f, .29f, .055f), lamp.GetColor(Shader.PropertyToID("_EmissionColor")));
            Assert.False(dust.isPlaying);

            Continue(new CampaignSave { stage = 3, finale = FinaleState.Ready, buildings = None });
            Run("wait 0.2", "click launch", "wait 0.2");
            UnityEngine.UI.VertexHelper mask = One<CutsceneLayerMask>().builtMesh, panel = One<CutscenePanel>().builtMesh;
            var maskRect = One<CutsceneLayerMask>().rectTransform.rect;
            // The cutscene mask is a single quad whose second vertex sits 73.5% across the mask
            // rect. The panel quad's second vertex carries the UV corner (1, 1).
            Assert.Equal((4, maskRect.xMin + .735f * maskRect.width), (mask.currentVertCount, mask.vertices[1].position.x));
            Assert.Equal((4, new Vector2(1, 1)), (panel.currentVertCount, panel.vertices[1].uv0));
            var liftoff = Host.Find<ParticleSystem>("liftoffDust", null);
            Assert.False(liftoff.isPlaying);
            // Liftoff dust stays off during the first cutscene view. It starts 3.2 s after escape
            // skips that view.
            Run("key escape", "wait 3.2");
            Assert.True(liftoff.isPlaying);
        }

        [Fact]
        public void SaveWaitsForCargoInFlightAndKeepsIt()
        {
            // The processor starts in standby, so all regolith in play is either in the drill, in
            // flight or in the processor stock.
            var idle = B(Processor, ProcessorCell);
            idle.standby = true;
            var phase = Continue(new CampaignSave { stage = 1, buildings = new[] { B(Drill, DrillCell, 1, 6), idle } });
            Run("aim -10 2 -6", "left", "click link", "aim -4 2 -8", "left");
            var traffic = One<CargoTraffic>();
            // Waits up to 6 s for a shot to leave, so the save below starts with cargo in the air.
            for (int i = 0; i < 60 && traffic.InFlight == 0; i++) Run("wait 0.1");
            Run("click pause");
            // This total must equal the sum of the saved stocks, so nothing in flight is lost or
            // counted twice.
            int regolith = phase.FindBuilt(Drill).ReadyCargo + traffic.InFlight + phase.FindBuilt(Processor).Processor.CaptureProduction().stock;
            File.Delete(SavePath);
            Run("click save");
            // While cargo is still in flight, the save is not written yet.
            Assert.Equal((true, false), (traffic.InFlight > 0, File.Exists(SavePath)));
            Run("wait 5");
            Assert.Equal("Прогресс сохранён", Text("saveStatus"));
            int[] stock = CampaignSaveStore.Read().buildings.Select(saved => saved.production.stock).ToArray();
            // Buildings keep their order in the save, so stock[1] is the processor. The cargo that
            // landed before writing has raised its stock above zero.
            Assert.Equal((true, regolith), (stock[1] > 0, stock[0] + stock[1]));
        }

        [Fact]
        public void FailedWriteIsReportedAndKeepsThePlayerInTheMission()
        {
            Start("LunarPhaseOne");
            Run(CampaignPlay.Landing);
            // Placing a plain file where a folder is expected makes the data path impossible to
            // create, so the write fails without touching DataFolder.
            var blocker = Path.Combine(DataFolder, "blocker");
            File.WriteAllText(blocker, "");
            System.Environment.SetEnvironmentVariable("LUNAR_DATA_DIR", Path.Combine(blocker, "data"));
            Run("click pause", "click save");
            Assert.Equal("Ошибка записи сохранения", Text("saveStatus"));
            // The save button is listed without a disabled marker, so the player can retry.
            Assert.Contains("[save]\n", Screen().Replace("\r", ""));
            Run("click menu", "wait 1");
            // When the write fails, the menu button keeps the player in the mission, still paused,
            // with the error shown.
            Assert.Equal(("LunarPhaseOne", "Ошибка записи сохранения", 0f), (Scene, Text("saveStatus"), Time.timeScale));
            // Restoring the folder lets the same pause screen save successfully, with no reload.
            System.Environment.SetEnvironmentVariable("LUNAR_DATA_DIR", DataFolder);
            Run("click save");
            Assert.Equal("Прогресс сохранён", Text("saveStatus"));
        }

        [Fact]
        public void VersionOneSaveBindsAndAimsTheProcessorRoutes()
        {
            // A version 1 save stores automaticDispatch false and one processor with only its
            // angle and recipe. It has no route fields.
            File.WriteAllText(SavePath, "{\"version\":1,\"stage\":1,\"blocks\":3,\"automaticDispatch\":false,\"buildings\":[{\"kind\":1," +
                "\"cell\":{\"x\":-3,\"y\":-5},\"angle\":30,\"production\":{\"recipe\":1}}]}");
            CampaignSaveStore.ContinueRequested = true;
            Start("LunarPhaseOne");
            var processor = One<PhaseOneController>().FindBuilt(Processor);
            var blocks = processor.Processor.BlockOutput;
            // After loading, both processor routes are bound, Ready and aimed at Low. The dispatch
            // label shows automatic dispatch even though the file said false.
            Assert.Equal((true, RouteState.Ready), (processor.Output.HasTarget, processor.Output.State));
            Assert.Equal((true, RouteState.Ready, LaunchAngle.Low), (blocks.HasTarget, blocks.State, blocks.Angle));
            Assert.Equal("Автоотправка", Text("dispatchModeLabel"));
        }

        [Fact]
        public void FinaleMissReturnsTheBlockAndContinuedJamKeepsTheLatch()
        {
            // A save in the Jammed state restores the latch with its collider enabled, so it can
            // be hit again.
            var phase = Continue(new CampaignSave { stage = 3, blocks = 2, finale = FinaleState.Jammed, buildings = None });
            Run("wait 0.2");
            Assert.True(Host.Find<BoxCollider>("latch", null).enabled);
            // Aiming at ground away from the latch gives the miss hint before firing.
            Run("aim 10 0 -10", "left");
            Assert.StartsWith("Дуга проходит мимо.", Text("hint"));
            Run("click finale.fire");
            Assert.Equal((1, FinaleState.ShotInFlight), (phase.Blocks, phase.LaunchState));
            // A shot that misses gives its block back: blocks go 2 → 1 while in flight and back to
            // 2 after it lands, and the finale returns to Jammed.
            Run("wait 9");
            Assert.Equal((2, FinaleState.Jammed), (phase.Blocks, phase.LaunchState));
            Assert.StartsWith("Промах. Блок возвращён на склад.", Text("hint"));
        }

        [Fact]
        public void ContinuingAfterLaunchKeepsTheRocketUpAndTheFactoryRunning()
        {
            var exporter = B(Processor, ProcessorCell);
            exporter.exportBound = true;
            // The processor was bound for export before launch. After continuing, that export
            // target is gone, but production stays enabled.
            var phase = Continue(new CampaignSave { stage = 3, finale = FinaleState.Launched, buildings = new[] { exporter } });
            Run("wait 0.2");
            var processor = phase.FindBuilt(Processor);
            Assert.Equal((34f, true), (Host.Find<Transform>("rocket", null).position.y, One<CargoShip>().Sealed));
            Assert.Equal((false, true), (processor.Output.HasTarget, processor.ProductionEnabled));
            Assert.Equal(("Миссия выполнена · «Ковчег-7» стартовал", "Миссия выполнена. Ракета стартовала."), (Text("title"), phase.Message));
        }

        [Fact]
        public void HardDropsRadioLinesTheTutorialAndTheAimingAids()
        {
            // Hard still plays the landing chapter, so escape is needed before building.
            CampaignDifficulty.Hard = true;
            Start("LunarPhaseOne");
            Run("wait 0.2");
            Assert.StartsWith("cs06", Text("subtitle"));
            Run("key escape", "wait 1", "click drill", "aim -10 0 -6", "left", "wait 8", "aim -10 2 -6", "left");
            Assert.Equal(("ХАРД  ·  ФАЗА 01 / 03", "Буровая «Крот»", 0), (Text("stageLabel"), Text("selection"), Active("Map Label")));
            // An array of five nulls: in Hard, the radio line, instruction, route status,
            // test-shot label and dispatch label are all absent.
            Assert.Equal(new string[5], new[] { Text("line"), Text("instruction"), Text("routeStatus"), Text("testShotLabel"), Text("dispatchModeLabel") });

            // In a Hard jammed finale, selecting the latch shows the plain aiming hint. HasAim is
            // true, but the arc preview line stays disabled.
            Continue(new CampaignSave { hardMode = true, stage = 3, blocks = 2, finale = FinaleState.Jammed, buildings = None });
            Run("wait 0.2", "aim latch", "left");
            Assert.Equal("Наведите орудие. Выберите угол и мощность.", Text("hint"));
            Assert.Equal((true, false), (One<LaunchFinale>().HasAim, Child(One<LaunchFinale>(), "preview").GetComponent<LineRenderer>().enabled));
        }
    }
}
