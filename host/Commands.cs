// The typed commands of the host (one a line; '#' starts a comment): wait, key, press, mouse, button, hover,
// type, screen, objects, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Turns each typed line into engine work: input commands change the simulated input, UI
    /// commands look up components in the active hierarchy, and every reply or error line goes to
    /// the writer given at construction, with errors starting with "? ".
    /// </summary>
    internal sealed class Commands
    {
        private readonly TextWriter output;

        public Commands(TextWriter output)
        {
            this.output = output;
            // Assigns the static Screen method to ScreenCapture.Listing, so that hook yields the
            // same text the screen command prints.
            ScreenCapture.Listing = Screen;
        }

        /// <summary>Runs one command line; false when the program should end.</summary>
        public bool Run(string line)
        {
            // A '#' anywhere cuts off the rest of the line, so "wait 1 # settle" runs "wait 1"; a
            // line left empty returns true without flushing.
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            line = line.Trim();
            if (line.Length == 0) return true;
            // The line splits into at most three words, so the last one keeps its inner spaces:
            // "type Name hello world" gives type, Name and "hello world".
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // The button and hover commands use everything after the command word, so "button Main
            // Menu" looks for the name "Main Menu".
            string rest = line.Substring(words[0].Length).Trim();
            // A missing word throws IndexOutOfRangeException and a bad number FormatException; the
            // filter below reports either as one "? " line and the host keeps going, while any
            // other exception type leaves Run.
            try
            {
                switch (words[0])
                {
                    // Quit returns at once, so nothing is flushed for it.
                    case "quit": return false;
                    case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    // Only the word "down" presses the named button; "up" or any other word
                    // releases it.
                    case "key": InputDriver.SetButton(words[1], words[2] == "down"); break;
                    case "press": InputDriver.Press(words[1]); Engine.Frame(); Engine.Frame(); break;
                    case "mouse":
                        InputDriver.SetPointerPosition(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture),
                            float.Parse(words[2], CultureInfo.InvariantCulture)));
                        break;
                    // Find gives null when nothing matches, so the ?. call yields null and Report
                    // says "not found"; a frame runs afterwards whether or not the click happened.
                    case "button": Report(Find<Button>(rest)?.Click(), "button", rest); Engine.Frame(); break;
                    case "hover": Report(Find<EventTrigger>(rest)?.RaisePointerEnter(), "hover", rest); Engine.Frame(); break;
                    case "type": Type(words[1], words.Length > 2 ? words[2] : ""); break;
                    case "screen": output.Write(Screen()); break;
                    case "objects": Objects(words.Length > 1 ? words[1] : ""); break;
                    default: output.WriteLine("? unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("? " + line + ": " + e.Message);
            }
            output.Flush();
            // This is also false when the command itself made the game request quitting, which
            // stops the caller's loop.
            return !Application.QuitRequested;
        }

        private static void Wait(float seconds)
        {
            // Seconds become whole frames of Engine.FrameTime, never fewer than one: at a frame
            // time of 0.02, "wait 1" runs 50 frames and "wait 0" still runs one.
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FrameTime));
            for (int i = 0; i < frames && !Application.QuitRequested; i++) Engine.Frame();
        }

        private void Report(bool? done, string command, string name)
        {
            // A null result means no component matched, and false means one matched but refused;
            // true prints nothing.
            if (done != true) output.WriteLine($"? {command} {name}: " + (done == null ? "not found" : "not active or not interactable"));
        }

        private void Type(string name, string text)
        {
            TMP_InputField field = Find<TMP_InputField>(name);
            if (field == null) { output.WriteLine("? type " + name + ": not found"); return; }
            // The field is activated and given a frame before its characters go in one by one,
            // then it is deactivated with one more frame.
            field.ActivateInputField();
            Engine.Frame();
            foreach (char c in text) field.TypeCharacter(c);
            field.DeactivateInputField();
            Engine.Frame();
        }

        /// <summary>
        /// The first active component of the type, in hierarchy order, whose object is named NAME, whose path
        /// ends with NAME, or whose caption (a text below it) reads NAME.
        /// </summary>
        private static T Find<T>(string name) where T : Component
        {
            // All candidates are gathered once in walk order, then tried in three passes: exact
            // name, then path suffix, then an enabled caption below. An object named Start
            // therefore wins over one whose caption reads Start. The suffix test adds "/", so
            // "Panel/Start" matches "Menu/Panel/Start" but not "Menu/MyPanel/Start".
            List<T> all = Walk().Select(go => go.GetComponent<T>()).Where(c => c != null).ToList();
            return all.FirstOrDefault(c => c.name == name)
                   ?? all.FirstOrDefault(c => Path(c.gameObject).EndsWith("/" + name, StringComparison.Ordinal))
                   ?? all.FirstOrDefault(c => c.GetComponentsInChildren<TMP_Text>().Any(t => t.enabled && t.text == name));
        }

        /// <summary>Every active object, roots in creation order, each followed by its children.</summary>
        private static IEnumerable<GameObject> Walk()
        {
            // The object list is copied to an array first; only entries without a parent start a
            // branch, and their children are reached through the transform.
            foreach (GameObject root in Engine.Objects.ToArray())
                if (root != null && root.transform.parent == null)
                    foreach (GameObject go in Walk(root.transform)) yield return go;
        }

        private static IEnumerable<GameObject> Walk(Transform t)
        {
            // An inactive object ends its branch, so none of its children are listed either.
            if (!t.gameObject.activeInHierarchy) yield break;
            yield return t.gameObject;
            for (int i = 0; i < t.childCount; i++)
                foreach (GameObject go in Walk(t.GetChild(i))) yield return go;
        }

        /// <summary>
        /// Names are joined from the root down with '/', such as "Menu/Entries/NewGame".
        /// </summary>
        private static string Path(GameObject go)
            => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;

        /// <summary>What a player would read: each active text, button and fill bar, as "path: text".</summary>
        public static string Screen()
        {
            // Each object can add up to three lines, for label, fill bar and button, each keyed by
            // its path; a Fill with x scale 0.5 and anchors from 0 to 1 reads "[bar 50%]".
            var text = new StringBuilder();
            foreach (GameObject go in Walk())
            {
                TMP_Text label = go.GetComponent<TMP_Text>();
                if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
                    text.Append(Path(go)).Append(": ").Append(label.text.Replace("\n", " | ")).Append('\n');
                // A fill bar (Ui.Bar) reads as how full it is: its x scale times its anchors' width.
                if (go.name == "Fill" && go.transform is RectTransform fill && go.transform.parent.GetComponent<Image>() != null)
                    text.Append(Path(go)).Append(": [bar ")
                        .Append(Mathf.RoundToInt(fill.localScale.x * (fill.anchorMax.x - fill.anchorMin.x) * 100f)).Append("%]\n");
                Button button = go.GetComponent<Button>();
                if (button != null && button.enabled)
                    text.Append(Path(go)).Append(button.interactable ? ": [button]" : ": [button, not interactable]").Append('\n');
            }
            return text.ToString();
        }

        private void Objects(string part)
        {
            // Lists each active object whose name contains the given text, with its world position
            // and, for a RectTransform, any anchored position other than zero.
            foreach (GameObject go in Walk())
                if (go.name.Contains(part))
                    output.WriteLine(Path(go) + " " + go.transform.position
                        + (go.transform is RectTransform rect && rect.anchoredPosition != Vector2.zero ? " anchored " + rect.anchoredPosition : ""));
        }
    }
}
