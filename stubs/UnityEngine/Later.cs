// Stand-in plumbing of the services (store, network): runs their answers on a later frame, as their SDKs call back asynchronously.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Later
	{
		static readonly Queue<Action> sActions = new Queue<Action>();
		static Runner sRunner;

		// A hidden object kept across scenes drains the queue in its Update.
		class Runner : MonoBehaviour
		{
			void Update()
			{
				Action[] actions;
				lock (sActions)
				{
					actions = sActions.ToArray();
					sActions.Clear();
				}
				foreach (Action action in actions)
				{
					try { action(); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}

		// Runs the action in the next frame's Update (called on the game's thread).
		internal static void Post(Action action)
		{
			if (sRunner == null || !Engine.sBehaviours.Contains(sRunner))
			{
				GameObject go = new GameObject("~Services");
				Object.DontDestroyOnLoad(go);
				sRunner = go.AddComponent<Runner>();
			}
			PostFromThread(action);
		}

		// The same from another thread, once the game's thread has posted (so that the runner exists).
		internal static void PostFromThread(Action action)
		{
			lock (sActions)
				sActions.Enqueue(action);
		}
	}
}
