// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Graphic, MaskableGraphic, VertexHelper and UIVertex; meshes are built and kept, never drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public class VertexHelper
    {
        public readonly List<UIVertex> vertices = new List<UIVertex>();
        public readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
            => vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Texture2D s_WhiteTexture;

        [SerializeField] private Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        // Stand-in only: the vertices and triangles of the last OnPopulateMesh.
        [System.NonSerialized] public VertexHelper builtMesh;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// Unity returns the default UI material when none is set, but here the getter gives null
        /// until a material is assigned.
        /// </summary>
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var found = t.GetComponent<Canvas>();
                    if (found != null && found.enabled) return found;
                }
                return null;
            }
        }

        /// <summary>
        /// Unity returns Texture2D.whiteTexture here, but this stub creates and caches its own 4x4
        /// texture.
        /// </summary>
        public virtual Texture mainTexture
            => s_WhiteTexture != null ? s_WhiteTexture : (s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" });

        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>
        /// Unity only marks the graphic dirty and rebuilds it later in the canvas update, but this
        /// stub rebuilds the mesh at once when the graphic is active and enabled.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            if (isActiveAndEnabled) Rebuild();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Rebuild();
        }

        private void Rebuild()
        {
            var helper = new VertexHelper();
            OnPopulateMesh(helper);
            builtMesh = helper;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 tint = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), tint, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), tint, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), tint, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), tint, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
