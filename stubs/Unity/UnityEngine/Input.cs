// Stand-in for the Unity engine: Input (keyboard state and typed text). There is no keyboard here: the host presses and
// releases keys through EngineLoop.SetKey (and types through EngineLoop.TypeText), and each frame Input compares them
// with the frame before.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> requested = new HashSet<KeyCode>();
        static HashSet<KeyCode> current = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static readonly System.Text.StringBuilder typed = new System.Text.StringBuilder();

        // The text typed in the frame before ('\b' for backspace, '\n' for return).
        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !current.Contains(key) && previous.Contains(key);

        internal static void Set(KeyCode key, bool down)
        {
            lock (requested)
                if (down) requested.Add(key);
                else requested.Remove(key);
        }

        internal static void Type(string text)
        {
            lock (requested) typed.Append(text);
        }

        internal static void NextFrame()
        {
            previous = current;
            lock (requested)
            {
                current = new HashSet<KeyCode>(requested);
                inputString = typed.ToString();
                typed.Clear();
            }
        }
    }

    // The keys the client reads.
    public enum KeyCode
    {
        None, A, D, P, R, S, W, Z, F1, F2, F3, F4, F5, F6, F7, F8,
        Backspace, Return, BackQuote, Minus, Equals, LeftShift, LeftAlt, LeftCommand
    }
}
