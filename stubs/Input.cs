// Stand-in for Unity's Input System and legacy Input: keys and buttons the host sets, actions bound to them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Space, Escape
    }

    public enum InputActionType
    {
        Value, Button
    }

    public class ButtonControl
    {
        private bool down;
        private int downFrame = int.MinValue;

        public bool isPressed => down;

        // Down between frames while frameCount was N: the press shows in frame N + 1.
        public bool wasPressedThisFrame => downFrame != int.MinValue && downFrame + 1 == Time.frameCount;

        internal void Set(bool isDown)
        {
            if (isDown && !down)
            {
                downFrame = Time.frameCount;
            }

            down = isDown;
        }

        internal void Release()
        {
            down = false;
            downFrame = int.MinValue;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; } = new Keyboard();

        private Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                keys[key] = new KeyControl();
            }
        }

        public KeyControl this[Key key] => keys[key];
        public KeyControl wKey => keys[Key.W];
        public KeyControl aKey => keys[Key.A];
        public KeyControl sKey => keys[Key.S];
        public KeyControl dKey => keys[Key.D];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl escapeKey => keys[Key.Escape];

        internal void ReleaseAll()
        {
            foreach (KeyControl control in keys.Values)
            {
                control.Release();
            }
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();

        private Mouse()
        {
        }
    }

    internal static class InputDevices
    {
        internal static void SetKey(Key key, bool isDown) => Keyboard.current[key].Set(isDown);

        internal static void SetMouseButton(bool isDown) => Mouse.current.leftButton.Set(isDown);

        internal static void Reset()
        {
            Keyboard.current.ReleaseAll();
            Mouse.current.leftButton.Release();
        }

        // "<Keyboard>/upArrow" -> Key.UpArrow; the stand-in knows keyboard keys only.
        internal static Key ParseKeyPath(string path)
        {
            const string prefix = "<Keyboard>/";
            if (path != null && path.StartsWith(prefix, StringComparison.Ordinal) &&
                Enum.TryParse(path.Substring(prefix.Length), true, out Key key) && key != Key.None)
            {
                return key;
            }

            throw new NotSupportedException("Input stand-in: unknown binding path " + path);
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap map = maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException("Cannot find action map '" + nameOrId + "'");
            }

            return map;
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value)
        {
            var action = new InputAction(name, type);
            actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException("Cannot find action '" + actionNameOrId + "'");
            }

            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());

        public void Disable() => actions.ForEach(a => a.Disable());
    }

    public class InputAction
    {
        private readonly List<Key> keys = new List<Key>();
        private readonly List<Composite> composites = new List<Composite>();

        /// <summary>
        /// The type argument is dropped and never kept in this stub, whereas Unity stores it as the
        /// action's type, which changes how the action reports presses and values.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
        }

        public string name { get; }
        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        public void AddBinding(string path) => keys.Add(InputDevices.ParseKeyPath(path));

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            // Only the 2DVector composite is accepted here, and any other name throws
            // NotSupportedException, while Unity also offers composites such as 1DAxis and
            // 3DVector.
            if (composite != "2DVector")
            {
                throw new NotSupportedException("Input stand-in: composite " + composite);
            }

            var parts = new Composite();
            composites.Add(parts);
            return new CompositeSyntax(parts);
        }

        public bool IsPressed()
        {
            if (!enabled)
            {
                return false;
            }

            return keys.Exists(k => Keyboard.current[k].isPressed) || composites.Exists(c => c.Read() != Vector2.zero);
        }

        public bool WasPressedThisFrame()
        {
            if (!enabled)
            {
                return false;
            }

            return keys.Exists(k => Keyboard.current[k].wasPressedThisFrame) ||
                composites.Exists(c => c.parts.Exists(p => Keyboard.current[p.Value].wasPressedThisFrame));
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Only Vector2 can be read, and only from 2DVector composites, so plain key bindings
            // add nothing to the result; Unity reads whatever value type the bound controls
            // produce.
            if (typeof(TValue) == typeof(Vector2))
            {
                // The most actuated binding wins, as in Unity.
                Vector2 best = Vector2.zero;
                if (enabled)
                {
                    foreach (Composite composite in composites)
                    {
                        Vector2 value = composite.Read();
                        if (value.sqrMagnitude > best.sqrMagnitude)
                        {
                            best = value;
                        }
                    }
                }

                return (TValue)(object)best;
            }

            throw new NotSupportedException("Input stand-in: ReadValue<" + typeof(TValue).Name + ">");
        }

        internal sealed class Composite
        {
            internal readonly List<KeyValuePair<string, Key>> parts = new List<KeyValuePair<string, Key>>();

            private float Part(string partName)
            {
                return parts.Exists(p => string.Equals(p.Key, partName, StringComparison.OrdinalIgnoreCase) &&
                    Keyboard.current[p.Value].isPressed) ? 1f : 0f;
            }

            // The 2DVector composite's default mode, DigitalNormalized.
            internal Vector2 Read()
            {
                var value = new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down"));
                return value == Vector2.zero ? value : value.normalized;
            }
        }

        public struct CompositeSyntax
        {
            private readonly Composite composite;

            internal CompositeSyntax(Composite composite)
            {
                this.composite = composite;
            }

            public CompositeSyntax With(string name, string binding)
            {
                composite.parts.Add(new KeyValuePair<string, Key>(name, InputDevices.ParseKeyPath(binding)));
                return this;
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.InputSystem;

    public enum KeyCode
    {
        None = 0,
        Space = 32
    }

    public static class Input
    {
        public static float GetAxisRaw(string axisName)
        {
            Keyboard k = Keyboard.current;
            // Axes come straight from the WASD and arrow keys in this stub, not from Unity's Input
            // Manager settings, and no gamepad or joystick feeds them.
            switch (axisName)
            {
                case "Horizontal":
                    return Axis(k.dKey.isPressed || k.rightArrowKey.isPressed, k.aKey.isPressed || k.leftArrowKey.isPressed);
                case "Vertical":
                    return Axis(k.wKey.isPressed || k.upArrowKey.isPressed, k.sKey.isPressed || k.downArrowKey.isPressed);
                default:
                    throw new ArgumentException("Input stand-in: no axis " + axisName);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            // Only Space is recognised here and every other KeyCode gives false, while Unity
            // reports a press of any key; KeyCode itself lists just None and Space in this stub.
            return key == KeyCode.Space && Keyboard.current.spaceKey.wasPressedThisFrame;
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0 is tracked in this stub, while Unity also reports the right and middle
            // buttons as 1 and 2.
            return button == 0 && Mouse.current.leftButton.wasPressedThisFrame;
        }

        private static float Axis(bool positive, bool negative) => (positive ? 1f : 0f) - (negative ? 1f : 0f);
    }
}
