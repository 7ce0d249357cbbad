// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Image and RawImage.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Filled = 3 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (m_Sprite == value) return; m_Sprite = value; SetVerticesDirty(); }
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                var clamped = Mathf.Clamp01(value);
                if (m_FillAmount == clamped) return;
                m_FillAmount = clamped;
                // Unity marks vertices dirty on any change, whatever the image type, but here only
                // a Filled image is rebuilt.
                if (m_Type == Type.Filled) SetVerticesDirty();
            }
        }

        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : base.mainTexture;

        /// <summary>
        /// Unity's Image also draws sliced and tiled sprites and fills radially or vertically from
        /// any origin, using the sprite's UVs, but this stub keeps the 0-1 quad and fills only
        /// horizontally from the left.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            if (m_Type != Type.Filled || vh.currentVertCount != 4) return;
            // Horizontal fill from the left edge: the right-hand vertices move with fillAmount.
            var r = GetPixelAdjustedRect();
            var x = r.xMin + r.width * m_FillAmount;
            for (var i = 2; i < 4; i++)
            {
                var v = vh.vertices[i];
                v.position.x = x;
                v.uv0.x = m_FillAmount;
                vh.SetUIVertex(v, i);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); }
        }

        public override Texture mainTexture => m_Texture != null ? m_Texture : base.mainTexture;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            var uv = m_UVRect;
            var corners = new[] { new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax), new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMax, uv.yMin) };
            for (var i = 0; i < 4 && i < vh.currentVertCount; i++)
            {
                var v = vh.vertices[i];
                v.uv0 = corners[i];
                vh.SetUIVertex(v, i);
            }
        }
    }
}
