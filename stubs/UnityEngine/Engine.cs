// Stand-in for the Unity engine (UnityEngine): frame pump, Time, Screen, Input and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        public static event Action FrameEnded;

        /// <summary>
        /// Only Start and Update are sent; Unity also runs FixedUpdate, LateUpdate and coroutines
        /// each frame, and none of those run here.
        /// </summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            var list = Object.Snapshot().OfType<MonoBehaviour>().Where(m => m._awoken && m.isActiveAndEnabled).ToList();
            foreach (var m in list)
                if (m && !m._started && m.isActiveAndEnabled) { m._started = true; Life.Send(m, "Start"); }
            foreach (var m in list)
                if (m && m._started && m.isActiveAndEnabled) Life.Send(m, "Update");
            Input.EndFrame();
            FrameEnded?.Invoke();
        }

        public static void Reset()
        {
            foreach (var g in Object.Snapshot().OfType<GameObject>().Where(g => !g._tr._parent).ToList()) Life.Destroy(g);
            foreach (var g in Object.Snapshot().OfType<GameObject>()) Life.Destroy(g);
            Input.Clear();
            // Time since start-up keeps running, as it does in the engine; only the scale goes back.
            Time.timeScale = 1f;
            Screen.width = 1920;
            Screen.height = 1080;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable only in this stub; in Unity width and height are read-only and follow the
        /// window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), down = new(), up = new();
        static readonly Dictionary<string, (float v, int until)> axes = new();

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// An axis that was never set reads 0 here; Unity throws ArgumentException for an axis name
        /// missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var a) ? a.v : 0f;
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static void PressKey(KeyCode key) { down.Add(key); held.Add(key); }
        public static void ReleaseKey(KeyCode key) { held.Remove(key); up.Add(key); }
        public static void SetAxis(string axisName, float value) => axes[axisName] = (value, Time.frameCount + 1);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var k in axes.Where(a => a.Value.until <= Time.frameCount).Select(a => a.Key).ToList()) axes.Remove(k);
        }
        internal static void Clear() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); mousePosition = Vector3.zero; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe, RightCurlyBracket, Tilde, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        /// <summary>
        /// Values sit in a tab-separated text file under the temp folder and reach it only through
        /// Save; Unity keeps them in a platform store and also saves them when the application
        /// quits.
        /// </summary>
        static string path = Path.Combine(Path.GetTempPath(), "unity-standin-playerprefs.txt");
        public static string FilePath { get => path; set { path = value; data = null; } }

        static Dictionary<string, object> D
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        var k = Unesc(p[1]);
                        if (p[0] == "i" && int.TryParse(p[2], out var i)) data[k] = i;
                        else if (p[0] == "s") data[k] = Unesc(p[2]);
                    }
                return data;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => D[key] = value;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => D[key] = value ?? "";
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteKey(string key) => D.Remove(key);
        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in D)
                sb.Append(kv.Value is int i ? "i\t" + Esc(kv.Key) + "\t" + i : "s\t" + Esc(kv.Key) + "\t" + Esc((string)kv.Value)).Append('\n');
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(path, sb.ToString());
        }

        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unesc(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => c });
            }
            return sb.ToString();
        }
    }
}
