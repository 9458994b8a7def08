// Stand-in of Unity's legacy Animation (states timed on game time, nothing sampled) and of Animator (states that have no data and end at once).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference exists) { return (object)exists != null; }
	}

	public class AnimationClip : Object
	{
		List<KeyValuePair<string, AnimationCurve>> mCurves = new List<KeyValuePair<string, AnimationCurve>>();

		public WrapMode wrapMode { get; set; }

		// The time of the last key of its curves (0 for a clip without curves).
		public float length
		{
			get
			{
				float end = 0f;
				foreach (KeyValuePair<string, AnimationCurve> c in mCurves)
					if (c.Value != null && c.Value.length > 0)
						end = Math.Max(end, c.Value[c.Value.length - 1].time);
				return end;
			}
		}

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			string key = relativePath + "|" + type + "|" + propertyName;
			mCurves.RemoveAll(c => c.Key == key);
			if (curve != null)
				mCurves.Add(new KeyValuePair<string, AnimationCurve>(key, curve));
		}
	}

	// A clip's playback: its time runs on game time at its speed from the moment it plays.
	public class AnimationState : TrackedReference
	{
		internal Animation mOwner;
		bool mEnabled;
		float mBaseTime, mBaseGameTime, mSpeed = 1f;
		WrapMode mWrapMode;

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float weight { get; set; } = 1f;
		public int layer { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		public WrapMode wrapMode
		{
			get { return mWrapMode != WrapMode.Default ? mWrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : mOwner != null ? mOwner.wrapMode : WrapMode.Default; }
			set { mWrapMode = value; }
		}

		// A Once (or Default) state stops at its end and rewinds, as in Unity.
		void Settle()
		{
			if (!mEnabled || mSpeed == 0f || (wrapMode != WrapMode.Default && wrapMode != WrapMode.Once))
				return;
			float t = mBaseTime + (Time.time - mBaseGameTime) * mSpeed;
			if (mSpeed > 0f ? t >= length : t <= 0f)
			{
				mEnabled = false;
				mBaseTime = 0f;
			}
		}

		public bool enabled
		{
			get { Settle(); return mEnabled; }
			set { float t = time; mEnabled = value; time = t; }
		}
		public float time
		{
			get { Settle(); return mEnabled ? mBaseTime + (Time.time - mBaseGameTime) * mSpeed : mBaseTime; }
			set { mBaseTime = value; mBaseGameTime = Time.time; }
		}
		public float speed
		{
			get { return mSpeed; }
			set { float t = time; mSpeed = value; time = t; }
		}
		public float normalizedTime
		{
			get { float l = length; return l > 0f ? time / l : 1f; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		// An unknown name gives null; on a placeholder, whose clips are not there, a blank clip of that name.
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state = mStates.Find(s => s.name == name);
				if (state == null && gameObject != null && gameObject.mPlaceholder && name != null)
				{
					AnimationClip blank = new AnimationClip();
					blank.name = name;
					state = AddState(blank, name);
				}
				return state;
			}
		}

		AnimationState AddState(AnimationClip clip, string name)
		{
			mStates.RemoveAll(s => s.name == name);
			AnimationState state = new AnimationState();
			state.mOwner = this;
			state.clip = clip;
			state.name = name;
			mStates.Add(state);
			return state;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AddState(clip, newName);
			if (this.clip == null)
				this.clip = clip;
		}
		public AnimationClip GetClip(string name) { AnimationState state = this[name]; return state != null ? state.clip : null; }

		public bool isPlaying { get { return mStates.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState state = mStates.Find(s => s.name == name); return state != null && state.enabled; }

		// Plays the state and stops the others of its layer; a state already playing goes on without rewinding.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
				return false;
			foreach (AnimationState other in mStates)
				if (other != state && other.layer == state.layer && other.enabled)
				{
					other.enabled = false;
					other.time = 0f;
				}
			if (!state.enabled)
				state.enabled = true;
			return true;
		}
		public bool Play()
		{
			if (clip == null)
				return false;
			if (mStates.Find(s => s.clip == clip) == null)
				AddState(clip, clip.name);
			return Play(mStates.Find(s => s.clip == clip).name);
		}
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void Stop()
		{
			foreach (AnimationState state in mStates)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}
		public void Stop(string name)
		{
			AnimationState state = mStates.Find(s => s.name == name);
			if (state != null)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}
		public void Rewind() { foreach (AnimationState state in mStates) state.time = 0f; }

		public IEnumerator GetEnumerator() { return mStates.ToArray().GetEnumerator(); }
	}

	public struct AnimatorStateInfo
	{
		internal string mName;

		public bool IsName(string name) { return mName != null && mName == name; }
	}

	// Without controller data every state is empty: it is current for the frame it was entered in, then the animator has left it.
	public class Animator : Behaviour
	{
		string mState;
		int mStateFrame = -1;
		Dictionary<string, object> mParameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime = 0f)
		{
			mState = stateName;
			mStateFrame = Time.frameCount;
		}
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.mName = mStateFrame == Time.frameCount ? mState : null;
			return info;
		}

		public void SetTrigger(string name) { mParameters[name] = true; }
		public void SetBool(string name, bool value) { mParameters[name] = value; }
		public void SetFloat(string name, float value) { mParameters[name] = value; }
		public void SetInteger(string name, int value) { mParameters[name] = value; }
	}
}
