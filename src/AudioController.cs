using UnityEngine;
using BellaRo;

/// <summary>
/// Global audio state: the music and sound-effect mutes, which are the settings kept in
/// PlayerPrefsWrapper and so last across runs, and the pause of every playing sound effect while a
/// menu is open. Made on first use if no scene holds one.
/// </summary>
public class AudioController : MonoBehaviour
{
	private static AudioController instance;

	public static AudioController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AudioController)FindObjectOfType(typeof(AudioController));
				if (instance == null)
				{
					GameObject go = new GameObject("AudioController");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<AudioController>();
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// BgmPlayer reads it every frame, so the music goes silent or comes back at once.
	/// </summary>
	public bool MuteBgm
	{
		get
		{
			return PlayerPrefsWrapper.MuteBMG;
		}
		set
		{
			PlayerPrefsWrapper.MuteBMG = value;
			PlayerPrefsWrapper.Save();
		}
	}

	/// <summary>
	/// Muting also stops the sound effects playing now, so no loop goes on.
	/// </summary>
	public bool MuteSfx
	{
		get
		{
			return PlayerPrefsWrapper.MuteSFX;
		}
		set
		{
			PlayerPrefsWrapper.MuteSFX = value;
			PlayerPrefsWrapper.Save();
			if (value)
			{
				SFXPlayer.StopAll();
			}
		}
	}

	public void PauseAllPlayingSfx()
	{
		SFXPlayer.PauseAll(true);
	}

	public void ResumeAllPlayingSfx()
	{
		SFXPlayer.PauseAll(false);
	}
}
