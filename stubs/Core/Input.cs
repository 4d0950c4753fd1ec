// Stand-in for Unity's Input (not Unity's code): the game reads it, the host sets it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The numeric values differ from Unity's, where Backspace is 8 and Space is 32, so casting a
    /// KeyCode to or from int gives other keys.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Mouse0, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    // Down/Up flags are true for the frame after the state changed; EngineLoop clears them at the end of each frame.
    public static class Input
    {
        static readonly bool[] s_buttons = new bool[3], s_down = new bool[3], s_up = new bool[3];
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysDown = new HashSet<KeyCode>();
        /// <summary>
        /// This array is always empty, so touchCount is always 0 and GetTouch throws for any index.
        /// In Unity they report the screen's current touches.
        /// </summary>
        static readonly Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static bool mousePresent { get; set; } = true;
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];

        public static bool GetMouseButton(int button) => s_buttons[button];
        public static bool GetMouseButtonDown(int button) => s_down[button];
        public static bool GetMouseButtonUp(int button) => s_up[button];
        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseButton(int button, bool down)
        {
            if (s_buttons[button] == down) return;
            s_buttons[button] = down;
            (down ? s_down : s_up)[button] = true;
        }
        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? !s_keys.Add(key) : !s_keys.Remove(key)) return;
            if (down) s_keysDown.Add(key);
        }

        // End of frame: clears Down/Up.
        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_down[i] = s_up[i] = false;
            s_keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            for (int i = 0; i < 3; i++) s_buttons[i] = false;
            s_keys.Clear();
            mousePosition = Vector3.zero;
            mousePresent = multiTouchEnabled = true;
        }
    }
}
