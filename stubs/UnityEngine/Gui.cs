// Stand-in of Unity's immediate-mode GUI (GUI, GUISkin, GUITexture), Gizmos and Handheld: nothing is drawn (the host reads the texts of
// the last repaint); buttons and text fields answer the host's mouse and keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUISkin : ScriptableObject { }

	public class GUITexture : Behaviour
	{
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Texture texture { get; set; }
		public Rect pixelInset { get; set; }
	}

	public static class GUI
	{
		static string sNextName, sFocused;
		// The texts of the frame's repaint: labels, buttons (in brackets) and text fields.
		internal static readonly List<string> sDrawn = new List<string>();

		static void Draw(string text)
		{
			if (Event.current != null && Event.current.type == EventType.Repaint) sDrawn.Add(text);
		}

		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; set; }
		public static bool enabled { get; set; } = true;

		// GUI coordinates run from the top left of the screen.
		static bool MouseIn(Rect position)
		{
			Vector3 m = Input.mousePosition;
			return position.Contains(new Vector2(m.x, Screen.height - m.y));
		}

		public static void Label(Rect position, string text) { sNextName = null; Draw(text); }

		// True once, in the frame's repaint, when mouse button 0 was released over the button.
		public static bool Button(Rect position, string text)
		{
			sNextName = null;
			Draw("[" + text + "]");
			Event e = Event.current;
			return enabled && e != null && e.type == EventType.Repaint && Input.GetMouseButtonUp(0) && MouseIn(position);
		}

		// The focused field takes typed characters and Backspace from key events.
		public static string TextField(Rect position, string text)
		{
			string name = sNextName;
			sNextName = null;
			text = text ?? "";
			Draw(text);
			Event e = Event.current;
			if (e == null || e.type != EventType.KeyDown || name == null || name != sFocused)
				return text;
			if (e.keyCode == KeyCode.Backspace && text.Length > 0)
			{
				e.Use();
				return text.Substring(0, text.Length - 1);
			}
			if (e.character >= ' ' && e.character != '\u007f')
			{
				e.Use();
				return text + e.character;
			}
			return text;
		}

		public static void SetNextControlName(string name) { sNextName = name; }
		public static void FocusControl(string name) { sFocused = name; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class Handheld
	{
		public static void Vibrate() { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}
}
