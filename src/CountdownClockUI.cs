/*
 * Displays a countdown label and a minutes-and-seconds clock that switches to seconds and
 * milliseconds in its last ten seconds. Show and Hide cross-fade Animator states and record
 * whether the clock is hidden, which OnEnable uses to restore the container's active state.
 */
using UnityEngine;

public class CountdownClockUI : MonoBehaviour
{
	public UIWidget containerWidget;

	public UILabel lblCountdownText;

	public GameObject timeDigitContainer;

	public UILabel lblTimeLeftMiniutes;

	public UILabel lblTimeLeftSeconds;

	public UILabel lblColon;

	[SerializeField]
	private Animator mainAnimator;

	private bool mIsHidden = false;

	public Color normalColor = Color.white;

	public Color rushingColor = Color.white;

	private void OnEnable()
	{
		Debug.Log("[CoundownClockUI::OnEnable] isHidden:" + mIsHidden);
		containerWidget.gameObject.SetActive(!mIsHidden);
	}

	private void OnDisable()
	{
		Debug.Log("[CoundownClockUI::OnDisable] isHidden:" + mIsHidden);
	}

	public void Show()
	{
		if (!containerWidget.gameObject.activeSelf)
		{
			containerWidget.gameObject.SetActive(true);
		}
		mainAnimator.CrossFade("Show", 0.1f);
		Debug.Log("[CountdownClockUI::Show]");
		mIsHidden = false;
	}

	/// <summary>
	/// Only plays the Hide state; the container stays active until the next OnEnable reads
	/// mIsHidden.
	/// </summary>
	public void Hide()
	{
		mIsHidden = true;
		mainAnimator.CrossFade("Hide", 0.1f);
		Debug.Log("[CountdownClockUI::Hide]");
	}

	public void SetLabel(string label)
	{
		lblCountdownText.text = label;
	}

	/// <summary>
	/// Above ten seconds, 75.4 gives minutes 1 and seconds 15, shown as "1" and "15". Below ten
	/// seconds, 7.25 shows "07" in the minutes label and "250" milliseconds in the seconds label.
	/// </summary>
	public void SetTimeLeft(float timeLeft)
	{
		int totalSeconds = Mathf.FloorToInt(timeLeft);
		float fraction = timeLeft - (float)totalSeconds;
		int minutes = totalSeconds / 60;
		int seconds = totalSeconds % 60;
		bool isRushing = false;
		if (minutes == 0 && seconds < 10)
		{
			isRushing = true;
		}
		if (!isRushing)
		{
			timeDigitContainer.transform.localPosition = new Vector3(-15.5f, -85f, 0f);
			lblTimeLeftMiniutes.color = normalColor;
			lblTimeLeftSeconds.color = normalColor;
			lblColon.color = normalColor;
			lblTimeLeftMiniutes.text = string.Format("{0}", minutes);
			lblTimeLeftSeconds.text = string.Format("{0:00}", seconds);
		}
		else
		{
			timeDigitContainer.transform.localPosition = new Vector3(-15.5f, -85f, 0f);
			// The shared rushingColor field is changed in place: alpha 1 for the first label, then
			// 0.65 for the other two, and it keeps 0.65 afterward.
			rushingColor.a = 1f;
			lblTimeLeftMiniutes.color = rushingColor;
			rushingColor.a = 0.65f;
			lblTimeLeftSeconds.color = rushingColor;
			lblColon.color = rushingColor;
			lblTimeLeftMiniutes.text = string.Format("{0:00}", seconds);
			lblTimeLeftSeconds.text = string.Format("{0:000}", Mathf.FloorToInt(fraction * 1000f));
		}
	}
}
