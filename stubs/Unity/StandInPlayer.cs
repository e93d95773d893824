// Part of the stand-in of the Unity engine (stubs/Unity): the device of the stand-in, the one API that is not
// Unity's. It runs the player loop and turns lines into input and screen output:
//   click NAME [N]   the Nth displayed UI element of that name gets PointerDown, PointerUp and Click; with no such
//                    element, the active scene objects of that name get OnPointerClick
//   rclick NAME [N]  the Nth displayed UI element of that name gets PointerDown and PointerUp of the right button
//   enter NAME [N], leave NAME [N]   MouseEnterEvent / MouseLeaveEvent
//   type NAME TEXT   the displayed TextField of that name: focus in, value = TEXT, key up, focus out
//   key KEYCODE...   those keys held for the next frame (several keys, e.g. `key LeftControl C`, are held together)
//   show             prints the displayed elements, indented by depth: Type#name [text] (tooltip)
//   quit
// Frame and Reset are also called by the studio's tests to run and reset the loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class StandInPlayer
    {
        // One frame: the input of the frame, async completions, Start, Update, awaits, coroutines, LateUpdate, Destroy.
        public static void Frame() { Engine.Frame(); }

        // Destroys every object and clears all state, for a new run in the same process.
        public static void Reset() { Engine.Reset(); }

        // The host's loop: about 60 frames a second; each line read (on a background thread) is applied at the start
        // of a frame. Ends on `quit` or the end of input, then destroys every object.
        public static void Run(TextReader input)
        {
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool ended = false;
            Thread reader = new Thread(() =>
            {
                for (string line; (line = input.ReadLine()) != null;) lines.Enqueue(line);
                Volatile.Write(ref ended, true);
            });
            reader.IsBackground = true;
            reader.Start();
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                TimeSpan start = clock.Elapsed;
                if (lines.TryDequeue(out string line))
                {
                    if (!Input(line)) break;
                }
                else if (Volatile.Read(ref ended) && lines.IsEmpty) break;
                Engine.Frame();
                int rest = (int)(1000.0 / 60 - (clock.Elapsed - start).TotalMilliseconds);
                if (rest > 0) Thread.Sleep(rest);
            }
            Engine.DestroyAll();
        }

        // Applies one device line; false for `quit`.
        public static bool Input(string line)
        {
            using UnitySynchronizationContext.Scope mainThread = UnitySynchronizationContext.Enter();
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            int n = 1;
            bool counted = words.Length != 3 || int.TryParse(words[2], out n);
            switch (command)
            {
                case "":
                    return true;
                case "quit":
                    return false;
                case "show":
                    foreach (KeyValuePair<VisualElement, int> shown in UIDocument.Displayed())
                        Console.WriteLine(new string(' ', shown.Value * 2) + Describe(shown.Key));
                    return true;
                case "key":
                    for (int i = 1; i < words.Length; i++)
                    {
                        if (Enum.TryParse(words[i], true, out KeyCode key)) UnityEngine.Input.Press(key);
                        else Console.WriteLine("unknown key: " + words[i]);
                    }
                    return true;
            }
            bool pointer = command == "click" || command == "rclick" || command == "enter" || command == "leave";
            if (words.Length < 2 || !(pointer || command == "type") || (pointer && (!counted || words.Length > 3)))
            {
                Console.WriteLine("unknown input: " + line);
                return true;
            }
            string name = words[1];
            if (command == "type")
            {
                TextField field = Displayed<TextField>(name, 1);
                if (field == null) Console.WriteLine("no such element: " + name);
                else Type(field, line.Trim().Substring(line.Trim().IndexOf(name, 4, StringComparison.Ordinal) + name.Length).TrimStart(' '));
                return true;
            }
            VisualElement element = Displayed<VisualElement>(name, n);
            if (element == null)
            {
                if (command != "click" || !ClickSceneObjects(name)) Console.WriteLine("no such element: " + name);
            }
            else if (command == "click") Click(element);
            else if (command == "rclick") RightClick(element);
            else if (element.enabledInHierarchy) element.Send(command == "enter" ? (EventBase)new MouseEnterEvent() : new MouseLeaveEvent());
            return true;
        }

        static T Displayed<T>(string name, int n) where T : VisualElement
        {
            foreach (KeyValuePair<VisualElement, int> shown in UIDocument.Displayed())
                if (shown.Key.name == name && shown.Key is T found && --n == 0) return found;
            return null;
        }

        static string Describe(VisualElement e)
        {
            string text = e is TextElement t ? t.text : e is TextField f ? f.value : null;
            return e.GetType().Name + (string.IsNullOrEmpty(e.name) ? "" : "#" + e.name)
                + (string.IsNullOrEmpty(text) ? "" : " [" + text.Replace("\r", "").Replace('\n', ' ') + "]")
                + (string.IsNullOrEmpty(e.tooltip) ? "" : " (" + e.tooltip + ")");
        }

        static void Click(VisualElement element)
        {
            UnityEngine.Input.Press(KeyCode.Mouse0);
            if (!element.enabledInHierarchy) return;
            element.Send(new PointerDownEvent());
            element.Send(new PointerUpEvent());
            if (element is Toggle toggle) toggle.value = !toggle.value;
            element.Send(new ClickEvent());
        }

        static void RightClick(VisualElement element)
        {
            UnityEngine.Input.Press(KeyCode.Mouse1);
            if (!element.enabledInHierarchy) return;
            element.Send(new PointerDownEvent { button = 1 });
            element.Send(new PointerUpEvent { button = 1 });
        }

        static void Type(TextField field, string text)
        {
            VisualElement.SetFocus(field);
            if (!field.isReadOnly) field.value = text;
            field.Send(new KeyUpEvent());
            VisualElement.SetFocus(null);
        }

        static bool ClickSceneObjects(string name)
        {
            bool clicked = false;
            foreach (GameObject g in Engine.objects.ToArray())
            {
                if (g.name != name || g.destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is IPointerClickHandler handler) || (c is Behaviour b && !b.enabled)) continue;
                    clicked = true;
                    Engine.Guard(() => handler.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left }));
                }
            }
            if (clicked) UnityEngine.Input.Press(KeyCode.Mouse0);
            return clicked;
        }
    }
}
