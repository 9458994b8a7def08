/// <summary>
/// How an SFXPlayer's sounds rank when voices run short (Unity's AudioSource.priority).
/// HighIfNotPlaying ranks as High but skips a sound that is already playing on the player.
/// </summary>
public enum AudioPriority
{
	Level1,
	High,
	MED,
	HighIfNotPlaying
}
