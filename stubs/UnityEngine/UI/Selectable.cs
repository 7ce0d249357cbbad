// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Selectable, Button and Slider.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    /// <summary>
    /// Nothing here handles clicks or submit, so onClick runs only when game code invokes it;
    /// Unity's Button invokes it on a click.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick ??= new ButtonClickedEvent();
            set => m_OnClick = value;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged ??= new SliderEvent();
            set => m_OnValueChanged = value;
        }

        public float minValue
        {
            get => m_MinValue;
            set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); }
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private float ClampValue(float input)
        {
            var clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(clamped) : clamped;
        }

        /// <summary>
        /// Unlike Unity's Slider, this moves no fill or handle graphics: the value is only clamped,
        /// stored and reported.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            var next = ClampValue(input);
            if (m_Value == next) return;
            m_Value = next;
            if (sendCallback) onValueChanged.Invoke(next);
        }
    }
}
