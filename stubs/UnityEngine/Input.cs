// Stand-in of UnityEngine.Input, KeyCode, Touch and the IMGUI Event: input as the host feeds it, frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Semicolon = 59, Equals = 61,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static Vector3 sMousePosition;
		internal static bool[] sMouseNext = new bool[3], sMouse = new bool[3], sMousePrevious = new bool[3];
		internal static HashSet<KeyCode> sKeysNext = new HashSet<KeyCode>(), sKeys = new HashSet<KeyCode>(), sKeysPrevious = new HashSet<KeyCode>();
		internal static List<KeyValuePair<KeyCode, char>> sKeyPresses = new List<KeyValuePair<KeyCode, char>>(), sFramePresses = new List<KeyValuePair<KeyCode, char>>();
		internal static Touch[] sTouches = new Touch[0];

		internal static void Reset()
		{
			sMousePosition = Vector3.zero;
			sMouseNext = new bool[3]; sMouse = new bool[3]; sMousePrevious = new bool[3];
			sKeysNext.Clear(); sKeys.Clear(); sKeysPrevious.Clear(); sKeyPresses.Clear(); sFramePresses.Clear();
			sTouches = new Touch[0];
		}

		internal static void BeginFrame()
		{
			sMousePrevious = sMouse;
			sMouse = (bool[])sMouseNext.Clone();
			sKeysPrevious = sKeys;
			sKeys = new HashSet<KeyCode>(sKeysNext);
			sFramePresses = sKeyPresses;
			sKeyPresses = new List<KeyValuePair<KeyCode, char>>();
			foreach (KeyValuePair<KeyCode, char> p in sFramePresses) sKeys.Add(p.Key);
		}

		// The IMGUI events of this frame: one key-down event per key pressed, then a repaint.
		internal static List<Event> GuiEvents()
		{
			List<Event> events = new List<Event>();
			foreach (KeyValuePair<KeyCode, char> p in sFramePresses)
				events.Add(new Event { type = EventType.KeyDown, keyCode = p.Key, character = p.Value });
			// Unity also sends a Layout event ahead of each of these events; this stub makes only
			// the key-downs and one repaint.
			events.Add(new Event { type = EventType.Repaint });
			return events;
		}

		public static Vector3 mousePosition { get { return sMousePosition; } }
		public static bool GetMouseButton(int button) { return sMouse[button]; }
		public static bool GetMouseButtonDown(int button) { return sMouse[button] && !sMousePrevious[button]; }
		public static bool GetMouseButtonUp(int button) { return !sMouse[button] && sMousePrevious[button]; }
		public static bool GetKey(KeyCode key) { return sKeys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sKeys.Contains(key) && !sKeysPrevious.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !sKeys.Contains(key) && sKeysPrevious.Contains(key); }
		public static bool anyKey { get { return sKeys.Count > 0 || sMouse[0] || sMouse[1] || sMouse[2]; } }
		public static bool anyKeyDown
		{
			get
			{
				for (int i = 0; i < 3; i++) if (GetMouseButtonDown(i)) return true;
				foreach (KeyCode k in sKeys) if (!sKeysPrevious.Contains(k)) return true;
				return false;
			}
		}
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return sTouches.Length; } }
		public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
		public static Touch GetTouch(int index) { return sTouches[index]; }
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

	public class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type <= EventType.MouseDrag; } }
		public void Use() { type = EventType.Used; }
	}
}
