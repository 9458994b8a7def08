// Stand-in of the Unity player's host side: Time, and UnityEngine.Host, the API by which the player program and tests drive the engine.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static double sTime, sUnscaledTime, sLevelLoadTime;
		internal static float sDeltaTime, sUnscaledDeltaTime;
		internal static int sFrameCount;
		internal const float FrameLength = 1f / 30f;

		public static float deltaTime { get { return sDeltaTime; } }
		public static float unscaledDeltaTime { get { return sUnscaledDeltaTime; } }
		public static float smoothDeltaTime { get { return sDeltaTime; } }
		public static float fixedDeltaTime { get { return FrameLength; } set { } }
		public static float time { get { return (float)sTime; } }
		public static float unscaledTime { get { return (float)sUnscaledTime; } }
		public static float realtimeSinceStartup { get { return (float)sUnscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)(sTime - sLevelLoadTime); } }
		public static int frameCount { get { return sFrameCount; } }
		public static float timeScale { get; set; } = 1f;
	}

	/// <summary>The stand-in's own API, for the player program and tests only: scenes, frames, input.</summary>
	public static class Host
	{
		static Stopwatch sClock = Stopwatch.StartNew();

		/// <summary>True once Application.Quit was called (after OnApplicationQuit has been sent).</summary>
		public static bool QuitRequested { get; internal set; }
		internal static bool sQuitPending;
		// A page opened (Application.OpenURL) takes the player out of the game until the frame ends.
		internal static bool sLeftForPage;

		/// <summary>Adds the next scene of the build's list (index 0 first): each root is a Type (a GameObject with that script)
		/// or a Type[] (one GameObject with those scripts, named after the first).</summary>
		public static void RegisterScene(string name, params object[] roots)
		{
			List<Type[]> objects = new List<Type[]>();
			foreach (object root in roots) objects.Add(root as Type[] ?? new[] { (Type)root });
			SceneManagement.SceneManager.sScenes.Add(new KeyValuePair<string, Type[][]>(name, objects.ToArray()));
		}

		/// <summary>The array field ("DialogUI.Choices": the class's name, a dot, the field's) holds that many placeholders, as the scene held that many items.</summary>
		public static void SetArrayLength(string field, int length) { Placeholders.sArrayLengths[field] = length; }

		/// <summary>A value the scenes hold: a field ("Class.field") or a member of what it holds ("Class.field.member", "….activeSelf").</summary>
		public static void SetSceneValue(string path, object value) { Placeholders.sValues[path] = value; }

		/// <summary>A script's place in the project's execution order: below 0 it runs before the others, above 0 after them.</summary>
		public static void SetExecutionOrder(string script, int order) { Engine.sExecutionOrder[script] = order; }

		/// <summary>The root objects of these scripts start inactive, as a scene's hidden dialogs do, until the game shows them.</summary>
		public static void StartInactive(params Type[] scripts) { SceneManagement.SceneManager.sInactive.UnionWith(scripts); }

		/// <summary>Loads scene 0 at once.</summary>
		public static void LoadFirstScene() { SceneManagement.SceneManager.Load(0); }

		/// <summary>Runs the given number of frames of 1/30 s of game time (stops early when the game quits).</summary>
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		/// <summary>Runs frames until the game quits.</summary>
		public static void Run() { while (!QuitRequested) Frame(); }

		/// <summary>Runs frames until the given game time (unscaled seconds) has passed.</summary>
		public static void Wait(float seconds) { Step(Math.Max(1, (int)Math.Ceiling(seconds / Time.FrameLength - 1e-4))); }

		/// <summary>Sends OnApplicationPause(paused) to every behaviour.</summary>
		public static void Pause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

		/// <summary>Forgets every object, coroutine, scene, input and time, as a fresh start (for tests).</summary>
		public static void Reset()
		{
			Engine.Reset();
			Placeholders.sArrayLengths.Clear();
			Placeholders.sValues.Clear();
			Engine.sExecutionOrder.Clear();
			SceneManagement.SceneManager.Reset();
			Time.sTime = Time.sUnscaledTime = Time.sLevelLoadTime = 0;
			Time.sDeltaTime = Time.sUnscaledDeltaTime = 0;
			Time.sFrameCount = 0;
			Time.timeScale = 1f;
			QuitRequested = sQuitPending = sLeftForPage = false;
			Input.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Application.Reset();
		}

		static void Frame()
		{
			if (WWW.sPending > 0) while (sClock.Elapsed.TotalSeconds < Time.FrameLength) System.Threading.Thread.Sleep(1);
			sClock.Restart();
			Time.sFrameCount++;
			Time.sUnscaledDeltaTime = Time.FrameLength;
			Time.sDeltaTime = Time.FrameLength * Time.timeScale;
			Time.sUnscaledTime += 1.0 / 30;
			Time.sTime += Time.timeScale / 30.0;
			Input.BeginFrame();
			Engine.RunStarts();
			Engine.Broadcast("FixedUpdate");
			Coroutines.Resume(Coroutines.Phase.Fixed);
			Engine.RunStarts();
			Engine.Broadcast("Update");
			Coroutines.Resume(Coroutines.Phase.Update);
			Engine.RunStarts();
			Engine.Broadcast("LateUpdate");
			GUI.sDrawn.Clear();
			foreach (Event e in Input.GuiEvents())
			{
				Event.current = e;
				Engine.Broadcast("OnGUI");
			}
			Event.current = null;
			Coroutines.Resume(Coroutines.Phase.EndOfFrame);
			if (sLeftForPage)
			{
				// The player has left for the page and comes back, as from a phone's browser or store.
				sLeftForPage = false;
				Pause(true);
				Pause(false);
			}
			Engine.ProcessDestroyQueue();
			SceneManagement.SceneManager.LoadPending();
			if (sQuitPending)
			{
				Engine.Broadcast("OnApplicationQuit");
				PlayerPrefs.Save();
				QuitRequested = true;
			}
		}

		/// <summary>The texts that the last frame's OnGUI drew: labels, buttons (in brackets) and text fields.</summary>
		public static IReadOnlyList<string> GuiTexts { get { return GUI.sDrawn; } }

		/// <summary>Mouse position in screen pixels (origin bottom left) from the next frame on.</summary>
		public static void SetMousePosition(float x, float y) { Input.sMousePosition = new Vector3(x, y, 0); }
		/// <summary>Holds (true) or releases (false) a mouse button from the next frame on.</summary>
		public static void SetMouseButton(int button, bool held) { Input.sMouseNext[button] = held; }
		/// <summary>Presses a key for the next frame (down that frame, up the frame after).</summary>
		public static void PressKey(KeyCode key, char character = '\0') { Input.sKeyPresses.Add(new KeyValuePair<KeyCode, char>(key, character)); }
		/// <summary>Holds (true) or releases (false) a key from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool held) { if (held) Input.sKeysNext.Add(key); else Input.sKeysNext.Remove(key); }
		/// <summary>The touches that Input reports from the next frame on.</summary>
		public static void SetTouches(params Touch[] touches) { Input.sTouches = touches ?? new Touch[0]; }
	}
}
