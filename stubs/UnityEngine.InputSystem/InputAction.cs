// Stand-in for UnityEngine.InputSystem.InputAction and InputActionType: an action bound to keys, mouse buttons,
// the pointer's position and delta, or a 2D vector composite of four buttons. An enabled button action raises
// performed when a bound control goes down; a value action when its value changes to a non-zero one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value = 0,
        Button = 1
    }

    public sealed class InputAction
    {
        public struct CallbackContext { }

        // One binding: a control path, or a part of a composite.
        internal sealed class Binding
        {
            public string Control;      // canonical key or mouse button name, or "position" / "delta" of the pointer
            public bool Pointer;
            public Composite Composite; // set on a composite's parts
            public string Part;
        }

        internal sealed class Composite
        {
            public readonly List<Binding> Parts = new List<Binding>();
        }

        private const float PressPoint = 0.5f;

        internal readonly List<Binding> Bindings = new List<Binding>();
        private readonly string name;
        private readonly InputActionType type;
        private bool wasPressed;
        private Vector2 lastValue;

        internal InputAction(string name, InputActionType type)
        {
            this.name = name;
            this.type = type;
            InputDriver.Hook();
        }

        internal bool enabled { get; private set; }

        public event Action<CallbackContext> performed;

        /// <summary>While enabled: a bound button is held (a value action: its value is at least the press point).</summary>
        public bool IsPressed()
        {
            if (!enabled) return false;
            return type == InputActionType.Button ? AnyButtonDown() : VectorValue().magnitude >= PressPoint;
        }

        /// <summary>The current Vector2 value while enabled, else the default.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default;
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)VectorValue();
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
        }

        internal void Enable()
        {
            if (enabled) return;
            enabled = true;
            // A control already held when the action is enabled does not count as a press.
            wasPressed = AnyButtonDown();
            lastValue = VectorValue();
            InputDriver.Enabled(this);
        }

        internal void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputDriver.Disabled(this);
        }

        // After a change of the devices: performed on a press (buttons) or a change to a non-zero value (values).
        internal void Update()
        {
            if (type == InputActionType.Button)
            {
                bool pressed = AnyButtonDown();
                if (pressed && !wasPressed) RaisePerformed();
                wasPressed = pressed;
                return;
            }
            Vector2 value = VectorValue();
            if (value == lastValue) return;
            lastValue = value;
            if (value != Vector2.zero) RaisePerformed();
        }

        private void RaisePerformed()
        {
            if (performed == null) return;
            foreach (Action<CallbackContext> listener in performed.GetInvocationList().Cast<Action<CallbackContext>>())
            {
                try
                {
                    listener(new CallbackContext());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private bool AnyButtonDown() => Bindings.Any(b => !b.Pointer && InputDriver.IsDown(b.Control));

        // The bound control with the largest magnitude gives the value, as Unity resolves several bindings.
        private Vector2 VectorValue()
        {
            Vector2 best = Vector2.zero;
            var composites = new HashSet<Composite>();
            foreach (Binding b in Bindings)
            {
                Vector2 value;
                if (b.Composite != null)
                {
                    if (!composites.Add(b.Composite)) continue;
                    value = CompositeValue(b.Composite);
                }
                else if (b.Pointer) value = b.Control == "position" ? Mouse.current.Position : Mouse.current.Delta;
                else value = InputDriver.IsDown(b.Control) ? Vector2.right : Vector2.zero;
                if (value.sqrMagnitude > best.sqrMagnitude) best = value;
            }
            return best;
        }

        // The 2D vector composite in its default mode: digital parts, the result normalised.
        private static Vector2 CompositeValue(Composite composite)
        {
            bool Down(string part) => composite.Parts.Any(p => string.Equals(p.Part, part, StringComparison.OrdinalIgnoreCase)
                                                             && InputDriver.IsDown(p.Control));
            var value = new Vector2((Down("Right") ? 1f : 0f) - (Down("Left") ? 1f : 0f), (Down("Up") ? 1f : 0f) - (Down("Down") ? 1f : 0f));
            return value == Vector2.zero ? value : value.normalized;
        }

        // "<Keyboard>/w", "<Keyboard>/1", "<Mouse>/leftButton", "<Pointer>/position", "<Mouse>/delta"...
        internal static Binding Parse(string path)
        {
            int slash = path.IndexOf('/');
            string device = slash > 0 ? path.Substring(0, slash).Trim('<', '>') : "";
            string control = slash > 0 ? path.Substring(slash + 1) : path;
            bool pointerDevice = device.Equals("Mouse", StringComparison.OrdinalIgnoreCase) || device.Equals("Pointer", StringComparison.OrdinalIgnoreCase);
            if (pointerDevice && (control.Equals("position", StringComparison.OrdinalIgnoreCase) || control.Equals("delta", StringComparison.OrdinalIgnoreCase)))
                return new Binding { Control = control.ToLowerInvariant(), Pointer = true };
            string canonical = InputDriver.Canonical(control);
            bool keyboard = device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase);
            if (canonical == null || keyboard == InputDriver.IsMouseButton(canonical) || (!keyboard && !pointerDevice))
                throw new ArgumentException("Binding path not supported by the stand-in: " + path);
            return new Binding { Control = canonical };
        }
    }
}
