// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Graphics.RenderMesh and RenderParams; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct RenderParams
    {
        public RenderParams(Material mat)
        {
            material = mat;
            camera = null;
            matProps = null;
            shadowCastingMode = ShadowCastingMode.Off;
            receiveShadows = false;
            layer = 0;
            worldBounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public Material material { get; set; }
        public Camera camera { get; set; }
        public MaterialPropertyBlock matProps { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public int layer { get; set; }
        public Bounds worldBounds { get; set; }
    }

    public static class Graphics
    {
        // Nothing is drawn in the stand-in.
        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }
    }
}
