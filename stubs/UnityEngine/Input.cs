// Stand-in for the legacy UnityEngine.Input and KeyCode: keys and the "Mouse X" axis read from the same
// keyboard and mouse as the Input System stand-in.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274
    }

    public static class Input
    {
        // The input manager's default sensitivity of the mouse axes.
        private const float MouseSensitivity = 0.1f;

        /// <summary>True while the key is held.</summary>
        public static bool GetKey(KeyCode key) => InputDriver.IsDown(ControlName(key));

        /// <summary>"Mouse X": this frame's horizontal pointer motion times the axis sensitivity.</summary>
        public static float GetAxis(string axisName)
        {
            InputDriver.Hook();
            switch (axisName)
            {
                case "Mouse X": return Mouse.current.Delta.x * MouseSensitivity;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static string ControlName(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.UpArrow: return "upArrow";
                case KeyCode.DownArrow: return "downArrow";
                default: return key.ToString().ToLowerInvariant();
            }
        }
    }
}
