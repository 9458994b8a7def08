using UnityEngine;

/// <summary>
/// The sound bank of ships and rooms, like SystemAudio, but each sound plays through the SFXPlayer
/// passed in, so it is heard where that ship or room is. Made on first use, without sounds, if no
/// scene holds one.
/// </summary>
public class CommonAudio : MonoBehaviour
{
	[SerializeField]
	private SFX roomDisabled;
	[SerializeField]
	private SFX roomOperate;
	[SerializeField]
	private SFX gasEmit;
	[SerializeField]
	private SFX cloakOn;
	[SerializeField]
	private SFX cloakOff;

	private static CommonAudio instance;

	public static CommonAudio Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (CommonAudio)FindObjectOfType(typeof(CommonAudio));
				if (instance == null)
				{
					instance = new GameObject("CommonAudio").AddComponent<CommonAudio>();
				}
			}
			return instance;
		}
	}

	public void RoomDisabled(SFXPlayer player)
	{
		player.Play(roomDisabled);
	}

	public void RoomOperate(SFXPlayer player)
	{
		player.Play(roomOperate);
	}

	public void GasEmit(SFXPlayer player)
	{
		player.Play(gasEmit);
	}

	public void CloakOn(SFXPlayer player)
	{
		player.Play(cloakOn);
	}

	public void CloakOff(SFXPlayer player)
	{
		player.Play(cloakOff);
	}
}
