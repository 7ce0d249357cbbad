// Host for the AlneLin lunar base game: scene LunarPrototype (drill -> processor -> ship sandbox) built in code.
using AlneLin.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace LunarHost
{
    using static SceneKit;

    /// <summary>
    /// Builds a sandbox where a drill feeds a processor that feeds a ship along two ballistic
    /// routes. It also builds a HUD with angle buttons for each route and a way back to the menu.
    /// </summary>
    public static class SandboxScene
    {
        public static void Build()
        {
            MissionAudio audio = Audio();
            GameObject root = Root("LunarPrototype");
            Transform prefabs = Node("prefabs", root.transform).transform;
            // The inactive container keeps the cargo templates built by Route inactive in the
            // scene.
            prefabs.gameObject.SetActive(false);
            // The camera sits above and behind the row, pitched down 32 degrees. The MainCamera
            // tag makes it Camera.main, which Host's aim command uses to convert world points to
            // screen points.
            GameObject view = Node("Main Camera", root.transform, new Vector3(0, 16, -24), typeof(Camera));
            view.transform.rotation = Quaternion.Euler(32, 0, 0);
            view.tag = "MainCamera";
            Box("ground", root.transform, new Vector3(0, -.5f, 0), new Vector3(60, 1, 30));

            // The three machines sit in a row along x at -14, 0 and 15.
            var drill = Box("drill", root.transform, new Vector3(-14, 1, 0), new Vector3(2, 2, 2)).gameObject.AddComponent<CargoExtractor>();
            var processor = Box("processor", root.transform, new Vector3(0, 1, 0), new Vector3(3, 2, 3)).gameObject.AddComponent<SampleProcessor>();
            var ship = Box("ship", root.transform, new Vector3(15, 2, 0), new Vector3(3, 4, 3)).gameObject.AddComponent<CargoShip>();
            Wire(drill, "cargo", CargoType.Regolith);
            Wire(drill, "drillBit", Node("drillBit", drill.transform, new Vector3(0, -.8f, 0)));
            Wire(drill, "dustMaterial", Material("dust"));
            // The drill's route is passed as its "output", with the processor as receiver; the
            // processor's route targets the ship the same way.
            Wire(drill, "output", Route("drill", drill.transform, new Vector3(.8f, 1.2f, 0), processor, new Vector3(0, 1.5f, 0), prefabs));
            Wire(processor, "press", Node("press", processor.transform, new Vector3(0, 1.2f, 0)));
            Wire(processor, "output", Route("processor", processor.transform, new Vector3(1.5f, 1.2f, 0), ship, new Vector3(0, 2.5f, 0), prefabs));

            Transform canvas = Canvas("canvas", root.transform).transform;
            canvas.gameObject.AddComponent<UISoundFeedback>();
            var hud = Stretch(UiNode("hud", canvas, typeof(PrototypeHud))).GetComponent<PrototypeHud>();
            Wire(hud, "drill", drill);
            Wire(hud, "processor", processor);
            Wire(hud, "ship", ship);
            // Both route controls read the route back from each machine's "output" field. Their
            // rows sit at vertical values 260 and 200.
            Wire(hud, "drillRoute", Controls(hud, "drillRoute", "Бур → переработка", Wired<BallisticRoute>(drill, "output"), 260));
            Wire(hud, "processorRoute", Controls(hud, "processorRoute", "Переработка → корабль", Wired<BallisticRoute>(processor, "output"), 200));
            Button production = At(Button("productionButton", hud.transform, ""), -440, -300, 320, 48);
            Wire(hud, "productionButton", production);
            Wire(hud, "productionButtonLabel", Label(production));
            Wire(hud, "deliveryLabel", At(Text("deliveryLabel", hud.transform, ""), -440, 320, 360, 32));

            var sandboxMenu = Stretch(UiNode("sandboxMenu", canvas, typeof(SandboxMenuView))).GetComponent<SandboxMenuView>();
            Wire(sandboxMenu, "menu", At(Button("menu", sandboxMenu.transform, "В меню"), 540, 320, 160, 40));
            // The portal is created here and passed only to the sandbox menu.
            Wire(sandboxMenu, "portal", Portal(canvas));

            root.SetActive(true);
            audio.gameObject.SetActive(true);
        }

        // A BallisticRoute on child "<owner>.output" from a launch point on `owner` to a receive point on `receiver`.
        private static BallisticRoute Route(string owner, Transform parent, Vector3 launch, MonoBehaviour receiver, Vector3 receive, Transform prefabs)
        {
            // Names follow the owner: "drill.output" and "drill.launchPoint". The receive point is
            // named after the receiver object, for example "processor.receivePoint".
            var route = Node(owner + ".output", parent, typeof(BallisticRoute)).GetComponent<BallisticRoute>();
            // The launch point is parented to the owner's transform; the receive point is parented
            // to the receiver's.
            Wire(route, "launchPoint", Node(owner + ".launchPoint", parent, launch));
            Wire(route, "receivePoint", Node(receiver.name + ".receivePoint", receiver.transform, receive));
            Wire(route, "receiverComponent", receiver);
            Wire(route, "preview", Line(owner + ".preview", route.transform));
            // The cargo template is placed under the inactive prefabs container.
            Wire(route, "cargoPrefab", Node(owner + ".cargoPrefab", prefabs, typeof(MeshFilter), typeof(MeshRenderer)));
            Wire(route, "angle", LaunchAngle.Standard);
            return route;
        }

        /// <summary>
        /// Prints the route title 40 above the buttons. It returns a RouteControls holding the
        /// route and three buttons named "&lt;name&gt;.low", "&lt;name&gt;.standard" and
        /// "&lt;name&gt;.high", with horizontal values 280, 400 and 520.
        /// </summary>
        private static object Controls(PrototypeHud hud, string name, string title, BallisticRoute route, float y)
        {
            At(Text(name, hud.transform, title), 400, y + 40, 360, 30);
            string[] angles = { "low", "standard", "high" }, labels = { "Низкий", "Стандарт", "Высокий" };
            object controls = Make(typeof(PrototypeHud), "RouteControls", "route", route);
            for (int i = 0; i < 3; i++)
                Wire(controls, angles[i], At(Button($"{name}.{angles[i]}", hud.transform, labels[i]), 280 + i * 120, y, 110, 36));
            return controls;
        }
    }
}
