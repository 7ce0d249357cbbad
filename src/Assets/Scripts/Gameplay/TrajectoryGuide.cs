/*
 * Styles a launch arc's LineRenderer and adds a child ring marker for the predicted impact point.
 * The constructor switches the arc to a shared dashed material loaded from Resources and gives the
 * arc's previous material to the marker. Draw tints both renderers through one property block and
 * lays a 32-point ring around the given point, showing it only while the arc is visible. Hide
 * turns the ring off.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace AlneLin.Prototype
{
    internal sealed class TrajectoryGuide
    {
        public static readonly Color Hit = new(.34f, 1f, .81f);
        public static readonly Color Obstructed = new(1f, .81f, .26f);
        public static readonly Color Miss = new(1f, .39f, .14f);
        static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        /// <summary>
        /// Static so the Resources lookup is shared by every guide; it is tried again while it
        /// stays null.
        /// </summary>
        static Material dashedMaterial;
        readonly LineRenderer arc, marker;
        readonly MaterialPropertyBlock style = new();
        readonly Vector3[] ring = new Vector3[32];

        public TrajectoryGuide(LineRenderer arc)
        {
            this.arc = arc;
            Material material = arc.sharedMaterial;
            if (!dashedMaterial) dashedMaterial = Resources.Load<Material>("Trajectory Dashes");
            // Falls back to the arc's own material if the dashed material is not found.
            arc.sharedMaterial = dashedMaterial ? dashedMaterial : material;
            arc.textureMode = LineTextureMode.Tile;
            GameObject markerObject = new("Predicted impact");
            markerObject.transform.SetParent(arc.transform, false);
            marker = markerObject.AddComponent<LineRenderer>();
            marker.sharedMaterial = material;
            marker.shadowCastingMode = ShadowCastingMode.Off;
            marker.receiveShadows = false;
            marker.useWorldSpace = true;
            marker.loop = true;
            marker.widthMultiplier = .11f;
            marker.positionCount = ring.Length;
            marker.enabled = false;
        }

        public void Draw(Vector3 center, Color color)
        {
            // A property block recolors each renderer without creating material instances.
            style.SetColor(BaseColor, color);
            arc.SetPropertyBlock(style);
            marker.SetPropertyBlock(style);
            for (int i = 0; i < ring.Length; i++)
            {
                float angle = 2f * Mathf.PI * i / ring.Length;
                // Ring radius is 0.68, lifted 0.12 above the centre.
                ring[i] = center + new Vector3(Mathf.Cos(angle) * .68f, .12f, Mathf.Sin(angle) * .68f);
            }
            marker.SetPositions(ring);
            marker.enabled = arc.enabled;
        }

        public void Hide() => marker.enabled = false;
    }
}
