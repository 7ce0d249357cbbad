/*
 * Draws a cut-corner UI frame as a procedural mesh in one rebuild pass. The pass lays down a
 * filled hexagon in the graphic's color, a one-unit border along every edge in a color blended
 * toward blue-grey, an accent bar at the top left and three slanted accent ticks at the bottom
 * right. Everything is derived from the pixel-adjusted rect on each rebuild. Quad appends separate
 * four-vertex pieces after the hexagon fan, so each piece indexes only its own vertices.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class ConsoleFrame : MaskableGraphic
    {
        [SerializeField] private Color accent = new Color(1f, .48f, .18f, 1f);

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            var r = GetPixelAdjustedRect();
            // Rects smaller than 24 by 18 get an empty mesh, because the 10-unit corner cuts and
            // the accent pieces would overlap or fold over.
            if (r.width < 24f || r.height < 18f) return;
            // Hexagon corners run counter-clockwise from the bottom-left cut, with the bottom-left
            // and top-right corners trimmed by 10 units.
            var cut = new[] { new Vector2(r.xMin, r.yMin + 10f), new Vector2(r.xMin + 10f, r.yMin), new Vector2(r.xMax, r.yMin),
                new Vector2(r.xMax, r.yMax - 10f), new Vector2(r.xMax - 10f, r.yMax), new Vector2(r.xMin, r.yMax) };
            foreach (var p in cut) mesh.AddVert(p, color, Vector2.zero);
            // Fan triangulation from vertex 0 fits this convex hexagon: six corners give four
            // triangles.
            for (var i = 1; i < cut.Length - 1; i++) mesh.AddTriangle(0, i, i + 1);

            var shade = Color.Lerp(color, new Color(.42f, .54f, .61f), .55f);
            for (var i = 0; i < cut.Length; i++)
            {
                var a = cut[i];
                var b = cut[(i + 1) % cut.Length];
                // Perpendicular turns the edge direction 90 degrees counter-clockwise, which
                // points inward on this counter-clockwise outline. For example, the bottom edge
                // runs along (1,0) and its strip grows toward (0,1), one unit inside the fill.
                var perpendicular = Vector2.Perpendicular((b - a).normalized);
                Quad(mesh, a, b, b + perpendicular, a + perpendicular, shade);
            }
            Quad(mesh, new Vector2(r.xMin + 1f, r.yMax - 3f), new Vector2(r.xMin + 46f, r.yMax - 3f),
                new Vector2(r.xMin + 49f, r.yMax), new Vector2(r.xMin + 1f, r.yMax), accent);
            for (var i = 0; i < 3; i++)
            {
                // The ticks start at xMax minus 29, 36 and 43. Each one is 3 units wide and leans
                // 4 units right over its 4-unit height.
                var x = r.xMax - 29f - i * 7f;
                var y = r.yMin + 5f;
                Quad(mesh, new Vector2(x, y), new Vector2(x + 3f, y), new Vector2(x + 7f, y + 4f), new Vector2(x + 4f, y + 4f), accent);
            }
        }

        private static void Quad(VertexHelper mesh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color32 tint)
        {
            // The base index is read before adding, so both triangles address this quad's four new
            // vertices whatever was added earlier.
            var first = mesh.currentVertCount;
            mesh.AddVert(a, tint, Vector2.zero);
            mesh.AddVert(b, tint, Vector2.zero);
            mesh.AddVert(c, tint, Vector2.zero);
            mesh.AddVert(d, tint, Vector2.zero);
            mesh.AddTriangle(first, first + 1, first + 2);
            mesh.AddTriangle(first, first + 2, first + 3);
        }
    }
}
