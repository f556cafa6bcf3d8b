// Not a Unity API: how host/ works the stand-in's keyboard and mouse. Changes are queued and applied at the
// start of the next frame (Engine.FrameStarted), where the enabled actions bound to the changed controls react.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    /// <summary>Not a Unity API: the host's hands on the keyboard and mouse.</summary>
    public static class InputDriver
    {
        private enum Kind { Button, Position, Delta }

        private struct Change
        {
            public int Frame;
            public Kind Kind;
            public string Control;
            public bool Down;
            public Vector2 Value;
        }

        private static readonly List<Change> queue = new List<Change>();
        private static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static int frame;

        static InputDriver()
        {
            Engine.FrameStarted += OnFrameStarted;
        }

        /// <summary>
        /// Not a Unity API: whether a key or mouse button has this control name (case-insensitive), e.g. "w",
        /// "escape", "leftShift", "digit1" (or "1"), "leftButton".
        /// </summary>
        public static bool IsControl(string name) => Canonical(name) != null;

        /// <summary>Not a Unity API: a key or mouse button by its control name goes down or up at the start of the next frame.</summary>
        public static void SetButton(string name, bool down)
        {
            string control = Canonical(name) ?? throw new ArgumentException("Unknown key or mouse button: " + name);
            queue.Add(new Change { Frame = frame + 1, Kind = Kind.Button, Control = control, Down = down });
        }

        /// <summary>Not a Unity API: a key or mouse button goes down at the start of the next frame and up at the start of the one after.</summary>
        public static void Press(string name)
        {
            SetButton(name, true);
            queue.Add(new Change { Frame = frame + 2, Kind = Kind.Button, Control = Canonical(name), Down = false });
        }

        /// <summary>
        /// Not a Unity API: the pointer moves to this position in screen pixels (1920 × 1080, origin bottom-left) at
        /// the start of the next frame; that frame's pointer delta is the move.
        /// </summary>
        public static void SetPointerPosition(Vector2 position)
            => queue.Add(new Change { Frame = frame + 1, Kind = Kind.Position, Value = position });

        /// <summary>Not a Unity API: mouse motion for the next frame's pointer delta, the position staying where it is.</summary>
        public static void AddPointerDelta(Vector2 delta)
            => queue.Add(new Change { Frame = frame + 1, Kind = Kind.Delta, Value = delta });

        // Makes sure the driver follows the frame loop once anything reads input.
        internal static void Hook() { }

        // The control names accepted, canonical spelling; "1" is the binding path's name for digit1.
        internal static string Canonical(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Length == 1 && char.IsDigit(name[0])) name = "digit" + name;
            return Keyboard.KeyNames.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                   ?? Mouse.ButtonNames.FirstOrDefault(b => string.Equals(b, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static bool IsMouseButton(string control) => Array.IndexOf(Mouse.ButtonNames, control) >= 0;

        internal static bool IsDown(string control)
            => IsMouseButton(control) ? Mouse.current.Down.Contains(control) : Keyboard.current.Down.Contains(control);

        internal static void Enabled(InputAction action)
        {
            if (!enabledActions.Contains(action)) enabledActions.Add(action);
        }

        internal static void Disabled(InputAction action) => enabledActions.Remove(action);

        private static void OnFrameStarted()
        {
            frame++;
            Mouse mouse = Mouse.current;
            if (mouse.Delta != Vector2.zero)
            {
                mouse.Delta = Vector2.zero;
                Notify();
            }
            var due = queue.Where(c => c.Frame <= frame).ToList();
            queue.RemoveAll(c => c.Frame <= frame);
            foreach (Change change in due)
            {
                switch (change.Kind)
                {
                    case Kind.Button:
                        InputDevice device = IsMouseButton(change.Control) ? (InputDevice)mouse : Keyboard.current;
                        if (change.Down) device.Down.Add(change.Control);
                        else device.Down.Remove(change.Control);
                        break;
                    case Kind.Position:
                        mouse.Delta += change.Value - mouse.Position;
                        mouse.Position = change.Value;
                        break;
                    case Kind.Delta:
                        mouse.Delta += change.Value;
                        break;
                }
                Notify();
            }
        }

        // Each enabled action looks at its controls after a change and raises performed as Unity would.
        private static void Notify()
        {
            foreach (InputAction action in enabledActions.ToArray())
                if (action.enabled) action.Update();
        }
    }
}
