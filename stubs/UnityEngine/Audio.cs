// Stand-in of Unity's audio types: sources keep their settings and play silently for their clip's length (on unscaled time, as audio ignores timeScale).
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public int channels { get; private set; } = 1;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.channels = channels;
			clip.frequency = frequency;
			return clip;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool mPlaying, mPaused;
		float mStartTime, mPausedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }

		float Elapsed { get { return ((mPaused ? mPausedAt : Time.unscaledTime) - mStartTime) * Math.Abs(pitch); } }

		public bool isPlaying
		{
			get
			{
				if (!mPlaying || mPaused || clip == null || !isActiveAndEnabled)
					return false;
				if (!loop && Elapsed >= clip.length)
					mPlaying = false;
				return mPlaying;
			}
		}

		public float time
		{
			get { return clip == null || clip.length <= 0f ? 0f : loop ? Elapsed % clip.length : Math.Min(Elapsed, clip.length); }
			set { mStartTime = (mPaused ? mPausedAt : Time.unscaledTime) - value / Math.Max(Math.Abs(pitch), 1E-06f); }
		}

		public void Play() { PlayDelayed(0f); }
		public void PlayDelayed(float delay)
		{
			mPlaying = true;
			mPaused = false;
			mStartTime = Time.unscaledTime + delay;
		}
		/// <summary>
		/// Both PlayOneShot overloads do nothing in this stub; Unity plays the given clip once on
		/// this source without replacing its clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { mPlaying = false; mPaused = false; }
		public void Pause()
		{
			if (!mPlaying || mPaused)
				return;
			mPaused = true;
			mPausedAt = Time.unscaledTime;
		}
		public void UnPause()
		{
			if (!mPaused)
				return;
			mStartTime += Time.unscaledTime - mPausedAt;
			mPaused = false;
		}
	}
}
