/*
 * Runs the LunarPhaseOne scene through the HostTest helpers (Start, Run with text commands, One,
 * Text, Screen) and checks six areas against the game's state and its status lines: camera limits,
 * construction sites, ballistic routes between buildings, power balance, phase openings and
 * demolition. Most tests do not play from the landing. They write a CampaignSave through
 * CampaignSaveStore, mark it for continuing and then start the scene, so buildings built with B
 * are already in place. Save store flags and CampaignDifficulty are static, so each test sets the
 * save it needs before Start rather than relying on an earlier test. In the Run commands, "aim"
 * takes world coordinates or a named target such as "ship", and "hold" takes a key and seconds.
 */
using System.Linq;
using AlneLin.Prototype;
using UnityEngine;
using Xunit;

namespace LunarHost.Tests
{
    /// <summary>Jobs 8-13: camera, building, routes, production and power, phases, demolition in LunarPhaseOne.</summary>
    public sealed class CampaignBuildTests : HostTest
    {
        /// <summary>
        /// Every saved building gets standard launch and block angles and a MineralSample recipe
        /// and active recipe, whatever its kind. The samples count fills sampleOutput and
        /// readyOutput with the same value, so B(kind, x, y, samples: 1) sets both to 1.
        /// </summary>
        private static BuildingSave B(BuildingKind kind, int x, int y, int stock = 0, int samples = 0) => new BuildingSave
        {
            kind = kind, cell = new Vector2Int(x, y), angle = LaunchAngle.Standard, blockAngle = LaunchAngle.Standard,
            production = new ProductionSave { stock = stock, sampleOutput = samples, readyOutput = samples,
                recipe = CargoType.MineralSample, activeRecipe = CargoType.MineralSample }
        };

        /// <summary>Continues a saved campaign (Esc skips the first-line chapter that a save with a regolith delivery replays).</summary>
        private static PhaseOneController Continue(int stage, int blocks, params BuildingSave[] buildings) =>
            Continue(new CampaignSave { stage = stage, blocks = blocks, buildings = buildings });

        /// <summary>
        /// The order matters: the save must be written and ContinueRequested set before Start loads
        /// the scene, so the scene picks up this save instead of a fresh landing. After the Escape
        /// and the short waits, the one PhaseOneController in the scene is returned.
        /// </summary>
        private static PhaseOneController Continue(CampaignSave save)
        {
            // Every save continued through here counts as having delivered regolith, overriding
            // whatever the caller set; the Escape below relies on the replayed chapter this brings
            // up.
            save.regolithDelivered = true;
            CampaignSaveStore.Write(save);
            CampaignSaveStore.ContinueRequested = true;
            Start("LunarPhaseOne");
            Run("wait 0.2", "key escape", "wait 0.1");
            return One<PhaseOneController>();
        }

        /// <summary>
        /// Casts a ray through the screen pixel (x, y) onto the y = 0 ground plane and returns the
        /// point it meets. The bool from Plane.Raycast is ignored, so callers must aim at pixels
        /// that do see the ground. In the camera test, Ground(640, 360) is the point the view
        /// distance is measured to.
        /// </summary>
        private static Vector3 Ground(float x, float y)
        {
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(x, y, 0));
            new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float distance);
            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Compares the two points by the length of their difference, 0.05 world units by default,
        /// and prints both vectors on failure.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual, float tolerance = .05f) =>
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

        [Fact]
        public void CameraPansTurnsDragsAndZoomsWithinBounds()
        {
            Start("LunarPhaseOne");
            Run(CampaignPlay.Landing);
            Transform view = One<PhaseOneCamera>().transform;
            // After the landing, the ground under pixel (640, 360) starts at (-2, 0, 0). Holding W
            // for one second moves it 12 units along +z, and holding A for four seconds moves it
            // 28 units along -x.
            Near(new Vector3(-2, 0, 0), Ground(640, 360));
            Run("hold w 1");
            Near(new Vector3(-2, 0, 12), Ground(640, 360));
            Run("hold a 4");
            Near(new Vector3(-30, 0, 12), Ground(640, 360));
            Run("hold q 1");
            // Precision 0 rounds the yaw to whole degrees. The next check shows that turning with
            // Q keeps the same ground point under that pixel.
            Assert.Equal(275f, view.eulerAngles.y, 0);
            Near(new Vector3(-30, 0, 12), Ground(640, 360));
            Vector3 grabbed = Ground(500, 300);
            // The ground point grabbed at (500, 300) must end under the cursor at (800, 420) after
            // the right-button drag, so dragging moves the map with the mouse.
            Run("mouse 500 300", "hold right 0.5 800 420");
            Near(grabbed, Ground(800, 420));
            Assert.Equal(44f, (view.position - Ground(640, 360)).magnitude, 2);
            Run("scroll 3");
            // Each scroll multiplies the distance by exp(-0.1 × amount). Scrolling 3 turns 44 into
            // 44 × e^-0.3 ≈ 32.6.
            Assert.Equal(44f * Mathf.Exp(-.3f), (view.position - Ground(640, 360)).magnitude, 2);
            Run("scroll 3", "scroll 3", "scroll 3", "scroll 3", "scroll 3");
            // Five more steps would give 44 × e^-1.8 ≈ 7.3, so the distance is clamped at the
            // minimum of 10.
            Assert.Equal(10f, (view.position - Ground(640, 360)).magnitude, 2);
            Run("scroll -3", "scroll -3", "scroll -3", "scroll -3", "scroll -3", "scroll -3", "scroll -3");
            // Seven steps of -3 would give 10 × e^2.1 ≈ 81.7, so the distance is clamped at the
            // maximum of 70.
            Assert.Equal(70f, (view.position - Ground(640, 360)).magnitude, 2);
            // A camera with PhaseOneCamera but no setup from the scene must place itself 32 units
            // from the world origin within 0.1 s.
            Transform unset = new GameObject("unset", typeof(Camera), typeof(PhaseOneCamera)).transform;
            Run("wait 0.1");
            Assert.Equal(32f, unset.position.magnitude, 2);
        }

        [Fact]
        public void DrillIsBuiltFromLauncherBlocksAndPlacementRulesAreReported()
        {
            Start("LunarPhaseOne");
            Run(CampaignPlay.Landing);
            var phase = One<PhaseOneController>();
            // The placement hologram is the LineRenderer under the ConstructionSite named
            // placementPreview. The true arguments include inactive objects, since the preview is
            // hidden when nothing is being placed.
            var hologram = Object.FindObjectsOfType<ConstructionSite>(true).First(site => site.name == "placementPreview").GetComponentInChildren<LineRenderer>(true);
            Run("click drill", "aim 0 0 -14", "wait 0.1");
            Assert.Equal("invalidPlacement", hologram.sharedMaterial.name);
            Run("left");
            Assert.StartsWith("Здесь строить нельзя.", Text("status"));
            Run("aim -9 0 -5", "wait 0.1");
            Assert.Equal("validPlacement", hologram.sharedMaterial.name);
            Run("left");
            Assert.Equal("Стройплощадка принята. Командный модуль отправляет блоки.", Text("status"));
            // The six blocks left here are unchanged when the drill is finished, so the cost is
            // taken when the site is accepted, not on completion.
            Assert.Equal(6, phase.Blocks);
            Assert.Equal(1, phase.SitesInProgress);
            // The accepted site at (-10, 0, -6) differs from the aim (-9, 0, -5), so sites snap to
            // a cell position rather than the exact cursor point.
            Near(new Vector3(-10, 0, -6), One<ConstructionSite>().transform.position);
            Run("wait 1");
            // One second after acceptance, a Block(Clone) is under constructionLauncher inside the
            // storage anchor, i.e. the blocks are flying out of storage.
            Assert.Contains(phase.StorageAnchor.GetComponentsInChildren<Transform>(), t => t.name == "Block(Clone)" && t.parent.name == "constructionLauncher");
            Run("wait 5");
            Assert.Equal("Здание готово. Выберите его на карте для настройки.", Text("status"));
            PhaseOneBuilding drill = Assert.Single(phase.Buildings);
            Assert.Equal(BuildingKind.Drill, drill.Kind);
            Near(new Vector3(-10, 0, -6), drill.transform.position);
            Assert.Equal(0, phase.SitesInProgress);
            Assert.Null(One<ConstructionSite>());
            Assert.Equal(6, phase.Blocks);
            // The same cell is refused once the drill stands on it.
            Run("click drill", "aim -10 0 -6", "left");
            Assert.StartsWith("Здесь строить нельзя.", Text("status"));
            // The first solar panel is accepted and takes 2 blocks (6 → 4). The second is refused
            // because the rest is reserved for main buildings, and placing mode stays on
            // SolarPanel.
            Run("click solar", "aim 8 0 -12", "left", "click solar", "aim 8 0 -18", "left");
            Assert.Equal("Не хватает свободных стройблоков. Запас на основные здания зарезервирован.", Text("status"));
            Assert.Equal(4, phase.Blocks);
            Assert.Equal(BuildingKind.SolarPanel, phase.PlacingKind);
            Run("key escape");
            Assert.Null(phase.PlacingKind);
            Assert.Equal("Выберите здание на панели или на карте.", Text("status"));
            Assert.False(hologram.gameObject.activeInHierarchy);
        }

        [Fact]
        public void DrillRouteLinksAimsFiresAndReturnsAMiss()
        {
            // Stage 1 with 3 blocks, a drill holding two containers and a processor. Aiming at -10
            // 2 -6 selects the drill saved at cell (-6, -4), the same spot the demolition test
            // rebuilds on.
            var phase = Continue(1, 3, B(BuildingKind.Drill, -6, -4, stock: 2), B(BuildingKind.Processor, -3, -5));
            var traffic = One<CargoTraffic>();
            Run("aim -10 2 -6", "left");
            PhaseOneBuilding drill = phase.Selected;
            BallisticRoute route = drill.Output;
            Assert.Equal("Буровая «Крот» · нет приёмника", Text("selection"));
            Run("click dispatchMode");
            // Automatic dispatch starts on and this click turns it off. That is why nothing flies
            // during the one-second wait after linking and ReadyCargo stays at 2 until Space fires
            // by hand.
            Assert.False(phase.AutomaticDispatch);
            Run("click link", "aim -4 2 -8", "left");
            Assert.StartsWith("Приёмник выбран.", Text("status"));
            Assert.Equal(RouteState.Ready, route.State);
            // Linking puts the route on target at once: the heading equals the computed target
            // heading to one decimal and the state is Ready.
            Assert.Equal(route.TargetHeading, route.Heading, 1);
            Run("wait 1");
            Assert.Equal(0, traffic.InFlight);
            Assert.Equal(2, drill.ReadyCargo);
            Run("key space");
            Assert.Equal("Груз отправлен.", Text("status"));
            Assert.Equal(1, traffic.InFlight);
            Assert.Equal(1, drill.ReadyCargo);
            float heading = route.Heading, power = route.Power;
            Run("hold l 0.5");
            // Holding L turns the heading at about 50° per second: 0.5 s gives +25°, and the route
            // is no longer on target.
            Assert.Equal(heading + 25f, route.Heading, 0);
            Assert.Equal(RouteState.OffTarget, route.State);
            Run("hold j 0.2", "key digit3", "key rightBracket", "key rightBracket", "key leftBracket");
            // Holding J for 0.2 s takes back 10°, leaving +15°. Digit 3 selects the High launch
            // angle.
            Assert.Equal(heading + 15f, route.Heading, 0);
            Assert.Equal(LaunchAngle.High, route.Angle);
            // Two right brackets and one left bracket give a net of one power step, so one step is
            // 0.1.
            Assert.Equal(power + .1f, route.Power, 3);
            Run("click testShot");
            Assert.Equal("Тестовый контейнер в пути. Зачёт и запасы не изменятся.", Text("status"));
            // A test shot sends a container without touching ReadyCargo, and the route reports
            // Ready again afterwards.
            Assert.Equal(RouteState.Ready, route.State);
            Assert.Contains(route.GetComponentsInChildren<Transform>(), t => t.name == "Cargo(Clone)");
            Assert.Equal(1, drill.ReadyCargo);
            Run("hold l 1");
            int stock = drill.ReadyCargo;
            Run("key space");
            // Fired while off target, the container still leaves the buffer (stock − 1) but is
            // reported as a miss.
            Assert.Equal("Груз летит мимо. После падения он вернётся в буфер.", Text("status"));
            Assert.Equal(stock - 1, drill.ReadyCargo);
            // Standby stops the drill's production, as the power test shows, so over the
            // ten-second wait the only change to ReadyCargo is the missed container coming back.
            Run("click standby", "wait 10");
            Assert.Equal("Груз вернулся в буфер отправителя.", Text("status"));
            Assert.Equal(stock, drill.ReadyCargo);
        }

        [Fact]
        public void ChainsDeliverAndPowerLimitsProduction()
        {
            // The spare processor is saved on standby, so it is not counted in the 5/5 supply and
            // demand below.
            BuildingSave spare = B(BuildingKind.Processor, -3, -8);
            spare.standby = true;
            var phase = Continue(2, 2, B(BuildingKind.Drill, -6, -4, stock: 2), B(BuildingKind.Processor, -3, -5, samples: 1),
                B(BuildingKind.IceDrill, -6, 18, stock: 1), B(BuildingKind.Relay, -3, 15), B(BuildingKind.Electrolyzer, 5, 5),
                B(BuildingKind.SolarPanel, -10, -11), spare);
            Assert.Equal(5, phase.PowerSupply);
            Assert.Equal(5, phase.PowerDemand);
            // Links drill to processor, processor to ship, then changes the processor's recipe and
            // links it to 0 2 0. It then links ice drill to relay, relay to electrolyzer and
            // electrolyzer to ship, and lets 16 seconds pass.
            Run("aim -10 2 -6", "left", "click link", "aim -4 2 -8", "left",
                "aim -4 2 -8", "left", "click link", "aim ship", "left", "click recipe", "click link", "aim 0 2 0", "left",
                "aim -10 2 38", "left", "click link", "aim -5 5 31", "left",
                "aim -5 5 31", "left", "click link", "aim 12 2 12", "left",
                "aim 12 2 12", "left", "click link", "aim ship", "left", "wait 16");
            Assert.True(phase.HasRegolithDelivery);
            Assert.Equal(1, phase.Samples);
            Assert.True(phase.ProducedBlock);
            Assert.True(phase.Blocks >= 3, $"blocks {phase.Blocks}");
            Assert.True(phase.Oxygen >= 1, $"oxygen {phase.Oxygen}");
            Assert.Contains("Образцы  1/6", Text("objective"));
            Assert.Contains($"Кислород  {phase.Oxygen}/6", Screen());
            Run("aim -10 2 -6", "left", "aim -18 2 -20", "left");
            // The solar panel has no route, so its selection shows only its name and routeStatus
            // is null.
            Assert.Equal(("Солнечная панель", null), (Text("selection"), Text("routeStatus")));
            Run("aim -10 2 -6", "left");
            Assert.Equal("Дуга точная · автоотправка", Text("routeStatus"));
            PhaseOneBuilding drill = phase.Buildings[0];
            // Taking the spare processor off standby raises demand to 6 against a supply of 5. In
            // that overload the first drill's production is switched off and its ReadyCargo stays
            // put for 3 s.
            Run("aim -4 2 -14", "left", "click standby");
            Assert.Equal(6, phase.PowerDemand);
            Assert.Contains("Энергия 6/5 · перегрузка", Text("resources"));
            Assert.False(drill.ProductionEnabled);
            int stock = drill.ReadyCargo;
            Run("wait 3");
            Assert.Equal(stock, drill.ReadyCargo);
            // Putting the spare back on standby brings demand back to 5 and lets the drill produce
            // again.
            Run("click standby");
            Assert.Equal(5, phase.PowerDemand);
            Assert.DoesNotContain("перегрузка", Text("resources"));
            Assert.True(drill.ProductionEnabled);
            // A second solar panel doubles supply from 5 to 10, so each panel gives 5.
            Run("click solar", "aim 8 0 -12", "left", "wait 6");
            Assert.Equal(10, phase.PowerSupply);
        }

        [Fact]
        public void PhasesOpenOnTheirQuotasAndTheSecondChainIsBuiltLinkedAndCollides()
        {
            var phase = Continue(new CampaignSave { stage = 1, blocks = 3, samples = 3, producedBlock = true,
                buildings = new[] { B(BuildingKind.Drill, -6, -4), B(BuildingKind.Processor, -3, -5, samples: 1) } });
            // The processor's saved sample goes to the ship, raising samples from 3 to 4, but the
            // stage stays 1 until the newly ordered processor is finished.
            Run("aim -4 2 -8", "left", "click link", "aim ship", "left", "wait 5");
            Assert.Equal(4, phase.Samples);
            Assert.Equal(1, phase.Stage);
            Run("click processor", "aim -4 0 -14", "left", "wait 6");
            Assert.Equal(2, phase.Stage);
            Assert.Equal(12, phase.Blocks);
            Assert.StartsWith("Фаза 2 открыта. Штаб получил 12 блоков.", Text("status"));

            // Marks a saved building as belonging to the second production circuit.
            BuildingSave Second(BuildingSave building) { building.circuit = ProductionCircuit.Second; return building; }
            // This second save has automatic dispatch off and oxygen one short of 6, so a single
            // manual shot from the electrolyzer decides whether phase 3 opens.
            phase = Continue(new CampaignSave { stage = 2, blocks = 0, samples = 6, oxygen = 5, automaticDispatch = false, buildings = new[] {
                B(BuildingKind.Drill, -6, -4), B(BuildingKind.Processor, -4, 1), B(BuildingKind.IceDrill, -6, 18), B(BuildingKind.Relay, -3, 15),
                B(BuildingKind.Electrolyzer, 5, 5, samples: 1), B(BuildingKind.SolarPanel, 3, -7), B(BuildingKind.SolarPanel, 3, -10),
                Second(B(BuildingKind.Drill, -6, 2)), Second(B(BuildingKind.Processor, -4, -2)), Second(B(BuildingKind.IceDrill, 2, 18)),
                Second(B(BuildingKind.Relay, 5, 15)) } });
            var traffic = One<CargoTraffic>();
            // Collision checks between containers are off before phase 3 and switch on when it
            // opens.
            Assert.False(traffic.CheckCollisions);
            Run("aim 12 2 12", "left", "click link", "aim ship", "left", "key space", "wait 5");
            Assert.Equal(6, phase.Oxygen);
            Assert.Equal(3, phase.Stage);
            Assert.Equal(23, phase.Blocks);
            Assert.True(traffic.CheckCollisions);
            Assert.StartsWith("Фаза 3: +23 блока.", Text("status"));
            // Each click toggles the circuit new buildings go to, and the label offers the other
            // one.
            Run("click circuit");
            Assert.Equal(ProductionCircuit.Second, phase.PlacementCircuit);
            Assert.Equal("Цепочка 2  ·  переключить на 1", Text("circuitLabel"));
            Run("click circuit");
            Assert.Equal(ProductionCircuit.First, phase.PlacementCircuit);
            // The objective action switches to the second circuit and starts placing the
            // electrolyzer it lacks.
            Run("click objectiveAction");
            Assert.Equal(ProductionCircuit.Second, phase.PlacementCircuit);
            Assert.Equal(BuildingKind.Electrolyzer, phase.PlacingKind);
            Run("aim 12 0 -12", "left", "wait 8");
            Assert.Equal(ProductionCircuit.Second, phase.FindBuilt(BuildingKind.Electrolyzer, ProductionCircuit.Second)?.Circuit);
            // The second electrolyzer costs 4 blocks: 23 → 19.
            Assert.Equal(19, phase.Blocks);
            Assert.Equal("Назначить приёмник", Text("objectiveActionLabel"));
            // Each objective action click followed by a click on a receiver links the next
            // unlinked building of the chains; five receivers are assigned in turn, and the last
            // click reports both chains set up.
            foreach (string receiver in new[] { "-6 2 -2", "11 5 31", "12 2 -12", "ship", "ship" })
                Run("click objectiveAction", "aim " + receiver, "left");
            Run("click objectiveAction");
            Assert.Equal("Обе цепочки настроены. Доставляйте образцы и кислород до заполнения квоты справа.", Text("status"));
            // The first drill is linked to the second circuit's processor. The save had dispatch
            // off, so this click turns automatic dispatch on, and the crossing flights end in a
            // collision.
            Run("aim -10 2 -6", "left", "click link", "aim -6 2 4", "left", "click dispatchMode", "wait 4");
            Assert.True(phase.Collisions > 0);
            Assert.StartsWith("Столкновение: два груза потеряны.", Text("status"));
        }

        [Fact]
        public void DemolitionWaitsForCargoThenFreesTheCellsAndRefunds()
        {
            var phase = Continue(1, 0, B(BuildingKind.Drill, -6, -4, stock: 2), B(BuildingKind.Processor, -3, -5));
            var traffic = One<CargoTraffic>();
            // Dispatch is automatic here, so within 0.5 s of linking one of the drill's two
            // containers is in flight.
            Run("aim -10 2 -6", "left", "click link", "aim -4 2 -8", "left", "wait 0.5");
            PhaseOneBuilding drill = phase.Selected;
            Assert.Equal(1, traffic.InFlight);
            Run("click demolish");
            Assert.Equal("Дождитесь грузов в пути. Затем здание будет разобрано.", Text("status"));
            // Demolition is deferred while cargo is in flight: the drill is marked as removing but
            // stays in the building list, and no blocks come back yet.
            Assert.True(drill.Removing);
            Assert.Equal(1, phase.PowerDemand);
            Run("wait 1");
            Assert.Equal(1, traffic.InFlight);
            Assert.Contains(drill, phase.Buildings);
            Assert.Equal(0, phase.Blocks);
            Run("wait 5");
            Assert.Equal(0, traffic.InFlight);
            // Assert.False on the drill uses Unity's object-to-bool check, which is false once the
            // object is destroyed.
            Assert.False(drill);
            Assert.DoesNotContain(drill, phase.Buildings);
            // The drill's 3 blocks are refunded, and rebuilding a drill on the freed cells takes
            // them again: 0 + 3 − 3 = 0.
            Assert.Equal(3, phase.Blocks);
            Assert.Equal("Площадка свободна. Стройблоки возвращены на склад.", Text("status"));
            Run("click drill", "aim -10 0 -6", "left");
            Assert.Equal("Стройплощадка принята. Командный модуль отправляет блоки.", Text("status"));
            Assert.Equal(0, phase.Blocks);
        }

        /// <summary>Placement rules: relay and ice drill only on their own sites, 2x2 inside the sector, off deposits and reserved cells.</summary>
        [Fact]
        public void PlacementRulesKeepEachKindToItsSites()
        {
            // Forty blocks means no refusal below can come from a block shortage.
            var phase = Continue(2, 40, B(BuildingKind.Drill, -6, -4), B(BuildingKind.Processor, -3, -5));
            // Each refusal must start with the "cannot build here" status; the message names the
            // kind and the aim point.
            void Refused(string kind, string at) { Run("click " + kind, "aim " + at, "left"); Assert.True(Text("status").StartsWith("Здесь строить нельзя."), $"{kind} at {at}: {Text("status")}"); }
            Refused("relay", "-1 3 31");
            Refused("relay", "11 3 31");
            Refused("iceDrill", "-8 0 38");
            Refused("iceDrill", "6 0 38");
            Refused("processor", "26 0 -20");
            Refused("processor", "-10 0 6");
            Refused("processor", "0 0 0");
            Refused("processor", "16 0 0");
            Refused("processor", "-4 0 -8");
            Run("click processor", "aim 60 0 0", "left");
            // A point outside the 100 × 100 m sector gets its own message rather than the general
            // refusal.
            Assert.Equal("За флажками строить нельзя. Вернитесь в сектор 100 × 100 м.", Text("status"));
            // Refused placements cost nothing; the count stays at 40.
            Assert.Equal(40, phase.Blocks);
            foreach (var (kind, at) in new[] { ("relay", "-5 3 31"), ("iceDrill", "-10 0 38"), ("processor", "-4 0 -14") })
            {
                Run("click " + kind, "aim " + at, "left");
                Assert.Equal("Стройплощадка принята. Командный модуль отправляет блоки.", Text("status"));
            }
            // The relay, ice drill and processor accepted at their own sites take 8 blocks
            // together: 40 → 32.
            Assert.Equal(32, phase.Blocks);
        }

        /// <summary>Block reservations grow with the phase: the ice chain in phase 2, the whole second chain in phase 3.</summary>
        [Fact]
        public void LaterPhasesReserveBlocksForTheirChains()
        {
            var phase = Continue(2, 10, B(BuildingKind.Drill, -6, -4), B(BuildingKind.Processor, -3, -5));
            Run("click solar", "aim 8 0 -12", "left");
            // In phase 2 the ten blocks are held for the ice chain, so a solar panel is refused
            // while the ice drill itself is accepted for 3 (10 → 7).
            Assert.StartsWith("Не хватает свободных стройблоков.", Text("status"));
            Run("click iceDrill", "aim -10 0 38", "left");
            Assert.StartsWith("Стройплощадка принята.", Text("status"));
            Assert.Equal(7, phase.Blocks);
            phase = Continue(3, 16, B(BuildingKind.Drill, -6, -4), B(BuildingKind.Processor, -3, -5), B(BuildingKind.IceDrill, -6, 18),
                B(BuildingKind.Relay, -3, 15), B(BuildingKind.Electrolyzer, 5, 5));
            // In phase 3 the reserve covers the second chain: a solar panel is refused, while its
            // drill is accepted for 3 (16 → 13).
            Run("click solar", "aim 8 0 -12", "left");
            Assert.StartsWith("Не хватает свободных стройблоков.", Text("status"));
            Run("click drill", "aim -10 0 6", "left");
            Assert.StartsWith("Стройплощадка принята.", Text("status"));
            Assert.Equal(13, phase.Blocks);
        }

        /// <summary>Hard: linking keeps the player's heading and power, the aiming aids are hidden and Space fires off target.</summary>
        [Fact]
        public void HardLeavesAimingToThePlayer()
        {
            var phase = Continue(new CampaignSave { hardMode = true, stage = 1, blocks = 3,
                buildings = new[] { B(BuildingKind.Drill, -6, -4, stock: 2), B(BuildingKind.Processor, -3, -5) } });
            // The hardMode flag in the save sets the static CampaignDifficulty.Hard, and the save
            // gets automatic dispatch off although it does not set it.
            Assert.True(CampaignDifficulty.Hard);
            Assert.False(phase.AutomaticDispatch);
            Run("aim -10 2 -6", "left", "click link", "aim -4 2 -8", "left");
            BallisticRoute route = phase.Selected.Output;
            Assert.Equal("Приёмник выбран. Управление наведением вручную.", Text("status"));
            Assert.Equal(RouteState.OffTarget, route.State);
            // In hard mode, linking leaves the route at heading 0 and power 8 and off target,
            // instead of aiming it as in the route test.
            Assert.Equal(0f, route.Heading);
            Assert.Equal(8f, route.Power);
            // The selection shows only the building name, without the route note a normal-mode
            // selection adds.
            Assert.Equal("Буровая «Крот»", Text("selection"));
            string screen = Screen();
            Assert.DoesNotContain("[testShot]", screen);
            Assert.DoesNotContain("[dispatchMode]", screen);
            // Space still fires off target, taking one of the two containers from the drill.
            Run("key space");
            Assert.Equal("Груз отправлен.", Text("status"));
            Assert.Equal(1, phase.Selected.ReadyCargo);
        }
    }
}
