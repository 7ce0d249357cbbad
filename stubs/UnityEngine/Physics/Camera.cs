// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Camera (perspective and orthographic over a 1280 x 720 screen) and Screen.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The screen is fixed at 1280 by 720 in this stub, where Unity reports the size of the real
    /// window.
    /// </summary>
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;
        private bool m_Orthographic;
        private float m_OrthographicSize = 5f;
        private float m_NearClipPlane = 0.3f;
        private float m_Aspect = -1f;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.isActiveAndEnabled) continue;
                    if (camera.CompareTag("MainCamera")) return camera;
                    // When no active camera is tagged MainCamera, this stub returns the first
                    // active one, unlike Unity, which returns null.
                    if (first == null) first = camera;
                }
                return first;
            }
        }

        private Vector2 HalfExtentAt(float distance)
        {
            float halfHeight = m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f) * distance;
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtentAt(position.z);
            var local = new Vector3((2f * position.x - 1f) * half.x, (2f * position.y - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtentAt(m_Orthographic ? 1f : local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction = m_Orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, direction);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
