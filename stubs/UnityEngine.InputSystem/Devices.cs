// Stand-in for UnityEngine.InputSystem's InputDevice, Keyboard and Mouse: the current keyboard's keys and the
// current mouse's buttons, position and delta, as host/ sets them through InputDriver at the start of a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        internal readonly HashSet<string> Down = new HashSet<string>();
    }

    public class Keyboard : InputDevice
    {
        // Control names of the keys, as in "<Keyboard>/name".
        internal static readonly string[] KeyNames = BuildKeyNames();

        public static Keyboard current { get; } = new Keyboard();

        private static string[] BuildKeyNames()
        {
            var names = new List<string>
            {
                "space", "enter", "tab", "backquote", "quote", "semicolon", "comma", "period", "slash", "backslash",
                "leftBracket", "rightBracket", "minus", "equals", "leftShift", "rightShift", "leftAlt", "rightAlt",
                "leftCtrl", "rightCtrl", "escape", "leftArrow", "rightArrow", "upArrow", "downArrow", "backspace",
                "pageDown", "pageUp", "home", "end", "insert", "delete", "capsLock", "numpadEnter"
            };
            for (char c = 'a'; c <= 'z'; c++) names.Add(c.ToString());
            for (int i = 0; i <= 9; i++) names.Add("digit" + i);
            for (int i = 1; i <= 12; i++) names.Add("f" + i);
            return names.ToArray();
        }
    }

    public class Mouse : InputDevice
    {
        internal static readonly string[] ButtonNames = { "leftButton", "rightButton", "middleButton" };

        public static Mouse current { get; } = new Mouse();

        // Screen pixels, origin bottom-left; the pointer starts in the middle of the screen.
        internal Vector2 Position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        // Motion during the current frame; back to zero at the start of the next.
        internal Vector2 Delta;
    }
}
