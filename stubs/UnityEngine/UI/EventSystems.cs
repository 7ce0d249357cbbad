// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.EventSystems (UIBehaviour, EventSystem, pointer data); no UI raycasting is done.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) => currentEventSystem = eventSystem;
        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>
        /// Adds no hits, so IsPointerOverGameObject always returns false in this stub, where Unity
        /// fills the list from the active raycasters.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();

        public bool IsPointerOverGameObject()
        {
            var hits = new List<RaycastResult>();
            var pointer = new PointerEventData(this);
            if (Mouse.current != null) pointer.position = Mouse.current.position.ReadValue();
            RaycastAll(pointer, hits);
            return hits.Count > 0;
        }
    }
}
