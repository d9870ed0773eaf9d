// Stand-in for Unity's immediate-mode GUI (IMGUI) in its plain documented form. Each control
// handles the current event; the Repaint pass records what is drawn in Engine.Drawn.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        KeyDown,
        ScrollWheel,
        Repaint,
        Used
    }

    public sealed class Event
    {
        /// <summary>
        /// Null outside OnGUI.
        /// </summary>
        public static Event current { get; internal set; }

        public EventType type { get; set; }

        public int button { get; set; }

        public Vector2 mousePosition { get; set; }

        public Vector2 delta { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }

        public static int keyboardControl { get; set; }
    }

    public static class GUI
    {
        const float ScrollStep = 20f;
        static readonly Dictionary<int, string> ControlNames = new Dictionary<int, string>();
        // Each open scroll view: its area on screen, and the shift from its content to the screen.
        static readonly Stack<(Rect Clip, Vector2 Shift)> ScrollViews = new Stack<(Rect, Vector2)>();
        static int _lastControlId;
        static string _nextControlName;

        public static GUISkin skin { get; } = new GUISkin();

        public static Color contentColor { get; set; } = Color.white;

        static Vector2 Shift => ScrollViews.Count == 0 ? Vector2.zero : ScrollViews.Peek().Shift;

        /// <summary>
        /// Control ids are handed out in drawing order, anew for each OnGUI call.
        /// </summary>
        internal static void BeginPass()
        {
            _lastControlId = 0;
            _nextControlName = null;
            ControlNames.Clear();
            ScrollViews.Clear();
        }

        public static void SetNextControlName(string name)
        {
            _nextControlName = name;
        }

        public static string GetNameOfFocusedControl()
        {
            return ControlNames.TryGetValue(GUIUtility.keyboardControl, out string name) ? name : string.Empty;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("Label", position, text);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            Record("Label", position, content.text);
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            Record("Texture", position, image?.name);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend)
        {
            Record("Texture", position, image?.name);
        }

        /// <summary>
        /// True on the release of a press that began inside the button, when released inside it.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            int id = NextControlId();
            Event current = Event.current;
            Record("Button", position, text);

            if (current.type == EventType.MouseDown && current.button == 0 && Hit(position))
            {
                GUIUtility.hotControl = id;
                current.Use();
            }
            else if (current.type == EventType.MouseUp && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = 0;
                current.Use();
                return Hit(position);
            }

            return false;
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            int id = NextControlId();
            Event current = Event.current;
            Record("TextField", position, text);

            if (current.type == EventType.MouseDown && current.button == 0)
            {
                if (Hit(position))
                {
                    GUIUtility.keyboardControl = id;
                    current.Use();
                }
                else if (GUIUtility.keyboardControl == id)
                {
                    GUIUtility.keyboardControl = 0;
                }
            }
            else if (current.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                // Only Backspace, which removes the last character, and printable characters,
                // which are always appended, are handled here; Unity's text field also keeps a
                // cursor and a selection and handles the arrows, Delete, copy and paste.
                if (current.keyCode == KeyCode.Backspace)
                {
                    text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                }
                else if (current.character != '\0' && !char.IsControl(current.character))
                {
                    text += current.character;
                }
                else
                {
                    return text;
                }

                current.Use();
            }

            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            return Slider(position, value, leftValue, rightValue, thumb.fixedWidth, true);
        }

        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb)
        {
            return Slider(position, value, topValue, bottomValue, thumb.fixedHeight, false);
        }

        /// <summary>
        /// Takes the mouse on a press inside it, then puts the thumb's centre under the pointer
        /// until the release.
        /// </summary>
        static float Slider(Rect position, float value, float start, float end, float thumbSize, bool horizontal)
        {
            int id = NextControlId();
            Event current = Event.current;
            Record("Slider", position, value.ToString("0.00", CultureInfo.InvariantCulture));

            if (current.type == EventType.MouseDown && current.button == 0 && Hit(position))
            {
                GUIUtility.hotControl = id;
            }
            else if (current.type == EventType.MouseUp && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = 0;
                current.Use();
                return value;
            }

            if (GUIUtility.hotControl != id ||
                (current.type != EventType.MouseDown && current.type != EventType.MouseDrag))
            {
                return value;
            }

            float pointer = horizontal
                ? current.mousePosition.x - position.x
                : current.mousePosition.y - position.y;
            float track = (horizontal ? position.width : position.height) - thumbSize;
            current.Use();
            return start + ((end - start) * Mathf.Clamp01((pointer - (thumbSize / 2f)) / Mathf.Max(1f, track)));
        }

        /// <summary>
        /// Inside the view, the event's mouse position and what is drawn are in content
        /// coordinates, shifted by the scroll position. The wheel over the view scrolls it by
        /// ScrollStep a line.
        /// </summary>
        public static Vector2 BeginScrollView(
            Rect position,
            Vector2 scrollPosition,
            Rect viewRect,
            bool alwaysShowHorizontal,
            bool alwaysShowVertical,
            GUIStyle horizontalScrollbar,
            GUIStyle verticalScrollbar)
        {
            Event current = Event.current;
            if (current.type == EventType.ScrollWheel && Hit(position))
            {
                scrollPosition += new Vector2(current.delta.x * ScrollStep, current.delta.y * ScrollStep);
                current.Use();
            }

            // No scrollbars are drawn or given room here, and the show flags and scrollbar styles
            // are ignored; Unity draws the scrollbars when needed and shrinks the visible area to
            // fit them.
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));

            Vector2 parentShift = Shift;
            Rect clip = new Rect(position.x + parentShift.x, position.y + parentShift.y, position.width, position.height);
            ScrollViews.Push((clip, parentShift + position.position - scrollPosition));
            Event.current.mousePosition -= position.position - scrollPosition;
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            Vector2 shift = ScrollViews.Pop().Shift;
            Event.current.mousePosition += shift - Shift;
        }

        static int NextControlId()
        {
            int id = ++_lastControlId;
            if (_nextControlName != null)
            {
                ControlNames[id] = _nextControlName;
                _nextControlName = null;
            }

            return id;
        }

        /// <summary>
        /// Inside a scroll view, only the visible part of a control can be hit.
        /// </summary>
        static bool Hit(Rect rect)
        {
            Vector2 mouse = Event.current.mousePosition;
            return rect.Contains(mouse) && (ScrollViews.Count == 0 || ScrollViews.Peek().Clip.Contains(mouse + Shift));
        }

        static void Record(string kind, Rect rect, string text)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            Rect onScreen = new Rect(rect.x + Shift.x, rect.y + Shift.y, rect.width, rect.height);
            if (ScrollViews.Count == 0 || ScrollViews.Peek().Clip.Overlaps(onScreen))
            {
                Engine.Drawn.Add(new DrawnControl(kind, onScreen, text));
            }
        }
    }
}
