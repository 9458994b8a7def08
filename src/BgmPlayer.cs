using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music on two looping channels: the main one, with fades, pause, resume and ducking, and
/// an overlay (the shop theme) played over the paused main one. Tracks are AudioClips loaded from
/// Resources by path and kept once loaded. Silent while AudioController mutes the music. Made on
/// first use if no scene holds one, and kept across scenes so the music goes on.
/// </summary>
public class BgmPlayer : MonoBehaviour
{
	private const float kDefaultFadeTime = 1f;
	private const float kDuckVolume = 0.3f;

	private class Channel
	{
		public AudioSource Source;
		// The fade, from 0 (silent) to 1, moving to Target at Speed a second.
		public float Level;
		public float Target;
		public float Speed;
		// What happens on reaching silence: the next track starts, or the channel stops or pauses.
		public AudioClip Next;
		public bool StopAtSilence;
		public bool PauseAtSilence;
	}

	private static BgmPlayer instance;

	private readonly Dictionary<string, AudioClip> mClips = new Dictionary<string, AudioClip>();
	private Channel mMain;
	private Channel mOverlay;
	private float mBgmVolume = 1f;
	private float mDuck = 1f;

	public static BgmPlayer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (BgmPlayer)FindObjectOfType(typeof(BgmPlayer));
				if (instance == null)
				{
					instance = new GameObject("BgmPlayer").AddComponent<BgmPlayer>();
				}
			}
			return instance;
		}
	}

	public float BgmVolume
	{
		get
		{
			return mBgmVolume;
		}
		set
		{
			mBgmVolume = value;
			ApplyVolume();
		}
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		mMain = NewChannel();
		mOverlay = NewChannel();
	}

	private Channel NewChannel()
	{
		Channel channel = new Channel();
		channel.Source = gameObject.AddComponent<AudioSource>();
		channel.Source.loop = true;
		return channel;
	}

	void Update()
	{
		// Unscaled, so fades go on while the game is paused.
		UpdateChannel(mMain, Time.unscaledDeltaTime);
		UpdateChannel(mOverlay, Time.unscaledDeltaTime);
		ApplyVolume();
	}

	private void UpdateChannel(Channel channel, float deltaTime)
	{
		channel.Level = Mathf.MoveTowards(channel.Level, channel.Target, channel.Speed * deltaTime);
		if (channel.Level > 0 || channel.Target > 0)
		{
			return;
		}
		if (channel.Next != null)
		{
			StartTrack(channel, channel.Next, 0f);
			channel.Target = 1f;
		}
		else if (channel.StopAtSilence)
		{
			channel.Source.Stop();
		}
		else if (channel.PauseAtSilence)
		{
			channel.Source.Pause();
		}
		channel.StopAtSilence = false;
		channel.PauseAtSilence = false;
	}

	private void ApplyVolume()
	{
		float volume = AudioController.Instance.MuteBgm ? 0f : mBgmVolume;
		mMain.Source.volume = volume * mMain.Level * mDuck;
		mOverlay.Source.volume = volume * mOverlay.Level;
	}

	private AudioClip Load(string path)
	{
		AudioClip clip;
		if (!mClips.TryGetValue(path, out clip))
		{
			clip = Resources.Load<AudioClip>(path);
			mClips[path] = clip;
		}
		return clip;
	}

	private void StartTrack(Channel channel, AudioClip clip, float level)
	{
		channel.Next = null;
		channel.StopAtSilence = false;
		channel.PauseAtSilence = false;
		channel.Level = level;
		channel.Target = level;
		channel.Source.clip = clip;
		channel.Source.Play();
		ApplyVolume();
	}

	private static void FadeTo(Channel channel, float target, float time)
	{
		channel.Target = target;
		channel.Speed = (time > 0) ? 1f / time : float.MaxValue;
	}

	public void PlayMain(string path)
	{
		StartTrack(mMain, Load(path), 1f);
	}

	/// <summary>
	/// Fades the current track out and the new one in, each over time; a track already playing is
	/// only brought back to full.
	/// </summary>
	public void PlayMainFade(string path, float time = kDefaultFadeTime)
	{
		AudioClip clip = Load(path);
		if (mMain.Source.isPlaying && mMain.Source.clip == clip)
		{
			mMain.Next = null;
			mMain.StopAtSilence = false;
			mMain.PauseAtSilence = false;
		}
		else if (mMain.Source.isPlaying && mMain.Level > 0)
		{
			mMain.Next = clip;
			FadeTo(mMain, 0f, time);
			return;
		}
		else
		{
			StartTrack(mMain, clip, 0f);
		}
		FadeTo(mMain, 1f, time);
	}

	public void StopMainFade(float time = kDefaultFadeTime)
	{
		mMain.Next = null;
		mMain.StopAtSilence = true;
		FadeTo(mMain, 0f, time);
	}

	public void PauseMainFade(float time)
	{
		mMain.Next = null;
		mMain.PauseAtSilence = true;
		FadeTo(mMain, 0f, time);
	}

	public void ResumeMainFade(float time)
	{
		mMain.StopAtSilence = false;
		mMain.PauseAtSilence = false;
		mMain.Source.UnPause();
		FadeTo(mMain, 1f, time);
	}

	public void PlayOverlay(string path)
	{
		StartTrack(mOverlay, Load(path), 1f);
	}

	public void StopOverlayFade(float time)
	{
		mOverlay.StopAtSilence = true;
		FadeTo(mOverlay, 0f, time);
	}

	public void PreloadMusic(string path)
	{
		Load(path);
	}

	/// <summary>
	/// Lowers the main channel under other sound until RestoreDuckMain.
	/// </summary>
	public void DuckMain()
	{
		mDuck = kDuckVolume;
		ApplyVolume();
	}

	public void RestoreDuckMain()
	{
		mDuck = 1f;
		ApplyVolume();
	}
}
