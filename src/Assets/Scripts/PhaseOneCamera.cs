/*
 * Drives an orbit camera that looks at a focus point from a fixed pitch, a turning yaw and a
 * distance. Keyboard keys and a right- or middle-button drag move the focus, Q and E turn the yaw,
 * and the wheel zooms. Update gathers the input, clamps the focus to its rectangle and rebuilds
 * the pose through UpdatePose, which Awake and FocusAt also call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace AlneLin.Prototype
{
    // Keyboard and drag pan the focus within its bounds. The mouse wheel
    // changes the current projection's scale rather than moving toward the
    // pointer, so the same control has the same result for both overhead and
    // perspective modes.
    [RequireComponent(typeof(Camera))]
    public sealed class PhaseOneCamera : MonoBehaviour
    {
        [SerializeField]
        private Vector3 focus = Vector3.zero;
        [SerializeField]
        private float panSpeed = 12f;
        [SerializeField]
        private float rotationSpeed = 85f;
        [SerializeField]
        private float orbitDistance = 32f;
        [SerializeField]
        private float minZoom = 5f;
        [SerializeField]
        private float maxZoom = 32f;
        [SerializeField]
        private float pitch = 36f;
        [SerializeField]
        private Vector2 minimumFocus = new Vector2(-16f, -10f);
        [SerializeField]
        private Vector2 maximumFocus = new Vector2(16f, 24f);

        private Camera view;
        private float yaw;
        private bool dragging;
        private Vector2 previousPointer;

        private void Awake()
        {
            view = GetComponent<Camera>();
            yaw = transform.eulerAngles.y;
            UpdatePose();
        }

        private void Update()
        {
            // While paused, no input is read and any drag ends, so the camera holds still.
            if (Time.timeScale == 0f)
            {
                dragging = false;
                return;
            }

            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                float right = Axis(
                    keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed,
                    keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed);
                float up = Axis(
                    keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed,
                    keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed);
                float turn = Axis(
                    keyboard.eKey.isPressed,
                    keyboard.qKey.isPressed);
                yaw += turn * rotationSpeed * Time.deltaTime;
                // Clamping keeps diagonal panning at the same speed: (1, 0, 1) has length 1.41 and
                // is scaled to 1.
                Vector3 movement = Vector3.ClampMagnitude(
                    new Vector3(right, 0f, up), 1f);
                // Rotating by yaw makes W pan toward where the camera faces on the ground.
                focus += Quaternion.Euler(0f, yaw, 0f)
                    * movement * (panSpeed * Time.deltaTime);
            }

            Mouse mouse = Mouse.current;
            if (mouse != null)
            {
                Vector2 pointer = mouse.position.ReadValue();
                bool overUi = EventSystem.current
                    && EventSystem.current.IsPointerOverGameObject();
                if (mouse.rightButton.wasPressedThisFrame
                    || mouse.middleButton.wasPressedThisFrame)
                {
                    // A drag starts only from a fresh press outside UI, and ends once neither
                    // button is held.
                    dragging = !overUi;
                    previousPointer = pointer;
                }
                dragging &= mouse.rightButton.isPressed
                    || mouse.middleButton.isPressed;

                if (dragging)
                {
                    // Both pointer positions are cast onto the horizontal plane through the focus,
                    // and moving the focus by their difference keeps the grabbed ground point
                    // under the cursor. The pose is rebuilt only at the end of Update, so both
                    // rays use the same camera.
                    var floor = new Plane(Vector3.up, focus);
                    Ray before = view.ScreenPointToRay(previousPointer);
                    Ray now = view.ScreenPointToRay(pointer);
                    if (floor.Raycast(before, out float beforeDistance)
                        && floor.Raycast(now, out float nowDistance))
                    {
                        focus += before.GetPoint(beforeDistance) - now.GetPoint(nowDistance);
                    }
                }
                // Updated every frame, so a drag begins from the pointer position at the press.
                previousPointer = pointer;

                // Wheel input over UI is ignored, and large deltas are capped at ±3 per frame.
                float scroll = overUi
                    ? 0f
                    : Mathf.Clamp(mouse.scroll.ReadValue().y, -3f, 3f);
                if (view.orthographic)
                {
                    // Zoom is exponential, so each step scales by a fixed ratio. A delta of 1
                    // multiplies the size by e^-0.14, about 0.87, and the result stays within
                    // minZoom to maxZoom.
                    view.orthographicSize = Mathf.Clamp(
                        view.orthographicSize * Mathf.Exp(-0.14f * scroll),
                        minZoom,
                        maxZoom);
                }
                else
                {
                    // Perspective zoom works the same way with a gentler factor, about 0.90 per
                    // unit. orbitDistance starts at maxZoom.
                    orbitDistance = Mathf.Clamp(
                        orbitDistance * Mathf.Exp(-0.1f * scroll),
                        minZoom,
                        maxZoom);
                }
            }

            // The y of each bound holds the z limit. FocusAt does not clamp, so a point outside is
            // pulled back on the next unpaused Update.
            focus.x = Mathf.Clamp(focus.x, minimumFocus.x, maximumFocus.x);
            focus.z = Mathf.Clamp(focus.z, minimumFocus.y, maximumFocus.y);
            UpdatePose();
        }

        private void OnApplicationFocus(bool focused)
        {
            if (!focused)
            {
                // Losing focus ends a drag, and a new button press is needed to start another.
                dragging = false;
            }
        }

        private void UpdatePose()
        {
            var rotation = Quaternion.Euler(pitch, yaw, 0f);
            // Backing off from the focus along the view direction keeps the focus at the centre of
            // the view.
            transform.SetPositionAndRotation(
                focus - rotation * Vector3.forward * orbitDistance,
                rotation);
        }

        public void FocusAt(Vector3 point, float azimuth)
        {
            // Moving the view ends any drag. Keeping the mouse bound while the
            // camera moves would make the drag sample the wrong floor ray.
            dragging = false;
            focus = point;
            yaw = azimuth;
            UpdatePose();
        }

        private static float Axis(bool positive, bool negative)
        {
            // Opposite keys held together cancel to 0.
            return (positive ? 1f : 0f) - (negative ? 1f : 0f);
        }
    }
}
