// Stand-in only, with no counterpart in Unity: the player loop that the host runs once a frame, the
// input queued for that frame, and what the frame's Repaint pass drew.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<Event> QueuedEvents = new List<Event>();
        static bool _queuedShift;
        static float _queuedScroll;

        public static List<DrawnControl> Drawn { get; } = new List<DrawnControl>();

        /// <summary>
        /// The pointer in GUI coordinates (top-left origin).
        /// </summary>
        static Vector2 GuiMouse => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        /// <summary>
        /// A key pressed and released within the next frame; shift is held for that frame.
        /// </summary>
        public static void QueueKey(KeyCode key, char character = '\0', bool shift = false)
        {
            QueuedEvents.Add(new Event { type = EventType.KeyDown, keyCode = key, character = character });
            _queuedShift |= shift;
        }

        /// <summary>
        /// A left mouse event at a GUI position (top-left origin).
        /// </summary>
        public static void QueueMouse(EventType type, Vector2 position)
        {
            QueuedEvents.Add(new Event { type = type, mousePosition = position });
        }

        /// <summary>
        /// The mouse wheel at the pointer, also as an IMGUI ScrollWheel event; as in Unity, the
        /// event's delta has the opposite sign.
        /// </summary>
        public static void QueueScroll(float amount)
        {
            _queuedScroll += amount;
            QueuedEvents.Add(new Event { type = EventType.ScrollWheel, delta = new Vector2(0f, -amount) });
        }

        /// <summary>
        /// Update, then LateUpdate, on every live active behaviour; then OnGUI once for each queued
        /// event and once for Repaint.
        /// </summary>
        public static void RunFrame()
        {
            Input.KeysDown.Clear();
            Input.KeysHeld.Clear();
            Input.MousePressed = false;
            foreach (Event queued in QueuedEvents)
            {
                if (queued.type == EventType.KeyDown)
                {
                    Input.KeysDown.Add(queued.keyCode);
                    Input.KeysHeld.Add(queued.keyCode);
                }
                else if (queued.type == EventType.ScrollWheel)
                {
                    queued.mousePosition = GuiMouse;
                }
                else
                {
                    Input.mousePosition = new Vector2(queued.mousePosition.x, Screen.height - queued.mousePosition.y);
                    Input.MousePressed |= queued.type == EventType.MouseDown;
                    Input.MouseHeld = queued.type != EventType.MouseUp;
                }
            }

            if (_queuedShift)
            {
                Input.KeysHeld.Add(KeyCode.LeftShift);
            }

            Input.mouseScrollDelta = new Vector2(0f, _queuedScroll);
            List<Event> events = new List<Event>(QueuedEvents);
            QueuedEvents.Clear();
            _queuedShift = false;
            _queuedScroll = 0f;

            CallAll("Update");
            CallAll("LateUpdate");

            events.Add(new Event { type = EventType.Repaint, mousePosition = GuiMouse });
            foreach (Event current in events)
            {
                if (current.type == EventType.Repaint)
                {
                    Drawn.Clear();
                }

                Event.current = current;
                CallAll("OnGUI");
                Event.current = null;
            }
        }

        static void CallAll(string method)
        {
            foreach (Behaviour behaviour in Object.Live.OfType<Behaviour>().ToList())
            {
                if (behaviour != null && behaviour.isActiveAndEnabled)
                {
                    if (method == "OnGUI")
                    {
                        GUI.BeginPass();
                    }

                    Invoke(behaviour, method);
                }
            }
        }

        /// <summary>
        /// Calls a message method by name, private ones included, as Unity does.
        /// </summary>
        internal static void Invoke(object target, string method)
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.DeclaredOnly | BindingFlags.DoNotWrapExceptions;

            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, Flags, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    info.Invoke(target, Flags, null, null, null);
                    return;
                }
            }
        }
    }

    public sealed class DrawnControl
    {
        public DrawnControl(string kind, Rect rect, string text)
        {
            Kind = kind;
            Rect = rect;
            Text = text ?? string.Empty;
        }

        public string Kind { get; }

        public Rect Rect { get; }

        public string Text { get; }

        public override string ToString()
        {
            return $"{Kind} {Rect} {Text}";
        }
    }
}
