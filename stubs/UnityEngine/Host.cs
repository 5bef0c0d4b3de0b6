// Stand-in for the game engine's host-side services: Input, KeyCode, Screen, Application, Debug and LayerMask (plain stand-in).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Keys come from the host: it fills Held before each Engine.Step.</summary>
    public partial class Input
    {
        /// <summary>Keys the host holds down for the coming frame.</summary>
        public static HashSet<KeyCode> Held { get; } = new HashSet<KeyCode>();
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();

        internal static void BeginFrame()
        {
            (last, now) = (now, last);
            now.Clear();
            now.UnionWith(Held);
        }

        internal static void Clear() { Held.Clear(); now.Clear(); last.Clear(); }

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !last.Contains(key);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }

    /// <summary>Screen size in pixels; the host may set it (default 1920x1080, where the menu leaves room for the toast below it).</summary>
    public partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public partial class Application
    {
        /// <summary>Where the game keeps its saves; the host sets it.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "engine-standin", "data");

        /// <summary>Writes a PNG of what the GUI drew in the last frame (textures as rectangles, labels as small blocks).</summary>
        public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename, GUI.RenderScreen());
    }

    /// <summary>Log lines go to stdout.</summary>
    public partial class Debug
    {
        public static void Log(object message) => Console.WriteLine(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Console.WriteLine("Error: " + (message?.ToString() ?? "Null"));
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    /// <summary>A set of layers as bits.</summary>
    public partial struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>0-5 built in, 8-11 "Player1".."Player4", 12 "AI", else "".</summary>
        public static string LayerToName(int layer)
        {
            if (layer >= 0 && layer < builtIn.Length) return builtIn[layer];
            if (layer >= 8 && layer <= 11) return "Player" + (layer - 7);
            if (layer == 12) return "AI";
            return "";
        }
    }
}
