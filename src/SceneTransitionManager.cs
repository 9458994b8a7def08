/*
 * Plays fade clips on the attached Animation, runs camera cross-fades from CameraTransition.use as
 * coroutines on this object, and lets inspector flags trigger one-second fades each frame. Awake
 * must run first, since it fetches the Animation and sets Current.
 */
using UnityEngine;

public class SceneTransitionManager : MonoBehaviour {

	public Camera ControlledCamera;
	public GUITexture RectTexture;
	public AnimationCurve CameraCrossFadeCurve;
	public AnimationCurve CameraCrossFadeScaleCurve;

	private Animation mAnimation;

	public static SceneTransitionManager Current;

	public bool IsCrossFadeFinishReadScreenPixel{get{return CameraTransition.use.IsCrossFadeFinishReadScreenPixel;}}

	public bool	DebugFadeIn;
	public bool	DebugFadeOut;

	void Awake (){

		if(ControlledCamera==null) ControlledCamera=Camera.main;
		RectTexture.transform.position = new Vector3(0.5f,0.5f,0f);
		mAnimation = GetComponent<Animation>();

		Current = this;		
	}



	public void FadeIn(float time){
		
		// The speed is 1/time, so a time of 2 plays the clip at half speed.
		mAnimation["SceneTrans_FadeIn"].speed = 1f/time;
		mAnimation.Play("SceneTrans_FadeIn");
	}

	public void FadeOut(float time){
		mAnimation["SceneTrans_FadeOut"].speed = 1f/time;
		mAnimation.Play("SceneTrans_FadeOut");
	}

	public void CrossFadeBetweenCamera(Camera fromCamera,Camera toCamera,float fadeTime){
		
		StartCoroutine(CameraTransition.use.CrossFade(fromCamera,toCamera,fadeTime,null));

	}

	// Update is called once per frame
	void Update () {
		UpdateDebugFadeInAndOut();
	}

	private void UpdateDebugFadeInAndOut(){
		if(DebugFadeIn){
			// The flag is cleared before fading, so each inspector toggle triggers a single fade.
			DebugFadeIn = false;
			FadeIn(1f);
		}
		
		if(DebugFadeOut){
			DebugFadeOut = false;
			FadeOut(1f);
		}
	}
}
