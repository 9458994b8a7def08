using UnityEngine;

/// <summary>
/// Plays its sound when asked, through the object's SFXPlayer, which it adds if the object has
/// none.
/// </summary>
public class PlayOnDemand : MonoBehaviour
{
	[SerializeField]
	private SFX sound;

	public void PlaySound()
	{
		SFXPlayer player = GetComponent<SFXPlayer>();
		if (player == null)
		{
			player = SFXPlayer.AddSFXPlayerToGameObject(gameObject, AudioPriority.High, AudioCurve.Logarithmic, false);
		}
		player.Play(sound);
	}
}
