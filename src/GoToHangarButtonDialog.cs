/*
 * Displays a modal prompt as a coroutine that fades and slides in, waits for OK, fades out and
 * then restores the previous input mask. Start runs it once automatically.
 */
using System.Collections;
using UnityEngine;

public class GoToHangarButtonDialog : MonoBehaviour
{
	public NGUIButtonEvent BttnOk;

	public UIPanel panel;

	public Transform background;

	private bool buttonPress;

	public GoToHangarButtonDialog()
	{
	}

	private void Awake()
	{
		BttnOk.OnClicked += (NGUIButtonEvent obj) => {
			SystemAudio.Instance.UIOk();
			buttonPress = true;
		};
	}

	public IEnumerator Show()
	{
		buttonPress = false;
		// The caller's mask is saved and restored at the end, while only mask 4 is enabled during
		// the dialog.
		byte inputMask = InputWrapper.InputMask;
		InputWrapper.SetEnableOnly(4);
		panel.alpha = 0f;
		background.localPosition = new Vector3(0f, -60f, 0f);
		float progress = 0f;
		while (progress < 1f)
		{
			// Each fade lasts about half a second, with the background rising 60 units while alpha
			// goes from 0 to 1.
			progress += Time.deltaTime * 2f;
			panel.alpha = progress;
			background.localPosition = new Vector3(0f, Mathf.Lerp(-60f, 0f, progress), 0f);
			yield return null;
		}
		while (!buttonPress)
		{
			// Keeps the button on the current input mask each frame so that it stays clickable
			// while other input is restricted.
			BttnOk.InputLayer = InputWrapper.InputMask;
			yield return null;
		}
		progress = 0f;
		while (progress < 1f)
		{
			progress += Time.deltaTime * 2f;
			panel.alpha = 1f - progress;
			background.localPosition = new Vector3(0f, Mathf.Lerp(0f, -60f, progress), 0f);
			yield return null;
		}
		InputWrapper.SetEnableOnly(inputMask);
	}

	private void Start()
	{
		base.StartCoroutine(Show());
	}
}
