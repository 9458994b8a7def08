using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays SFX on its GameObject, one AudioSource per sound playing at once; a source is reused once
/// its sound has ended. Every player obeys AudioController: nothing plays while sound effects are
/// muted, and PauseAllPlayingSfx pauses the sounds playing at that moment until ResumeAllPlayingSfx.
/// </summary>
public class SFXPlayer : MonoBehaviour
{
	private const float kFadeToStopTime = 0.5f;

	private static readonly List<SFXPlayer> mPlayers = new List<SFXPlayer>();

	[SerializeField]
	private AudioPriority priority = AudioPriority.MED;
	[SerializeField]
	private AudioCurve curve = AudioCurve.Logarithmic;
	[SerializeField]
	private bool is2D = true;

	private readonly List<AudioSource> mSources = new List<AudioSource>();
	// The SFX each source of mSources plays, at the same index.
	private readonly List<SFX> mSounds = new List<SFX>();
	private readonly List<AudioSource> mPausedSources = new List<AudioSource>();

	public static SFXPlayer AddSFXPlayerToGameObject(GameObject go, AudioPriority priority, AudioCurve curve, bool is2D)
	{
		SFXPlayer player = go.GetComponent<SFXPlayer>();
		if (player == null)
		{
			player = go.AddComponent<SFXPlayer>();
		}
		player.priority = priority;
		player.curve = curve;
		player.is2D = is2D;
		return player;
	}

	void Awake()
	{
		mPlayers.Add(this);
	}

	void OnDestroy()
	{
		mPlayers.Remove(this);
	}

	public void Play(SFX sfx, float delay = 0)
	{
		if (sfx == null)
		{
			return;
		}
		if (delay > 0)
		{
			StartCoroutine(PlayAfter(sfx, delay));
			return;
		}
		if (AudioController.Instance.MuteSfx || (priority == AudioPriority.HighIfNotPlaying && IsPlaying(sfx)))
		{
			return;
		}

		AudioSource source = GetFreeSource();
		source.clip = (sfx.Clips != null && sfx.Clips.Length > 0) ? sfx.Clips[Random.Range(0, sfx.Clips.Length)] : sfx.Clip;
		source.volume = sfx.Volume;
		source.pitch = sfx.Pitch;
		source.loop = sfx.Loop;
		source.priority = (priority == AudioPriority.Level1) ? 0 : (priority == AudioPriority.MED) ? 128 : 64;
		// Unity has no exponential roll-off; its logarithmic one is the steepest built in.
		source.rolloffMode = (curve == AudioCurve.Linear) ? AudioRolloffMode.Linear : AudioRolloffMode.Logarithmic;
		source.spatialBlend = is2D ? 0f : 1f;
		mSounds[mSources.IndexOf(source)] = sfx;
		source.Play();
	}

	IEnumerator PlayAfter(SFX sfx, float delay)
	{
		yield return new WaitForSeconds(delay);
		Play(sfx);
	}

	public void Stop(SFX sfx)
	{
		for (int i = 0; i < mSources.Count; ++i)
		{
			if (mSounds[i] == sfx)
			{
				StopSource(mSources[i]);
			}
		}
	}

	public void FadeToStop(SFX sfx)
	{
		for (int i = 0; i < mSources.Count; ++i)
		{
			if (mSounds[i] == sfx && mSources[i].isPlaying)
			{
				StartCoroutine(FadeToStopRoutine(mSources[i], sfx));
			}
		}
	}

	IEnumerator FadeToStopRoutine(AudioSource source, SFX sfx)
	{
		float startVolume = source.volume;
		for (float t = 0; t < kFadeToStopTime; t += Time.deltaTime)
		{
			// Ends early if the source was stopped or given another sound meanwhile.
			if (mSounds[mSources.IndexOf(source)] != sfx || !source.isPlaying)
			{
				yield break;
			}
			source.volume = startVolume * (1f - t / kFadeToStopTime);
			yield return null;
		}
		if (mSounds[mSources.IndexOf(source)] == sfx)
		{
			StopSource(source);
		}
	}

	private bool IsPlaying(SFX sfx)
	{
		for (int i = 0; i < mSources.Count; ++i)
		{
			if (mSounds[i] == sfx && (mSources[i].isPlaying || mPausedSources.Contains(mSources[i])))
			{
				return true;
			}
		}
		return false;
	}

	private AudioSource GetFreeSource()
	{
		for (int i = 0; i < mSources.Count; ++i)
		{
			if (!mSources[i].isPlaying && !mPausedSources.Contains(mSources[i]))
			{
				return mSources[i];
			}
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		mSources.Add(source);
		mSounds.Add(null);
		return source;
	}

	private void StopSource(AudioSource source)
	{
		source.Stop();
		mPausedSources.Remove(source);
		mSounds[mSources.IndexOf(source)] = null;
	}

	/// <summary>
	/// Stops every sound of every player, for AudioController's mute.
	/// </summary>
	internal static void StopAll()
	{
		foreach (SFXPlayer player in mPlayers)
		{
			for (int i = 0; i < player.mSources.Count; ++i)
			{
				player.StopSource(player.mSources[i]);
			}
		}
	}

	/// <summary>
	/// Pauses the sounds playing now on every player, or resumes the ones paused so.
	/// </summary>
	internal static void PauseAll(bool pause)
	{
		foreach (SFXPlayer player in mPlayers)
		{
			if (pause)
			{
				foreach (AudioSource source in player.mSources)
				{
					if (source.isPlaying)
					{
						source.Pause();
						player.mPausedSources.Add(source);
					}
				}
			}
			else
			{
				foreach (AudioSource source in player.mPausedSources)
				{
					source.UnPause();
				}
				player.mPausedSources.Clear();
			}
		}
	}
}
