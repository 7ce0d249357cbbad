// Host for the AlneLin lunar base game: scene LunarPhaseOne (the campaign) built in code — world, buildings and prefabs.
using System;
using AlneLin.Prototype;
using UnityEngine;

namespace LunarHost
{
    using static SceneKit;

    // Layout (metres, x east, z north; grid at the origin, 2 m cells, flat ground at y = 0):
    // base and launcher at the origin, ship (16, 0, 0) with the rocket and tower east of it, regolith veins at
    // (-10, 0, -6) and (-10, 0, 6), a rock south-west of the sector shading the cells x -24..-12, z -24..-14,
    // the ice ridge (top y = 3) at z 28..32 with the relay pads on it, the ice veins north of it on the crater floor
    // (iceFloor 0: the terrain is flat). Costs/power below: phase 1 = 9 blocks, phase 2 = 11 of +12, second circuit 15 of +23.
    public static partial class CampaignScene
    {
        /// <summary>
        /// Cost and power demand for each building kind. The order must match the prefab field
        /// names at the end of World, because both are indexed together.
        /// </summary>
        private static readonly (BuildingKind kind, int cost, int power)[] Kinds =
        {
            (BuildingKind.Drill, 3, 1), (BuildingKind.Processor, 3, 1), (BuildingKind.SolarPanel, 2, 0),
            (BuildingKind.IceDrill, 3, 1), (BuildingKind.Relay, 2, 1), (BuildingKind.Electrolyzer, 4, 1)
        };

        /// <summary>
        /// Static state shared by Build and its helpers. It is assigned at the start of Build,
        /// before World and Building read it. Templates under the inactive prefabs node stay
        /// dormant.
        /// </summary>
        private static Transform prefabs;
        private static Material lamps;
        private static Transform cargo, block;
        private static AnimationClip shotClip;

        /// <summary>
        /// Order matters. The cargo and block pieces and the lamp material must exist before World
        /// builds routes and buildings that reference them. The root is activated last, so every
        /// script wakes with its fields already wired.
        /// </summary>
        public static void Build()
        {
            MissionAudio audio = Audio();
            GameObject root = Root("LunarPhaseOne");
            prefabs = Node("prefabs", root.transform).transform;
            prefabs.gameObject.SetActive(false);
            lamps = Material("instrumentLights");
            lamps.SetColor("_EmissionColor", new Color(.2f, .85f, 1f));
            shotClip = new AnimationClip { name = "shot" };
            cargo = Piece("Cargo");
            block = Piece("Block");

            var phase = Node("phase", root.transform, typeof(PhaseOneController)).GetComponent<PhaseOneController>();
            LaunchFinale finale = World(root.transform, phase);
            Ui(root.transform, phase, finale);
            audio.gameObject.SetActive(true);
            root.SetActive(true);
        }

        /// <summary>
        /// Same name and value alternation as Make, applied to an existing target.
        /// </summary>
        private static void W(object target, params object[] pairs)
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2) Wire(target, (string)pairs[i], pairs[i + 1]);
        }

        private static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

        /// <summary>
        /// A mesh-and-renderer template under prefabs, inactive through its parent and used as a
        /// cargo or crash marker.
        /// </summary>
        private static Transform Piece(string name)
        {
            GameObject piece = Node(name, prefabs, typeof(MeshFilter), typeof(MeshRenderer));
            piece.GetComponent<MeshFilter>().sharedMesh = Mesh(name);
            piece.GetComponent<MeshRenderer>().sharedMaterial = Material(name);
            return piece.transform;
        }

        private static LaunchFinale World(Transform root, PhaseOneController phase)
        {
            // The MainCamera tag lets Camera.main find this camera.
            var view = Node("view", root, typeof(Camera), typeof(PhaseOneCamera));
            view.tag = "MainCamera";
            W(view.GetComponent<PhaseOneCamera>(), "focus", V(-2, 0, 0), "orbitDistance", 44f, "minZoom", 10f, "maxZoom", 70f,
                "pitch", 36f, "minimumFocus", new Vector2(-30, -30), "maximumFocus", new Vector2(30, 42));

            var grid = Node("grid", root, typeof(PhaseOneGrid)).GetComponent<PhaseOneGrid>();
            // Rects are in grid cells. With the 2 m cells of the layout note, deposit (-6, -4, 2,
            // 2) covers x -12..-8 and z -8..-4, centred at (-10, -6) like its marker below. The
            // relay pad (-3, 15) covers z 30..32 on the ridge. The second reserved rect covers x
            // 12..30, z -6..6, the ship, rocket and tower.
            W(grid, "minimumCell", new Vector2Int(-12, -12), "size", new Vector2Int(24, 24),
                "deposit", new RectInt(-6, -4, 2, 2), "secondDeposit", new RectInt(-6, 2, 2, 2),
                "iceDeposit", new RectInt(-6, 18, 2, 2), "secondIceDeposit", new RectInt(2, 18, 2, 2),
                "relayPad", new RectInt(-3, 15, 1, 1), "secondRelayPad", new RectInt(5, 15, 1, 1),
                "iceFloor", 0f, "relayHeight", 3f,
                "reserved", new[] { new RectInt(-2, -2, 4, 4), new RectInt(6, -3, 9, 6) });
            foreach (var (name, x, z) in new[] { ("deposit", -10f, -6f), ("secondDeposit", -10f, 6f), ("iceDeposit", -10f, 38f), ("secondIceDeposit", 6f, 38f) })
                Node(name, grid.transform, V(x, 0, z), typeof(MeshFilter), typeof(MeshRenderer));
            var gridLines = Node("gridLines", root, typeof(MeshFilter), typeof(MeshRenderer));
            gridLines.SetActive(false);

            var sun = Node("sun", root, typeof(Light)).GetComponent<Light>();
            sun.type = LightType.Directional;
            sun.transform.rotation = Quaternion.Euler(30, 0, 0);
            // The rock box spans x -24..-12 and z -34..-28, south of the cells it shades, and is
            // the only shadow caster passed to the phase.
            BoxCollider rock = Box("rock", root, V(-18, 5, -31), V(12, 10, 6));
            // Centred at y 1.5 with a height of 3, the ridge top sits at y 3, the same as
            // relayHeight.
            BoxCollider ridge = Box("iceRidge", root, V(-4, 1.5f, 30), V(40, 3, 4));
            var walls = new[] { V(0, 5, 50), V(0, 5, -50), V(50, 5, 0), V(-50, 5, 0) };
            // Four 1 m thick walls at plus and minus 50 m enclose a 100 by 100 m sector. Walls on
            // the z axis run 100 m along x, and the others run 100 m along z.
            var sectorWalls = Array.ConvertAll(walls, p => Box("sectorWall", root, p, p.x == 0 ? V(100, 10, 1) : V(1, 10, 100)));
            // The terrain's corner at (-50, 0, -50) with a 100 m size spans the same square as the
            // walls.
            var landscape = Node("landscape", root, V(-50, 0, -50), typeof(TerrainCollider)).GetComponent<TerrainCollider>();
            landscape.terrainData = new TerrainData { size = V(100, 10, 100) };

            BoxCollider baseBox = Box("storage", root, Vector3.zero, V(7, 4, 7));
            // Raising the centre by half the height puts the bottom of the box on the ground; the
            // ship, rocket and tower use the same trick.
            baseBox.center = V(0, 2, 0);
            var storage = baseBox.gameObject.AddComponent<BlockStorage>();
            Transform storageIntake = Receiver("storageIntake", storage.transform, V(-2, 3, -2));
            var launcher = Node("constructionLauncher", storage.transform, V(2, 0, 2), typeof(BallisticRoute)).GetComponent<BallisticRoute>();

            BoxCollider hull = Box("ship", root, V(16, 0, 0), V(6, 6, 6));
            hull.center = V(0, 3, 0);
            var ship = hull.gameObject.AddComponent<CargoShip>();
            Transform shipIntake = Receiver("shipIntake", ship.transform, V(-3, 3, -2));
            Transform oxygenIntake = Receiver("oxygenIntake", ship.transform, V(-2, 3, 3));
            // Each secondary intake is a receiver on the ship that knows the ship and the single
            // cargo type it accepts.
            SecondaryShipIntake Secondary(string name, Vector3 at, CargoType accepted)
            {
                var intake = Receiver(name, ship.transform, at).gameObject.AddComponent<SecondaryShipIntake>();
                W(intake, "ship", ship, "acceptedCargo", accepted);
                return intake;
            }

            var traffic = Node("traffic", root, typeof(CargoTraffic)).GetComponent<CargoTraffic>();
            W(traffic, "crashMarker", Piece("CrashMarker").gameObject);

            BoxCollider rocketBody = Box("rocket", root, V(25, 0, 0), V(3, 14, 3));
            rocketBody.center = V(0, 7, 0);
            GameObject flame = Node("flame", rocketBody.transform, typeof(ParticleSystem));
            flame.SetActive(false);
            BoxCollider tower = Box("tower", root, V(28.5f, 0, 0), V(1.5f, 12, 1.5f));
            tower.center = V(0, 6, 0);
            // The latch hitbox is a child of the tower, 8 m up and 1.5 m toward the rocket, and
            // starts disabled.
            BoxCollider hitbox = Box("latch", tower.transform, V(-1.5f, 8, 0), V(1.2f, 1.2f, 1.2f));
            hitbox.enabled = false;
            var latch = hitbox.gameObject.AddComponent<RocketLatch>();
            W(latch, "hitbox", hitbox, "latchVisual", hitbox.GetComponent<MeshRenderer>(), "jammedMaterial", Material("latchJammed"));

            var finale = Node("finale", root, typeof(LaunchFinale)).GetComponent<LaunchFinale>();
            // The construction launcher's cannon gets both the route and the finale, so its
            // CannonView aims for the finale while that is active. The same muzzle transform is
            // wired to the launcher and the finale.
            Transform muzzle = Cannon(launcher.transform, V(0, 3.5f, 0), launcher, finale);
            W(launcher, "launchPoint", muzzle, "preview", Line("preview", launcher.transform), "cargoPrefab", block);
            W(finale, "muzzle", muzzle, "storage", storage, "blockPrefab", block, "preview", Line("preview", finale.transform),
                "latch", latch, "ship", ship, "rocket", rocketBody.transform, "flame", flame);

            var ambience = Node("ambience", root, typeof(LunarAmbience)).GetComponent<LunarAmbience>();
            W(ambience, "earth", Node("earth", ambience.transform, V(60, 80, 320)).transform,
                "beacons", new[] { Box("beacon", tower.transform, V(0, 12.4f, 0), V(.4f, .4f, .4f)).GetComponent<MeshRenderer>(),
                    Box("beacon", storage.transform, V(3, 4.2f, 3), V(.4f, .4f, .4f)).GetComponent<MeshRenderer>() },
                "liftoffDust", Node("liftoffDust", ambience.transform, V(25, 0, 0), typeof(ParticleSystem)).GetComponent<ParticleSystem>(),
                "finale", finale);

            // The construction site template lives under the inactive prefabs node. The placement
            // preview is a separate instance under the root that is hidden on its own.
            var site = Site("ConstructionSite", prefabs);
            var preview = Site("placementPreview", root);
            preview.gameObject.SetActive(false);

            W(phase, "view", view.GetComponent<Camera>(), "grid", grid, "gridLines", gridLines, "sun", sun,
                "shadowCasters", new Collider[] { rock }, "storage", storage, "storageIntake", storageIntake,
                "constructionLauncher", launcher, "ship", ship, "shipIntake", shipIntake, "oxygenIntake", oxygenIntake,
                "secondarySampleIntake", Secondary("secondarySampleIntake", V(-3, 3, 1.5f), CargoType.MineralSample),
                "secondaryOxygenIntake", Secondary("secondaryOxygenIntake", V(2, 3, 3), CargoType.Oxygen),
                "traffic", traffic, "finale", finale, "iceRidge", ridge, "sectorWalls", sectorWalls, "landscape", landscape,
                "hologramPrefab", site, "placementPreview", preview,
                "validPlacement", Material("validPlacement"), "invalidPlacement", Material("invalidPlacement"));
            // Index i pairs each field name with Kinds[i].
            string[] fields = { "drillPrefab", "processorPrefab", "solarPrefab", "iceDrillPrefab", "relayPrefab", "electrolyzerPrefab" };
            for (int i = 0; i < Kinds.Length; i++) Wire(phase, fields[i], Building(Kinds[i].kind, Kinds[i].cost, Kinds[i].power));
            return finale;
        }

        private static ConstructionSite Site(string name, Transform parent)
        {
            var site = Node(name, parent, typeof(ConstructionSite)).GetComponent<ConstructionSite>();
            W(site, "receivePoint", Node("receivePoint", site.transform, V(0, 1, 0)).transform, "hologram", Line("hologram", site.transform));
            return site;
        }

        // A receiving point with a ReceiverView (cup + lights renderer whose slot 1 is the lamp material).
        private static Transform Receiver(string name, Transform parent, Vector3 at)
        {
            // Material slot 1 holds the shared lamp material, which is why lightSlot is 1.
            Transform point = Node(name, parent, at).transform;
            var view = Node("receiverView", point, typeof(ReceiverView), typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<ReceiverView>();
            view.GetComponent<MeshRenderer>().sharedMaterials = new[] { Material("receiver"), lamps };
            W(view, "cup", Node("cup", view.transform, V(0, .2f, 0)).transform, "lights", view.GetComponent<MeshRenderer>(), "lightSlot", 1);
            return point;
        }

        // A launch point carrying a CannonView: azimuth > elevation > visual muzzle and shot rig.
        private static Transform Cannon(Transform parent, Vector3 at, BallisticRoute construction = null, LaunchFinale finale = null)
        {
            // Hierarchy is launchPoint > azimuth > elevation > visualMuzzle, 0.8 m forward, plus
            // shotRig. CannonView turns azimuth about y and elevation about x.
            var cannon = Node("launchPoint", parent, at, typeof(CannonView)).GetComponent<CannonView>();
            Transform azimuth = Node("azimuth", cannon.transform).transform, elevation = Node("elevation", azimuth).transform;
            W(cannon, "azimuth", azimuth, "elevation", elevation, "visualMuzzle", Node("visualMuzzle", elevation, V(0, 0, .8f)).transform,
                "shotRig", Node("shotRig", elevation), "shot", shotClip, "constructionRoute", construction, "finale", finale);
            return cannon.transform;
        }

        private static BallisticRoute Route(string name, Transform building, Transform launchPoint, Transform cargoPrefab)
        {
            var route = Node(name, building, typeof(BallisticRoute)).GetComponent<BallisticRoute>();
            W(route, "launchPoint", launchPoint, "preview", Line("preview", route.transform), "cargoPrefab", cargoPrefab);
            return route;
        }

        private static PhaseOneBuilding Building(BuildingKind kind, int cost, int power)
        {
            // A relay is 1.8 m wide and every other kind 3.6 m, all 4 m tall; slot 1 of the
            // renderer is the shared lamp material.
            bool small = kind == BuildingKind.Relay;
            float width = small ? 1.8f : 3.6f;
            BoxCollider box = Box(kind.ToString(), prefabs, Vector3.zero, V(width, 4, width));
            box.center = V(0, 2, 0);
            Transform t = box.transform;
            t.GetComponent<MeshRenderer>().sharedMaterials = new[] { Material(kind + "Body"), lamps };
            var building = t.gameObject.AddComponent<PhaseOneBuilding>();
            W(building, "kind", kind, "cost", cost, "powerDemand", power, "instrumentLights", lamps);
            // Solar panels return early with only a receiver point and head. They get no cannon,
            // output route or production behaviour.
            if (kind == BuildingKind.SolarPanel)
            {
                W(building, "receiverPoint", Node("receiverPoint", t, V(0, 1.5f, 0)).transform,
                    "solarHead", Node("solarHead", t, V(0, 1.5f, 0), typeof(MeshFilter), typeof(MeshRenderer)).transform);
                return building;
            }
            // Other kinds get a receiver, a cannon and an output route that fires the cargo piece;
            // the small relay uses its own offsets.
            Transform receiver = Receiver("receiverPoint", t, small ? V(0, 2.2f, .6f) : V(0, 2.6f, 0));
            Transform launch = Cannon(t, small ? V(0, 2.6f, -.8f) : V(1, 2.2f, 1));
            BallisticRoute output = Route("output", t, launch, cargo);
            Behaviour production;
            switch (kind)
            {
                case BuildingKind.Drill:
                case BuildingKind.IceDrill:
                    var extractor = t.gameObject.AddComponent<CargoExtractor>();
                    bool ice = kind == BuildingKind.IceDrill;
                    W(extractor, "output", output, "cargo", ice ? CargoType.Ice : CargoType.Regolith,
                        "drillBit", Node("drillBit", t, V(0, .3f, 0)).transform, "dustMaterial", Material("dust"),
                        "iceShardMesh", ice ? Mesh("iceShard") : null);
                    production = extractor;
                    break;
                case BuildingKind.Processor:
                    var processor = t.gameObject.AddComponent<SampleProcessor>();
                    // The processor's second route shares the same cannon but fires the block
                    // piece instead of cargo.
                    W(processor, "output", output, "blockOutput", Route("blockOutput", t, launch, block),
                        "press", Node("press", t, V(0, 1.8f, 0)).transform);
                    production = processor;
                    break;
                // Given the kinds listed in Kinds, only Relay and Electrolyzer reach this branch.
                // A relay passes ice on through its intake and muzzle, while an electrolyzer
                // produces oxygen and gets two tanks.
                default:
                    var handler = t.gameObject.AddComponent<IceHandler>();
                    bool relay = kind == BuildingKind.Relay;
                    W(handler, "product", relay ? CargoType.Ice : CargoType.Oxygen, "output", output);
                    if (relay) W(handler, "relayIntake", receiver, "relayMuzzle", launch);
                    else W(handler, "tanks", new[] { Node("tank", t, V(-1, 1, -1)).transform, Node("tank", t, V(-1, 1, 1)).transform });
                    production = handler;
                    break;
            }
            W(building, "receiverPoint", receiver, "output", output, "production", production);
            return building;
        }
    }
}
