/*
 * Shows a floating damage number in one of two styles and deactivates itself when the animation
 * ends. Show places the object, sets up the label and background for the style, and starts a
 * coroutine that advances the shared mTimer. mIsCompleteRunLastTime stays false while that
 * coroutine runs. Deactivating a GameObject stops its coroutines, so OnEnable restarts the
 * unfinished style, which continues from the saved mTimer.
 */
using System.Collections;

using UnityEngine;

public class DamageDisplayController : MonoBehaviour
{
	/// <summary>
	/// Style codes passed to Show; mLastStyle starts at 0, meaning nothing has been shown yet.
	/// </summary>
	public const int STYLE_NORMAL = 1;
	public const int STYLE_CRITICAL_01 = 2;

	public UILabel LblDamagePoint;

	public UISprite SpriteBackground;

	private int mLastStyle;

	/// <summary>
	/// Elapsed seconds of the current animation. Show resets it, and keeping it between runs lets
	/// OnEnable resume mid-animation.
	/// </summary>
	private float mTimer;

	private bool mIsCompleteRunLastTime;

	private void Awake()
	{
		mLastStyle = 0;

		mIsCompleteRunLastTime = true;
	}

	private void OnEnable()
	{
		if (mIsCompleteRunLastTime == false)
		{
			if (mLastStyle == STYLE_NORMAL)
			{
				StartCoroutine(__ShowStyle1(false));
			}
			else if (mLastStyle == STYLE_CRITICAL_01)
			{
				StartCoroutine(__ShowStyle2(false));
			}
		}
	}

	// Use only local position
	public void Show(Vector3 uiSpacePos, int damagePoint, int style)
	{
		gameObject.SetActive(true);

		transform.localPosition = uiSpacePos;

		// Check style
		bool isNotShowDamage = false;

		// Zero damage still plays the motion and timing, but the coroutine hides the label. A
		// style that is neither constant starts no coroutine.
		if (damagePoint == 0)
		{
			isNotShowDamage = true;
		}

		LblDamagePoint.gameObject.SetActive(true);

		if (mLastStyle == STYLE_NORMAL)
		{
			// Stops any running animation, including one restarted by OnEnable.
			StopAllCoroutines();
		}
		else if (mLastStyle == STYLE_CRITICAL_01)
		{
			StopAllCoroutines();
		}

		if (style == STYLE_NORMAL)
		{
			// The normal style shows a red value with a minus sign, e.g. 35 becomes "-35".
			LblDamagePoint.text = string.Format("-{0}", damagePoint);

			SpriteBackground.gameObject.SetActive(false);

			Color color = LblDamagePoint.color;
			color.a = 1f;
			color.r = 1f;
			color.g = 0f;
			color.b = 0f;
			LblDamagePoint.color = color;

			mTimer = 0;
			StartCoroutine(__ShowStyle1(isNotShowDamage));
		}
		else if (style == STYLE_CRITICAL_01)
		{
			// The critical style shows the bare number in white over a background reset to full
			// alpha and a scale of 1.
			LblDamagePoint.text = string.Format("{0}", damagePoint);

			SpriteBackground.gameObject.SetActive(true);
			SpriteBackground.spriteName = "damage_hit_background";
			SpriteBackground.width = 222;
			SpriteBackground.height = 163;
			SpriteBackground.transform.localScale = new Vector3(1, 1, 1);

			Color color = LblDamagePoint.color;
			color.a = 1f; //Never hide damage
			color.r = 1f;
			color.g = 1f;
			color.b = 1f;
			LblDamagePoint.color = color;

			color = SpriteBackground.color;
			color.a = 1f;
			SpriteBackground.color = color;

			mTimer = 0;
			StartCoroutine(__ShowStyle2(isNotShowDamage));
		}

		mLastStyle = style;
	}

	public void Hide()
	{
		StopAllCoroutines();
		// Marking the run complete stops the next OnEnable from resuming this animation.
		mIsCompleteRunLastTime = true;
		gameObject.SetActive(false);
	}

	private IEnumerator __ShowStyle1(bool isNotShowDamage)
	{
		mIsCompleteRunLastTime = false;

		float time = 1.5f;

		Color color = LblDamagePoint.color;

		if (isNotShowDamage)
		{
			LblDamagePoint.gameObject.SetActive(false);
		}

		// Rises 25 units per second and fades linearly: at mTimer 0.75 of 1.5 the alpha is 0.5.
		while (mTimer < time)
		{
			mTimer += Time.deltaTime;

			transform.localPosition += Vector3.up * 25 * Time.deltaTime;

			if (!isNotShowDamage)
			{
				color.a = Mathf.Lerp(1f, 0f, mTimer / time);
				LblDamagePoint.color = color;
			}

			yield return null;
		}

		yield return null;

		mIsCompleteRunLastTime = true;

		isNotShowDamage = false;

		gameObject.SetActive(false);
	}

	private IEnumerator __ShowStyle2(bool isNotShowDamage)
	{
		mIsCompleteRunLastTime = false;

		Color labelColor = LblDamagePoint.color;
		Color backgroundColor = SpriteBackground.color;

		if (isNotShowDamage)
		{
			LblDamagePoint.gameObject.SetActive(false);
		}

		float time = 0.2f; // Fliping time

		while (mTimer < time)
		{
			mTimer += Time.deltaTime;

			// Grows from 0.2 to full scale over the first 0.2 seconds.
			transform.localScale = Vector3.Lerp(new Vector3(0.2f, 0.2f, 1f), new Vector3(1, 1, 1), mTimer / time);

			yield return null;
		}

		// Scale show time
		float scaleTime = 2f;

		// Add flip Time
		time += scaleTime;

		while (mTimer < time)
		{
			mTimer += Time.deltaTime;

			transform.localPosition += Vector3.up * 25 * Time.deltaTime;

			if (!isNotShowDamage)
			{
				// The fade starts after the grow phase: at mTimer 1.2 the alpha is 1 - (1.2-0.2)/2
				// = 0.5, and it reaches 0 at 2.2.
				labelColor.a = Mathf.Lerp(1f, 0f, (mTimer - 0.2f) / scaleTime);
				LblDamagePoint.color = labelColor;
			}

			backgroundColor.a = Mathf.Lerp(1f, 0f, (mTimer - 0.2f) / scaleTime);
			SpriteBackground.color = backgroundColor;

			yield return null;
		}

		mIsCompleteRunLastTime = true;

		isNotShowDamage = false;

		gameObject.SetActive(false);
	}
}
