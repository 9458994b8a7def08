/*
 * Times three weapon sounds (begin, moving and locking) to fractions of the weapon's activate
 * animation clip. PlayForward schedules each sound at its point; PlayBackward mirrors each point
 * to 1 minus the point, because a reversed clip reaches the points in the opposite order. Each
 * coroutine waits and then reads the clip's speed sign to choose the forward or backward sound.
 * The forward locking sound and the backward begin sound each stop the moving sound of their
 * direction, which ends the moving sound at whichever end the animation reaches.
 */
using UnityEngine;
using System.Collections;

public class WeaponSoundPlayer : MonoBehaviour {
	private SFXPlayer sfxPlayer;
	private Animation weaponAnimation;
	
	private enum AnimationDirection{Forward, Backward};

	/// <summary>
	/// Each point is a fraction from 0 to 1 of the clip's length, not a time in seconds.
	/// </summary>
	[FloatSlider(0.0f, 1.0f)]
	[SerializeField]
	private float beginPoint;
	[FloatSlider(0.0f, 1.0f)]
	[SerializeField]
	private float movingPoint;
	[FloatSlider(0.0f, 1.0f)]
	[SerializeField]
	private float lockingPoint;

	[SerializeField]
	private SFX beginSoundFW;
	[SerializeField]
	private SFX beginSoundBW;
	[SerializeField]
	private SFX movingSoundFW;
	[SerializeField]
	private SFX movingSoundBW;
	[SerializeField]
	private SFX lockingSoundFW;
	[SerializeField]
	private SFX lockingSoundBW;

	public SFXPlayer SfxPlayer {
		get {
			if( sfxPlayer == null )
				sfxPlayer = GetComponent<SFXPlayer>();
			return sfxPlayer;
		}
	}

	private AnimationDirection WeaponAnimationDirection {
		get {
			if( weaponAnimation == null )
				weaponAnimation = GetComponent<Animation>();
			
			if( weaponAnimation[ WeaponController.activateClipName ].speed >= 0.0f )
				return AnimationDirection.Forward;
			else
				return AnimationDirection.Backward;
		}
	}
	
	private AnimationDirection WeaponAnimationTotalLength {
		get {
			if( weaponAnimation == null )
				weaponAnimation = GetComponent<Animation>();
			
			if( weaponAnimation[ WeaponController.activateClipName ].speed >= 0.0f )
				return AnimationDirection.Forward;
			else
				return AnimationDirection.Backward;
		}
	}

	private void Awake() {
		// Creates the SFXPlayer that the SfxPlayer property later finds with GetComponent.
		SFXPlayer.AddSFXPlayerToGameObject( this.gameObject, AudioPriority.High, AudioCurve.Linear, false );
	}

	public void PlayForward() {
		StartCoroutine( PlayBeginSound( beginPoint ) );
		StartCoroutine( PlayMovingSound( movingPoint ) );
		StartCoroutine( PlayLockingSound( lockingPoint ) );
	}

	public void PlayBackward() {
		// With a 2-second clip and lockingPoint 0.8, the backward locking sound plays after 0.4
		// seconds, because a reversed clip reaches that point first.
		StartCoroutine( PlayLockingSound( 1.0f - lockingPoint ) );
		StartCoroutine( PlayMovingSound( 1.0f - movingPoint ) );
		StartCoroutine( PlayBeginSound( 1.0f - beginPoint ) );
	}

	private float PlayingPointToTime( float playingPoint ) {
		if( weaponAnimation == null )
			weaponAnimation = GetComponent<Animation>();
		
		// Uses the clip's unscaled length, so a 1.5-second clip at point 0.4 waits 0.6 seconds
		// whatever the speed's magnitude.
		return weaponAnimation[ WeaponController.activateClipName ].length * playingPoint;
	}

	public IEnumerator PlayBeginSound( float playingPoint ) {
		yield return new WaitForSeconds( PlayingPointToTime( playingPoint ) );
		// The direction is read after the wait, so if the clip is reversed during the wait, the
		// other direction's sound plays.
		if( WeaponAnimationDirection == AnimationDirection.Forward )
		{
			SfxPlayer.Play( beginSoundFW );
		}
		else
		{
			// The backward moving sound is stopped before the begin sound, so it ends when the
			// reversed clip gets back to the start.
			SfxPlayer.Stop( movingSoundBW );
			SfxPlayer.Play( beginSoundBW );
		}
	}
	
	public IEnumerator PlayMovingSound( float playingPoint ) {
		yield return new WaitForSeconds( PlayingPointToTime( playingPoint ) );
		if( WeaponAnimationDirection == AnimationDirection.Forward )
		{
			SfxPlayer.Play( movingSoundFW );
		}
		else
		{
			SfxPlayer.Play( movingSoundBW );
		}
	}
	
	public IEnumerator PlayLockingSound( float playingPoint ) {
		yield return new WaitForSeconds( PlayingPointToTime( playingPoint ) );
		if( WeaponAnimationDirection == AnimationDirection.Forward )
		{
			// The forward moving sound is cut off as the lock engages.
			SfxPlayer.Stop( movingSoundFW );
			SfxPlayer.Play( lockingSoundFW );
		}
		else
		{
			SfxPlayer.Play( lockingSoundBW );
		}
	}
}
