// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Renderer, MeshRenderer, MeshFilter, LineRenderer; they keep what is set and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile }

    public class Renderer : Component
    {
        private const int WholeRenderer = -1;

        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [System.NonSerialized] private Dictionary<int, MaterialPropertyBlock> m_Blocks;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
            }
        }

        public virtual Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = filter.sharedMesh.bounds;
                var matrix = transform.localToWorldMatrix;
                Vector3 min = local.min, max = local.max;
                var result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
                for (var i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    result.Encapsulate(matrix.MultiplyPoint3x4(corner));
                }
                return result;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            MaterialPropertyBlock stored = null;
            m_Blocks?.TryGetValue(materialIndex, out stored);
            properties.CopyFrom(stored);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, WholeRenderer);

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            m_Blocks ??= new Dictionary<int, MaterialPropertyBlock>();
            if (properties == null)
            {
                m_Blocks.Remove(materialIndex);
                return;
            }
            var copy = new MaterialPropertyBlock();
            copy.CopyFrom(properties);
            m_Blocks[materialIndex] = copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private LineTextureMode m_TextureMode = LineTextureMode.Stretch;
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var resized = m_Positions;
                System.Array.Resize(ref resized, Mathf.Max(0, value));
                m_Positions = resized;
            }
        }

        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        public LineTextureMode textureMode { get => m_TextureMode; set => m_TextureMode = value; }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds (positionCount {m_Positions.Length})");
                return;
            }
            m_Positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            var count = Mathf.Min(positions.Length, m_Positions.Length);
            System.Array.Copy(positions, m_Positions, count);
        }

        /// <summary>
        /// The box spans only the line's points and leaves out widthMultiplier, so it is smaller
        /// than Unity's, which also covers the width of the line.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 World(Vector3 p) => m_UseWorldSpace ? p : transform.TransformPoint(p);
                var result = new Bounds(World(m_Positions[0]), Vector3.zero);
                foreach (var p in m_Positions) result.Encapsulate(World(p));
                return result;
            }
        }
    }
}
