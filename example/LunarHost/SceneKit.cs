// Host for the AlneLin lunar base game: helpers that build scene objects in code and wire them as a Unity scene would.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using AlneLin.Prototype;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UButton = UnityEngine.UI.Button;
using UCanvas = UnityEngine.Canvas;
using UImage = UnityEngine.UI.Image;
using USlider = UnityEngine.UI.Slider;
using UTexture = UnityEngine.Texture2D;
using UMaterial = UnityEngine.Material;
using UMesh = UnityEngine.Mesh;

namespace LunarHost
{
    /// <summary>
    /// Static builders that create GameObjects, components and throwaway assets in code, then fill
    /// serialized fields by reflection through Wire. Scene scripts end up holding the references an
    /// editor would otherwise assign.
    /// </summary>
    public static class SceneKit
    {
        /// <summary>
        /// DeclaredOnly limits each GetField call to one class. Field walks BaseType itself, which
        /// also finds private fields declared in base classes.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// The root starts inactive, so components added and wired beneath it get no Awake or
        /// OnEnable until the caller activates it after wiring.
        /// </summary>
        public static GameObject Root(string name)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            return root;
        }

        public static GameObject Node(string name, Transform parent, params Type[] components) =>
            Node(name, parent, Vector3.zero, components);

        /// <summary>
        /// RectTransform goes to the constructor so the node gets it in place of a plain Transform,
        /// and the loop then skips both transform types. A component already present, such as one
        /// pulled in as a required dependency, is not added a second time.
        /// </summary>
        public static GameObject Node(string name, Transform parent, Vector3 localPosition, params Type[] components)
        {
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            var node = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // SetParent with worldPositionStays false keeps the local values. The next line then
            // places the node relative to its parent, or in world space when there is no parent.
            if (parent) node.transform.SetParent(parent, false);
            node.transform.localPosition = localPosition;
            foreach (Type type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform) && !node.GetComponent(type)) node.AddComponent(type);
            return node;
        }

        /// <summary>
        /// Searches the type and then each base class in turn. If no class declares the field, it
        /// throws an error that names both the type and the field, so a misspelt wiring name fails
        /// while the scene is being built.
        /// </summary>
        private static FieldInfo Field(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, Fields);
                if (info != null) return info;
            }
            throw new InvalidOperationException($"{type.FullName} has no field '{field}'");
        }

        /// <summary>
        /// The value is first converted to the field's declared type. This lets callers pass a
        /// GameObject or a sibling component where a specific component or a Transform is expected.
        /// </summary>
        public static void Wire(object target, string field, object value)
        {
            FieldInfo info = Field(target.GetType(), field);
            info.SetValue(target, Convert(value, info.FieldType));
        }

        /// <summary>
        /// Reads a wired field back; the cast throws when T does not match the stored value.
        /// </summary>
        public static T Wired<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

        /// <summary>
        /// Conversion rules, checked in order. A null or already assignable value passes through. A
        /// component becomes its GameObject. A GameObject becomes its transform when the field
        /// takes a Transform. A GameObject or component becomes the component of the field's type
        /// found on the same object. An IList becomes a new array with each element converted
        /// recursively. Anything else is returned unchanged.
        /// </summary>
        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(GameObject) && value is Component component) return component.gameObject;
            // The transform check runs before the GetComponent rule, so Transform and
            // RectTransform fields get the node's own transform.
            if (value is GameObject node && type.IsInstanceOfType(node.transform)) return node.transform;
            if (typeof(Component).IsAssignableFrom(type) && value is GameObject go) return go.GetComponent(type);
            if (typeof(Component).IsAssignableFrom(type) && value is Component other) return other.GetComponent(type);
            // For example, a list of GameObjects wired to a Collider[] field becomes a Collider[]
            // holding each object's collider.
            if (type.IsArray && value is IList list)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++) array.SetValue(Convert(list[i], type.GetElementType()), i);
                return array;
            }
            return value;
        }

        // A private nested [Serializable] class (e.g. IntroCutsceneView.Beat) filled with field/value pairs.
        public static object Make(Type owner, string nested, params object[] pairs)
        {
            // Looks up the nested type whether public or private, and throws if it is absent. The
            // instance is then made with a non-public constructor.
            Type type = owner.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException($"{owner.FullName} has no nested type '{nested}'");
            object item = Activator.CreateInstance(type, nonPublic: true);
            // Pairs alternate field name and value; an odd trailing element is ignored.
            for (int i = 0; i + 1 < pairs.Length; i += 2) Wire(item, (string)pairs[i], pairs[i + 1]);
            return item;
        }

        /// <summary>
        /// Anchors span the whole parent and the offsets are zero, so the rect exactly fills its
        /// parent.
        /// </summary>
        public static RectTransform Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return rect;
        }

        // Centred anchors, position (x, y) from the parent's centre, size w x h.
        public static T At<T>(T component, float x, float y, float w, float h) where T : Component
        {
            // The cast throws unless the component sits on a RectTransform. For example,
            // At(button, 380, 320, 160, 40) centres a 160 by 40 box 380 right and 320 up from the
            // parent's centre.
            var rect = (RectTransform)component.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, .5f);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(w, h);
            return component;
        }

        /// <summary>
        /// Puts RectTransform first so Node creates a UI node; the other components follow in the
        /// caller's order.
        /// </summary>
        public static RectTransform UiNode(string name, Transform parent, params Type[] components)
        {
            var types = new Type[components.Length + 1];
            types[0] = typeof(RectTransform);
            components.CopyTo(types, 1);
            return (RectTransform)Node(name, parent, types).transform;
        }

        public static GameObject Canvas(string name, Transform parent)
        {
            RectTransform rect = Stretch(UiNode(name, parent, typeof(UCanvas)));
            return rect.gameObject;
        }

        public static RectTransform Panel(string name, Transform parent) => Stretch(UiNode(name, parent, typeof(UImage)));

        public static TMP_Text Text(string name, Transform parent, string text)
        {
            var label = UiNode(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// The caption is a child named after the button plus "Label", which Label later finds.
        /// </summary>
        public static UButton Button(string name, Transform parent, string label)
        {
            var button = UiNode(name, parent, typeof(UImage), typeof(UButton)).GetComponent<UButton>();
            Text(name + "Label", button.transform, label);
            return button;
        }

        /// <summary>
        /// Includes inactive children, so the caption is found even while the button is hidden.
        /// </summary>
        public static TMP_Text Label(Component button) => button.GetComponentInChildren<TMP_Text>(true);

        /// <summary>
        /// The range is set before the value so the value is clamped against the new bounds rather
        /// than the slider's old ones.
        /// </summary>
        public static USlider Slider(string name, Transform parent, float min, float max, float value)
        {
            var slider = UiNode(name, parent, typeof(USlider)).GetComponent<USlider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            return slider;
        }

        public static UImage Image(string name, Transform parent) => UiNode(name, parent, typeof(UImage)).GetComponent<UImage>();

        public static LineRenderer Line(string name, Transform parent) => Node(name, parent, typeof(LineRenderer)).GetComponent<LineRenderer>();

        /// <summary>
        /// Box size is in local units around the node's position. The mesh and material are fresh
        /// assets named after the node.
        /// </summary>
        public static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size)
        {
            var box = Node(name, parent, position, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<BoxCollider>();
            box.size = size;
            box.GetComponent<MeshFilter>().sharedMesh = Mesh(name);
            box.GetComponent<MeshRenderer>().sharedMaterial = Material(name);
            return box;
        }

        public static UTexture Texture(string name, int size = 4) => Named(new UTexture(size, size), name);
        /// <summary>
        /// The sprite rect covers the default 4 by 4 texture, with the pivot at its centre.
        /// </summary>
        public static UnityEngine.Sprite Sprite(string name) => Named(UnityEngine.Sprite.Create(Texture(name), new UnityEngine.Rect(0, 0, 4, 4), new Vector2(.5f, .5f)), name);
        public static UMaterial Material(string name) => Named(new UMaterial((Shader)null), name);
        public static UMesh Mesh(string name) => Named(new UMesh(), name);
        /// <summary>
        /// Mono clip at 1000 samples per second, so the length in samples is seconds times 1000,
        /// rounded and at least 1; for example 0.5 s gives 500 samples.
        /// </summary>
        public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, Mathf.Max(1, Mathf.RoundToInt(seconds * 1000)), 1, 1000, false);
        public static TextAsset TextFile(string text) => new TextAsset(text);

        private static T Named<T>(T asset, string name) where T : UnityEngine.Object
        {
            asset.name = name;
            return asset;
        }

        private static readonly string[] Stations = { "Лунная волна", "Кратер FM", "Тихая орбита" };

        /// <summary>
        /// The audio root is created inactive and has to be activated by the caller. Cue lengths
        /// are 4 s for launch and engine, 2 s for transmission and 0.5 s for every other cue; the
        /// playlist clips run 90 s each.
        /// </summary>
        public static MissionAudio Audio()
        {
            GameObject root = Root("MissionAudio");
            var audio = root.AddComponent<MissionAudio>();
            Wire(audio, "radio", Node("radio", root.transform, typeof(AudioSource)));
            Wire(audio, "playlist", Array.ConvertAll(Stations, s => Clip(s, 90)));
            Wire(audio, "menuBed", Clip("menuBed", 60));
            Wire(audio, "missionBed", Clip("missionBed", 60));
            Wire(audio, "cinematicBed", Clip("cinematicBed", 60));
            foreach (string cue in new[] { "shot", "arrival", "crash", "launch", "miss", "build", "uiClick", "transmission", "alert", "reveal", "engine", "countdown" })
                Wire(audio, cue, Clip(cue, cue == "launch" || cue == "engine" ? 4 : cue == "transmission" ? 2 : .5f));
            return audio;
        }

        /// <summary>
        /// The overlay is a stretched panel holding the progress text. It is wired as a GameObject
        /// and then hidden until it is needed.
        /// </summary>
        public static ScenePortal Portal(Transform canvas)
        {
            RectTransform node = Stretch(UiNode("portal", canvas, typeof(ScenePortal)));
            RectTransform overlay = Panel("overlay", node);
            var portal = node.GetComponent<ScenePortal>();
            Wire(portal, "progress", Text("progress", overlay, "Загрузка · 0%"));
            Wire(portal, "overlay", overlay.gameObject);
            overlay.gameObject.SetActive(false);
            return portal;
        }

        /// <summary>The credits roll: placeholder team and source lists, the text itself as the scroll content, and its buttons.</summary>
        public static CreditsRollView CreditsRoll(string name, Transform canvas, string menuButton)
        {
            var view = Panel(name, canvas).gameObject.AddComponent<CreditsRollView>();
            Wire(view, "teamCredits", TextFile(Placeholder("<b>Лунная база</b>", 36, i => $"Участник команды {i} — роль {i}")));
            Wire(view, "licenses", TextFile(Placeholder("Музыка и материалы", 40, i => $"Источник {i}: лицензия CC BY 4.0, автор {i}")));
            // The scroll area is 900 by 560, centred 20 units above the view's centre.
            var scroll = At(UiNode("scroll", view.transform, typeof(ScrollRect)), 0, 20, 900, 560).GetComponent<ScrollRect>();
            RectTransform viewport = Stretch(UiNode("viewport", scroll.transform, typeof(RectMask2D)));
            TMP_Text text = Text("text", viewport, "");
            RectTransform rect = text.rectTransform;
            // The text is anchored to the viewport's top edge and stretches across its width with
            // a 24 unit margin on each side. With a top pivot it starts 600 units tall and hangs
            // downward as the scroll content.
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(.5f, 1);
            rect.offsetMin = new Vector2(24, -600);
            rect.offsetMax = new Vector2(-24, 0);
            scroll.viewport = viewport;
            scroll.content = rect;
            Wire(view, "text", text);
            Wire(view, "scroll", scroll);
            Wire(view, "close", At(Button("close", view.transform, "Закрыть"), 380, 320, 160, 40));
            Wire(view, "menu", At(Button(menuButton, view.transform, "В меню"), -200, -320, 200, 40));
            // The sources button is kept in a local so its caption can be wired as a separate
            // field.
            UButton sources = At(Button("sources", view.transform, "Музыка и материалы"), 200, -320, 260, 40);
            Wire(view, "sources", sources);
            Wire(view, "sourcesLabel", Label(sources));
            return view;
        }

        /// <summary>
        /// The head line is followed by count lines numbered from 1, all joined with newlines.
        /// </summary>
        private static string Placeholder(string head, int count, Func<int, string> line) =>
            head + "\n" + string.Join("\n", Enumerable.Range(1, count).Select(line));
    }
}
