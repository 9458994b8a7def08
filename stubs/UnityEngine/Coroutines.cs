// Stand-in of Unity's coroutines: Coroutine, the yield instructions, AsyncOperation and the scheduler that resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> mDone = () => true;
		public bool isDone { get { return mDone(); } }
		/// <summary>
		/// Progress jumps from 0 to 1 here and allowSceneActivation is only stored; in Unity
		/// progress rises gradually, and a scene load held by allowSceneActivation = false stops at
		/// 0.9 without completing.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal string mMethodName;
		internal bool mDone;
		internal bool mRunning;
		internal bool mStopped;
		internal object mWait;
		internal double mWakeTime;
		internal List<Coroutine> mWaiters = new List<Coroutine>();
	}

	internal static class Coroutines
	{
		internal enum Phase { Fixed, Update, EndOfFrame }
		static List<Coroutine> sRunning = new List<Coroutine>();

		internal static void Reset() { sRunning.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.mGameObject == null || !owner.mGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { mOwner = owner, mRoutine = routine, mMethodName = methodName };
			sRunning.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in sRunning.ToArray())
				if (c.mOwner == (object)owner && !c.mDone && match(c))
				{
					// A routine stopped from its own step (its object deactivated) runs that step to its end before its waiters go on, as in Unity.
					if (c.mRunning) c.mStopped = true;
					else Finish(c);
				}
		}

		internal static bool Any(MonoBehaviour owner, string methodName)
		{
			return sRunning.Exists(c => c.mOwner == (object)owner && !c.mDone && c.mMethodName == methodName);
		}

		static void Finish(Coroutine c)
		{
			c.mDone = true;
			sRunning.Remove(c);
			foreach (Coroutine waiter in c.mWaiters) if (!waiter.mDone) Step(waiter);
			c.mWaiters.Clear();
		}

		// Runs the routine to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			bool more = c.mOwner != null;
			c.mRunning = true;
			try { more = more && c.mRoutine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			c.mRunning = false;
			if (c.mDone) return;
			if (!more || c.mStopped) { Finish(c); return; }
			object wait = c.mRoutine.Current;
			if (wait is IEnumerator && !(wait is CustomYieldInstruction))
				wait = Start(c.mOwner, (IEnumerator)wait, null);
			c.mWait = wait;
			if (wait is WaitForSeconds) c.mWakeTime = Time.sTime + ((WaitForSeconds)wait).mSeconds - 1e-6;
			Coroutine inner = wait as Coroutine;
			if (inner != null)
			{
				if (inner.mDone) c.mWait = null;
				else inner.mWaiters.Add(c);
			}
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			object wait = c.mWait;
			if (wait is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (wait is WaitForFixedUpdate) return phase == Phase.Fixed;
			if (phase != Phase.Update) return false;
			if (wait is Coroutine) return false;
			if (wait is WaitForSeconds) return Time.sTime >= c.mWakeTime;
			if (wait is WWW) return ((WWW)wait).isDone;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
			return true;
		}

		internal static void Resume(Phase phase)
		{
			foreach (Coroutine c in sRunning.ToArray())
			{
				if (c.mDone) continue;
				if (c.mOwner == null) { Finish(c); continue; }
				if (Ready(c, phase)) Step(c);
			}
		}
	}
}
