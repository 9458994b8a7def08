/*
 * Jitters the object's local position around the point where a shake began. An intensive shake
 * uses a radius that shrinks by decay per second, and a constant shake uses a fixed radius for a
 * set time. Starting a new shake while one is running keeps the first origin, so StopShaking
 * always returns to the position held before any shaking began.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	public enum ShakeType
	{
		Intensive,
		Constant,
	}

	public	float	DefaultShakeDecay = 0.25f; // how quickly the shake fades out
	public	float	DefaultShakeIntensity = 0.5f;// the initial intensity of the shake

	private Vector3 mStartPosition;

	private Vector3 mOriginPosition;

	private	bool	IsShaking = false;

	private	float	mShakeDecay;
	private	float	mShakeIntensity;

	private float 	mConstantShakeTimer;
	private float	mConstantAmplitude;

	private ShakeType mShakeType;

	void Awake()
	{
		mStartPosition = transform.localPosition;
	}
	
	void Update()
	{
		if( IsShaking )
		{
			if( mShakeType == ShakeType.Intensive )
			{
				// The offset is a random point inside a sphere of the current intensity; with
				// intensity 0.5 and decay 0.25, the shake lasts 2 seconds.
				transform.localPosition = mOriginPosition + Random.insideUnitSphere * mShakeIntensity;

				mShakeIntensity -= mShakeDecay * Time.deltaTime;
				if(mShakeIntensity <= 0.0f)
				{
                    StopShaking();
				}
			}
			else
			if( mShakeType == ShakeType.Constant )
			{
				transform.localPosition = mOriginPosition + Random.insideUnitSphere * mConstantAmplitude;
				
				mConstantShakeTimer -= Time.deltaTime;
				if(mConstantShakeTimer <= 0.0f)
				{
					StopShaking();
				}
			}
		}
	}

	/// <summary>
	/// Returns to the Awake-time position, which can differ from the origin of a shake.
	/// </summary>
	public void ResetCameraToStartPosition()
	{
		transform.localPosition = mStartPosition;
	}

	public void Shake()
	{
		// defaults
		Shake(DefaultShakeIntensity, DefaultShakeDecay);
	}

	public void Shake( float intensity, float decay )
	{
		// A zero or negative intensity or decay is ignored, and no vibration starts.
		if(intensity <= 0.0f) return;
		if(decay <= 0.0f) return;
		
		// set member variables
		if( !IsShaking ) mOriginPosition = transform.localPosition;
		mShakeDecay = decay;
		mShakeIntensity = intensity;		
		IsShaking = true;
		mShakeType = ShakeType.Intensive;
        // The argument intensity / decay equals the shake's length in seconds, for example 0.5 /
        // 0.25 = 2.
        InputWrapper.WP8PhoneVibrate(intensity / decay);
    }

	public void ShakeConstant( float amplitude, float time )
	{
		// No argument checks here and no vibration; a time of zero or less ends the shake on the
		// next Update.
		if( !IsShaking ) mOriginPosition = transform.localPosition;
		mConstantAmplitude = amplitude;
		mConstantShakeTimer = time;
		
		IsShaking = true;
		mShakeType = ShakeType.Constant;
	}
	
	public void StopShaking()
	{   
		if( IsShaking )
		{
			IsShaking = false;
			// Also stops the phone vibration, even when the shake was a constant one that never
			// started it.
			transform.localPosition = mOriginPosition;
            InputWrapper.WP8PhoneStopVibrate();
        }
    }
}
