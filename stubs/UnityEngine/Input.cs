// Stand-in for Unity's input, screen and cursor. Engine sets the state of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift,
        RightShift,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        JoystickButton0
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        internal static bool MousePressed;
        internal static bool MouseHeld;

        /// <summary>
        /// In screen coordinates, with y up from the bottom edge.
        /// </summary>
        public static Vector2 mousePosition { get; internal set; }

        public static Vector2 mouseScrollDelta { get; internal set; }

        public static bool GetKey(KeyCode key)
        {
            return KeysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return KeysDown.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Buttons other than 0 always give false here, whereas Unity reports the right and
            // middle buttons too.
            return button == 0 && MousePressed;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && MouseHeld;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, unlike Unity's read-only Screen.width and Screen.height.
        /// </summary>
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
