/*
 * Whiteidel mask polygon whose shape depends on the cutscene frame index. Show stores the index
 * and marks the vertices dirty, so the next OnPopulateMesh rebuilds the outline. Outline points
 * are normalized to the rect, and any index without a shape falls back to the full rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class CutsceneLayerMask : MaskableGraphic
    {
        private int frame;

        public void Show(int index) { frame = index; SetVerticesDirty(); }

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            // Points are fractions of the rect with (0,0) at the bottom left, for example 0.575
            // along the bottom edge for frame 0.
            var outline = frame switch
            {
                0 => new[] { new Vector2(0, 0), new Vector2(.575f, 0), new Vector2(.94f, 1), new Vector2(0, 1) },
                1 => new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(.45f, 1), new Vector2(.255f, .6f), new Vector2(0, .53f) },
                2 => new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(.54f, 1), new Vector2(.21f, .5f), new Vector2(0, .39f) },
                3 => new[] { new Vector2(0, 0), new Vector2(.735f, 0), new Vector2(.98f, 1), new Vector2(0, 1) },
                4 => new[] { new Vector2(0, .34f), new Vector2(.87f, .12f), new Vector2(1, .18f), new Vector2(1, 1), new Vector2(0, 1) },
                _ => new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up }
            };
            var r = GetPixelAdjustedRect();
            // Example: with rect min (0,0) and size (800,600), the point (0.575,0) lands at
            // (460,0).
            foreach (var p in outline) mesh.AddVert(r.min + Vector2.Scale(p, r.size), Color.white, Vector2.zero);
            // Fan from the first point: four points give two triangles and six give four.
            for (var i = 1; i < outline.Length - 1; i++) mesh.AddTriangle(0, i, i + 1);
        }
    }
}
