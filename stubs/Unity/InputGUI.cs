// Stand-in for the Unity engine's input (KeyCode, Input) and immediate-mode GUI (GUI, GUIStyle, Event, Screen): keys and mouse events are set by the host for one frame, and what GUI draws is kept for the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The host queues keys with Input.Press and one mouse event with Event.Send, and each
    /// BeginFrame turns these into the current frame's state, so a press lasts a single frame.
    /// GUI.BeginFrame clears Drawn and advances the event. Every GUI draw call becomes one item in
    /// Drawn, and style arguments are dropped.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> Pending = new HashSet<KeyCode>();
        /// <summary>The host presses keys for the next frame: they read as down and held during it.</summary>
        public static void Press(params KeyCode[] keys) { foreach (KeyCode k in keys) Pending.Add(k); }
        internal static void BeginFrame()
        {
            Down.Clear(); Held.Clear();
            foreach (KeyCode k in Pending) { Down.Add(k); Held.Add(k); }
            Pending.Clear();
        }
        internal static void EndFrame() { }
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool anyKeyDown => Down.Count > 0;
        public static Vector3 mousePosition { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState { public Color textColor = Color.white; public Texture2D background; }

    public class GUIStyle
    {
        public int fontSize;
        public bool richText, wordWrap;
        public TextAnchor alignment;
        public TextClipping clipping;
        public FontStyle fontStyle;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; richText = other.richText; wordWrap = other.wordWrap; alignment = other.alignment;
            clipping = other.clipping; fontStyle = other.fontStyle; padding = other.padding;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        // A rough measure: 0.55 em a character.
        public float CalcHeight(GUIContent c, float width)
        {
            float em = fontSize > 0 ? fontSize : 13;
            int perLine = Math.Max(1, (int)(width / (em * 0.55f)));
            int lines = 0;
            foreach (string l in (c.text ?? "").Split('\n')) lines += Math.Max(1, (l.Length + perLine - 1) / perLine);
            return lines * em * 1.2f;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13 };
        public GUIStyle box = new GUIStyle { fontSize = 13, alignment = TextAnchor.UpperCenter };
        public GUIStyle button = new GUIStyle { fontSize = 13, alignment = TextAnchor.MiddleCenter };
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class Event
    {
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
        public Vector2 delta;
        public int button;
        public static Event current { get; set; } = new Event();
        static Event _next;
        /// <summary>The host sends one mouse event for the next frame's OnGUI; later frames repaint with the mouse where it was left.</summary>
        public static void Send(EventType type, Vector2 at) { _next = new Event { type = type, mousePosition = at }; }
        internal static void BeginFrame() { current = _next ?? new Event { mousePosition = current.mousePosition }; _next = null; }
        public void Use() { type = EventType.Used; }
    }

    /// <summary>Immediate-mode GUI: each call is kept in <see cref="Drawn"/> for the frame, so the host can print it.</summary>
    public static class GUI
    {
        public struct Item { public Rect Rect; public string Text; public string Texture; public Color Color; }
        public static readonly List<Item> Drawn = new List<Item>();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        public static int depth { get; set; }
        internal static void BeginFrame() { Drawn.Clear(); Event.BeginFrame(); }
        public static void Label(Rect r, string text) => Drawn.Add(new Item { Rect = r, Text = text });
        public static void Label(Rect r, string text, GUIStyle style) => Label(r, text);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => Label(r, content.text);
        public static void Box(Rect r, string text) => Label(r, text);
        public static void Box(Rect r, string text, GUIStyle style) => Label(r, text);
        public static void DrawTexture(Rect r, Texture t) => Drawn.Add(new Item { Rect = r, Texture = t?.name ?? "", Color = color });
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode) => DrawTexture(r, t);
        public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect coords) => DrawTexture(r, t);
        /// <summary>
        /// This always returns false, so no click is ever reported; Unity's GUI.Button returns true
        /// in the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect r, string text) { Label(r, text); return false; }
    }
}
