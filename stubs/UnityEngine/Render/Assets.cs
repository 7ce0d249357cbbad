// Stand-in for the Unity engine, written for this game (AlneLin lunar base): asset types (Shader, Material, MaterialPropertyBlock, Mesh, Texture, Texture2D, Sprite, TextAsset, AnimationClip).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static Shader Find(string name)
        {
            if (s_Found.TryGetValue(name, out var shader) && shader != null) return shader;
            return s_Found[name] = new Shader { name = name };
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public bool isEmpty => m_Colors.Count == 0 && m_Floats.Count == 0;

        public void Clear()
        {
            m_Colors.Clear();
            m_Floats.Clear();
        }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out var c) ? c : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out var f) ? f : 0f;

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            Clear();
            if (source == null) return;
            foreach (var pair in source.m_Colors) m_Colors[pair.Key] = pair.Value;
            foreach (var pair in source.m_Floats) m_Floats[pair.Key] = pair.Value;
        }
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        [SerializeField] private Shader m_Shader;
        [SerializeField] private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        [SerializeField] private Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public Material(Shader shader) => m_Shader = shader;

        public Material(Material source)
        {
            if (source == null) return;
            m_Shader = source.m_Shader;
            name = source.name;
            foreach (var pair in source.Colors) Colors[pair.Key] = pair.Value;
            foreach (var pair in source.Floats) Floats[pair.Key] = pair.Value;
        }

        private Dictionary<int, Color> Colors => m_Colors ??= new Dictionary<int, Color>();
        private Dictionary<int, float> Floats => m_Floats ??= new Dictionary<int, float>();

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => Colors.ContainsKey(nameID) || Floats.ContainsKey(nameID);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Colors.TryGetValue(nameID, out var c) ? c : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Floats.TryGetValue(nameID, out var f) ? f : 0f;
    }

    public sealed class Mesh : Object
    {
        [SerializeField] private Bounds m_Bounds;
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public int subMeshCount => 1;
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set => m_Triangles = value != null ? (int[])value.Clone() : new int[0];
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
    }

    public class Texture : Object
    {
        [SerializeField] private protected int m_Width;
        [SerializeField] private protected int m_Height;

        public virtual int width => m_Width;
        public virtual int height => m_Height;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height);
        public float pixelsPerUnit => m_PixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
    }

    public class TextAsset : Object
    {
        [SerializeField] private string m_Text;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) => m_Text = text ?? string.Empty;

        public string text => m_Text;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_Text);
        public override string ToString() => m_Text;
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] private float m_Length;
        [SerializeField] private float m_FrameRate = 60f;

        // Settable in the stand-in so the host can give a blank clip its duration.
        public float length { get => m_Length; set => m_Length = Mathf.Max(0f, value); }
        public float frameRate { get => m_FrameRate; set => m_FrameRate = value; }

        public void SampleAnimation(GameObject go, float time) { }
    }
}
