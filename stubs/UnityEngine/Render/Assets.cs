// Stand-in for the Unity engine, written for this game (AlneLin lunar base): asset types (Shader, Material, MaterialPropertyBlock, Mesh, Texture, Texture2D, Sprite, TextAsset, AnimationClip).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    /// <summary>
    /// This stub stores floats but has no SetFloat or GetFloat, which Unity's MaterialPropertyBlock
    /// offers, so only colours can be set.
    /// </summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public void Clear()
        {
            m_Colors.Clear();
            m_Floats.Clear();
        }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out Color value) ? value : default;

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
        [SerializeField] private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; set; }

        private Dictionary<int, Color> Colors => m_Colors ??= new Dictionary<int, Color>();

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Colors[nameID] = value;
        public Color GetColor(int nameID) => Colors.TryGetValue(nameID, out var c) ? c : new Color(0f, 0f, 0f, 0f);
    }

    public sealed class Mesh : Object
    {
        [SerializeField] private Bounds m_Bounds;

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        /// <summary>
        /// Always 1 in this stub, unlike Unity, where subMeshCount is the mesh's actual number of
        /// submeshes.
        /// </summary>
        public int subMeshCount => 1;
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

        public Texture2D texture => m_Texture;

        /// <summary>
        /// The rect, pivot and pixelsPerUnit are ignored in this stub; Unity uses them for the
        /// sprite's area and placement in the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { m_Texture = texture };
    }

    public class TextAsset : Object
    {
        [SerializeField] private string m_Text;

        public TextAsset(string text) => m_Text = text ?? string.Empty;

        public string text => m_Text;
    }

    public sealed class AnimationClip : Object
    {
        // No curves are authored in the stand-in, so a clip lasts no time, as a blank clip does.
        public float length => 0f;

        // Nothing is animated in the stand-in: sampling a clip leaves the object as it is.
        public void SampleAnimation(GameObject go, float time) { }
    }
}
