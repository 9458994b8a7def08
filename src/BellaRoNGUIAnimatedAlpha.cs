/*
 * Fades an NGUI panel or widget by sampling an AnimationCurve over time and writing the result to
 * its alpha each frame. Awake picks the target and measures the curve's span, OnEnable restarts
 * the clock and the delay, and Update advances time by the Once, Loop or PingPong style. Another
 * instance's timing can be copied after a short wait so two fades stay in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BellaRoNGUIAnimatedAlpha : MonoBehaviour {

	public AnimationCurve AlphaCurve;
	public AnimatedStyle Style = AnimatedStyle.Once;

	public float DelayAfterEnabled;

	private UIWidget mWidget;
	private UIPanel mPanel;
	private float mTime;
	private float mLength;
	private float mAnimateFactor;
	private float mDelayTimer;

	/// <summary>
	/// A UIPanel on this object takes priority, and a child UIWidget is looked up only when there
	/// is none, so Update writes to exactly one target.
	/// </summary>
	private void Awake () {
		mPanel = GetComponent<UIPanel>();
		if (mPanel == null) {
			mWidget = GetComponentInChildren<UIWidget>();
		}

		if (AlphaCurve != null) {
			mTime = 0.0f;
			var keyCount = AlphaCurve.length;
			// Span between the first and last keys; keys at 0 and 1.5 give 1.5, and mTime runs
			// from 0 up to this.
			mLength = AlphaCurve[keyCount - 1].time - AlphaCurve[0].time;
			mAnimateFactor = 1.0f;
		}
	}

	private void OnEnable() {
		mTime = 0.0f;
		mAnimateFactor = 1.0f;
		mDelayTimer = DelayAfterEnabled;
	}

	public void SyncTimingWithWhenEnable(BellaRoNGUIAnimatedAlpha other) {
		StartCoroutine(__SyncTimingWithWhenEnable__(other));
	}

	/// <summary>
	/// Waits two frames and then the end of the third, so other has run its OnEnable reset and some
	/// Updates before its time, direction and delay are copied.
	/// </summary>
	private IEnumerator __SyncTimingWithWhenEnable__(BellaRoNGUIAnimatedAlpha other) {
		yield return null;
		yield return null;
		yield return new WaitForEndOfFrame();
		mTime = other.mTime;
		mAnimateFactor = other.mAnimateFactor;
		mDelayTimer = other.mDelayTimer;
	}

	private void Update() {
		if (mDelayTimer > 0.0f) {
			mDelayTimer -= Time.deltaTime;
			return;
		}

		if (AlphaCurve == null)
			return;

		float currentAlphaValue = 0.0f;

		mTime = mTime + mAnimateFactor * Time.deltaTime;
		bool isOutsideCurveTimer = false;
		if (Style == AnimatedStyle.Once || Style == AnimatedStyle.Loop) {
			isOutsideCurveTimer = (mTime >= mLength);
		} else if (Style == AnimatedStyle.PingPong) {
			if (mAnimateFactor < 0) {
				isOutsideCurveTimer = (mTime <= 0);
			} else {
				isOutsideCurveTimer = (mTime >= mLength);                    
			}
		}

		if (isOutsideCurveTimer) {
			if (Style == AnimatedStyle.Once) {
				// Returns before evaluating, so alpha keeps the last value written while mTime was
				// still below mLength.
				mTime = mLength;
				return;
			} else if (Style == AnimatedStyle.Loop) {
				mTime = 0;
			} else if (Style == AnimatedStyle.PingPong) {
				if (mAnimateFactor <= 0)
				{
					mTime = 0;
				}
				if (mAnimateFactor >= mLength)
				{
					mTime = mLength;
				}
				mAnimateFactor *= -1f;
			}
		}

		currentAlphaValue = AlphaCurve.Evaluate(mTime);

		if (mWidget != null) {
			mWidget.alpha = currentAlphaValue;
		} else if (mPanel != null) {
			mPanel.alpha = currentAlphaValue;
		}
	}

	public enum AnimatedStyle {
		Once = 0,
		Loop = 1,
		PingPong = 2,
	}
}
