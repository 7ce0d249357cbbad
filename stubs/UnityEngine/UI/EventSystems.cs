// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.EventSystems (UIBehaviour, EventSystem, pointer data); no UI raycasting is done.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) => currentEventSystem = eventSystem;
        public EventSystem currentEventSystem { get; }
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;
        [System.NonSerialized] private GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;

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

        public void SetSelectedGameObject(GameObject selected) => m_CurrentSelected = selected;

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
