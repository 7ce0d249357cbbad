// Stand-in for the Unity engine, written for this game (AlneLin lunar base): the Input System devices (Keyboard, Mouse) fed by the host and latched once per frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
    }

    public class ButtonControl : InputControl
    {
        private bool m_Down;
        private bool m_Now;
        private bool m_Pressed, m_WasPressed;
        public bool isPressed => m_Now;
        public bool wasPressedThisFrame => m_WasPressed;
        /// <summary>A press and release between two frames still count as a press in the next frame.</summary>
        public void SetPressed(bool down)
        {
            m_Pressed |= down && !m_Down;
            m_Down = down;
        }
        internal void Latch()
        {
            m_WasPressed = m_Pressed;
            m_Pressed = false;
            m_Now = m_Down;
        }
        internal void Clear() => m_Down = m_Now = m_Pressed = m_WasPressed = false;
    }

    public sealed class KeyControl : ButtonControl
    {
    }

    public sealed class Vector2Control : InputControl
    {
        private Vector2 m_Value;

        public Vector2 ReadValue() => m_Value;

        public void Set(Vector2 value) => m_Value = value;

        internal void Clear() => m_Value = Vector2.zero;
    }

    public abstract class InputDevice
    {
        internal abstract void Latch();
        internal abstract void Clear();
    }

    public sealed class Keyboard : InputDevice
    {
        /// <summary>
        /// This is a fixed instance that is never null. In the Input System, Keyboard.current is
        /// null when no keyboard is present, and the same holds for Mouse.current.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        private readonly Dictionary<string, KeyControl> m_Keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        private Keyboard()
        {
            foreach (PropertyInfo property in typeof(Keyboard).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.PropertyType != typeof(KeyControl) || !property.Name.EndsWith("Key")) continue;
                string key = property.Name.Substring(0, property.Name.Length - 3);
                m_Keys[key] = new KeyControl { name = key };
            }
        }

        private KeyControl K(string key) => m_Keys[key];

        public KeyControl FindKey(string name) => name != null && m_Keys.TryGetValue(name, out KeyControl key) ? key : null;


        public KeyControl spaceKey => K("space");
        public KeyControl escapeKey => K("escape");
        public KeyControl enterKey => K("enter");
        public KeyControl aKey => K("a");
        public KeyControl dKey => K("d");
        public KeyControl eKey => K("e");
        public KeyControl jKey => K("j");
        public KeyControl lKey => K("l");
        public KeyControl qKey => K("q");
        public KeyControl sKey => K("s");
        public KeyControl wKey => K("w");
        /// <summary>
        /// The control name here is "digit1", taken from the property name; in the Input System
        /// this key's control is named "1".
        /// </summary>
        public KeyControl digit1Key => K("digit1");
        public KeyControl digit2Key => K("digit2");
        public KeyControl digit3Key => K("digit3");
        public KeyControl leftBracketKey => K("leftBracket");
        public KeyControl rightBracketKey => K("rightBracket");
        public KeyControl upArrowKey => K("upArrow");
        public KeyControl downArrowKey => K("downArrow");
        public KeyControl leftArrowKey => K("leftArrow");
        public KeyControl rightArrowKey => K("rightArrow");


        internal override void Latch()
        {
            foreach (KeyControl key in m_Keys.Values) key.Latch();
        }

        internal override void Clear()
        {
            foreach (KeyControl key in m_Keys.Values) key.Clear();
        }
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton" };

        /// <summary>
        /// Scroll is not reset each frame, so it keeps the last value set until Set or Clear. In
        /// the Input System, scroll is a per-frame delta that returns to zero.
        /// </summary>
        internal override void Latch()
        {
            leftButton.Latch();
            rightButton.Latch();
            middleButton.Latch();
        }

        internal override void Clear()
        {
            position.Clear();
            scroll.Clear();
            leftButton.Clear();
            rightButton.Clear();
            middleButton.Clear();
        }
    }
}
