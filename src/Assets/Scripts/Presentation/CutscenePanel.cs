/*
 * Cuts a polygonal panel out of an artwork texture. The outline is given in artwork pixels
 * measured from the top edge. Each point becomes both a UV and a position scaled into the
 * graphic's rect, so the artwork maps onto the whole rect and only the outlined region is drawn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class CutscenePanel : MaskableGraphic
    {
        [SerializeField] private Texture2D artwork;
        [SerializeField] private Vector2[] outline;

        public override Texture mainTexture => artwork ? artwork : base.mainTexture;

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            // Without a texture or with fewer than 3 points the panel draws nothing.
            if (!artwork || outline == null || outline.Length < 3)
                return;
            var rect = GetPixelAdjustedRect();
            foreach (var source in outline)
            {
                // Y is flipped because outline y counts down from the top of the image while UV y
                // counts up. Example: on a 1024 by 512 artwork, point (256,128) gives UV
                // (0.25,0.75).
                var uv = new Vector2(source.x / artwork.width, 1f - source.y / artwork.height);
                var point = new Vector2(rect.xMin + rect.width * uv.x, rect.yMin + rect.height * uv.y);
                mesh.AddVert(point, color, uv);
            }
            // Fan triangulation from the first outline point.
            for (var i = 1; i < outline.Length - 1; i++)
                mesh.AddTriangle(0, i, i + 1);
        }
    }
}
