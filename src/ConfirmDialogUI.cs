/*
 * Runs a single modal confirmation dialog that persists across scenes and is reached through the
 * static Instance. Each Show overload picks a header text, activates the object and starts a
 * coroutine. That coroutine waits for any dialog already on screen, fills the message or price
 * panel and the button labels, stores the callback, narrows input to mask value 4 and fades the
 * panel in. It then polls until a click handler sets buttonPress, fades out, restores the saved
 * input mask and passes the answer to the callback. The click handlers and the coroutines
 * communicate only through the shared buttonPress, animating, showing, queuing and _confirmResult
 * fields, and the pending callback is held in a static field.
 */
using System;
using System.Collections;
using UnityEngine;

public class ConfirmDialogUI : BellaRoBaseMonoBehavior
{
	/// <summary>
	/// Chooses the header text in Show; Custom takes the caller's header only in the overloads that
	/// accept one.
	/// </summary>
	public enum ConfirmTemplate
	{
		Regular,
		Error,
		Warning,
		Redeem,
		Custom
	}

	/// <summary>
	/// Selects button labels in UpdateButtonAppearance; CUSTOM there shows both buttons but leaves
	/// their labels as they were.
	/// </summary>
	public enum ButtonOptions
	{
		YesNo,
		OkCancel,
		Ok,
		CUSTOM
	}

	/// <summary>
	/// Answer is true for the confirm button and false for cancel, and it is what the callback
	/// receives.
	/// </summary>
	public struct ConfirmDialogResult
	{
		public bool Answer;
	}

	/// <summary>
	/// Set by the first Awake; later copies destroy themselves, so every static helper below reads
	/// this one object.
	/// </summary>
	private static ConfirmDialogUI instance;

	public UIPanel panel;

	public Transform background;

	public GameObject regularObject;

	public UILabel regularMessage;

	public GameObject purchaseObject;

	public UILabel purchaseMessage;

	public UISprite currency;

	public UILabel price;

	public UILabel header;

	public NGUIButtonEvent confirmButton;

	public NGUIButtonEvent cancelButton;

	public UILabel confirmText;

	public UILabel cancelText;

	/// <summary>
	/// Public copy of the last answer, written by the click handlers at the same time as
	/// _confirmResult.
	/// </summary>
	[HideInInspector]
	public ConfirmDialogUI.ConfirmDialogResult Result = default(ConfirmDialogUI.ConfirmDialogResult);

	/// <summary>
	/// Points at whichever label the current dialog writes its text into: purchaseMessage when a
	/// price is shown, regularMessage otherwise.
	/// </summary>
	private UILabel message;

	/// <summary>
	/// Input mask that was in force before the dialog opened, restored after it fades out.
	/// </summary>
	private byte savedInputMask;

	/// <summary>
	/// Static, so only one callback is pending at a time; a queued dialog replaces it when it
	/// starts, and ManageCallback clears it before calling it.
	/// </summary>
	private static Action<ConfirmDialogUI.ConfirmDialogResult> confirmCallback;

	/// <summary>
	/// Set by either click handler; the show coroutine spins on it between the fade-in and the
	/// fade-out.
	/// </summary>
	private bool buttonPress;

	/// <summary>
	/// True from the moment a coroutine takes the dialog until just before its callback runs; later
	/// Show calls wait while it is set.
	/// </summary>
	private bool showing;

	/// <summary>
	/// True during the fade-in and fade-out, when clicks are ignored.
	/// </summary>
	private bool animating;

	/// <summary>
	/// Set by a waiting coroutine so the finishing one does not deactivate the GameObject;
	/// deactivating it would also stop the waiting coroutine, since coroutines run on this
	/// MonoBehaviour.
	/// </summary>
	private bool queuing;

	private SPCUIButton mConfirmButtonUI;

	private SPCUIButton mCancelButtonUI;

	/// <summary>
	/// Answer handed to the callback at the end of each show coroutine.
	/// </summary>
	private ConfirmDialogUI.ConfirmDialogResult _confirmResult = default(ConfirmDialogUI.ConfirmDialogResult);

	public static ConfirmDialogUI Instance
	{
		get
		{
			return ConfirmDialogUI.instance;
		}
	}

	/// <summary>
	/// Keeps the first instance, wires both buttons to the click handlers and caches their
	/// SPCUIButton components, which the sprite methods need; a second copy destroys itself before
	/// touching any of this.
	/// </summary>
	private void Awake()
	{
		if (ConfirmDialogUI.instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			Debug.Log("Duplicate ConfirmDialog instance");
			return;
		}
		confirmButton.OnClicked += Confirm_OnClicked;
		mConfirmButtonUI = confirmButton.GetComponent<SPCUIButton>();
		cancelButton.OnClicked += Cancel_OnClicked;
		mCancelButtonUI = cancelButton.GetComponent<SPCUIButton>();
		ConfirmDialogUI.instance = this;
		// Keeps the dialog alive across scene loads.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	/// <summary>
	/// Hides the dialog until a Show call turns it back on, and clears all flow flags.
	/// </summary>
	private void Start()
	{
		base.gameObject.SetActive(false);
		showing = false;
		animating = false;
		buttonPress = false;
		queuing = false;
	}

	/// <summary>
	/// Ignored while fading. Records a negative answer and raises buttonPress for the waiting
	/// coroutine; resetting the sprites here keeps custom button looks from carrying over to the
	/// next dialog. Input 4 is disabled here, and the coroutine later replaces the whole mask with
	/// the saved one.
	/// </summary>
	private void Cancel_OnClicked(NGUIButtonEvent obj)
	{
		if (animating)
		{
			return;
		}
		buttonPress = true;
		_confirmResult.Answer = false;
		Result = _confirmResult;
		SystemAudio.Instance.UICancel();
		ResetButtonAppearanceToDefault();
		InputWrapper.SetDisable(4);
	}

	/// <summary>
	/// Works like Cancel_OnClicked but stores a positive answer and plays the OK sound.
	/// </summary>
	private void Confirm_OnClicked(NGUIButtonEvent obj)
	{
		if (animating)
		{
			return;
		}
		buttonPress = true;
		_confirmResult.Answer = true;
		Result = _confirmResult;
		SystemAudio.Instance.UIOk();
		ResetButtonAppearanceToDefault();
		InputWrapper.SetDisable(4);
	}

	/// <summary>
	/// The static field is cleared before the call so that a callback which opens another dialog
	/// keeps the new callback. If the callback calls Show, the new coroutine runs to its first
	/// yield at once, because showing is already false, and stores its own callback, which the
	/// earlier null assignment cannot erase.
	/// </summary>
	private void ManageCallback(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (ConfirmDialogUI.confirmCallback != null)
		{
			Action<ConfirmDialogUI.ConfirmDialogResult> action = ConfirmDialogUI.confirmCallback;
			ConfirmDialogUI.confirmCallback = null;
			action(result);
		}
	}

	/// <summary>
	/// Shows a message with standard buttons. The Custom template is not handled here, so its
	/// header stays empty, and Error also plays a warning sound. The object is activated before
	/// StartCoroutine because coroutines cannot start on an inactive object.
	/// </summary>
	public Coroutine Show(string message, ConfirmDialogUI.ConfirmTemplate template, Action<ConfirmDialogUI.ConfirmDialogResult> callback = null, ConfirmDialogUI.ButtonOptions buttonOption = ConfirmDialogUI.ButtonOptions.YesNo)
	{
		base.gameObject.SetActive(true);
		string title = string.Empty;
		switch (template)
		{
		case ConfirmDialogUI.ConfirmTemplate.Regular:
			title = "CONFIRM?";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Error:
			title = "ERROR!";
			SystemAudio.Instance.FireWarning();
			break;
		case ConfirmDialogUI.ConfirmTemplate.Warning:
			title = "WARNING!";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Redeem:
			title = "REDEEM";
			break;
		}
		return StartCoroutine(StepWaitAndShow(title, message, false, 0, string.Empty, buttonOption, callback));
	}

	/// <summary>
	/// Works like the first overload but accepts a header for the Custom template; it runs the
	/// StepWaitAndShowCustom overload that takes button options, which follows the same steps as
	/// StepWaitAndShow.
	/// </summary>
	public Coroutine Show(string message, ConfirmDialogUI.ConfirmTemplate template, string customHeader, Action<ConfirmDialogUI.ConfirmDialogResult> callback, ConfirmDialogUI.ButtonOptions buttonOption = ConfirmDialogUI.ButtonOptions.YesNo)
	{
		base.gameObject.SetActive(true);
		string title = string.Empty;
		switch (template)
		{
		case ConfirmDialogUI.ConfirmTemplate.Regular:
			title = "CONFIRM?";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Error:
			title = "ERROR!";
			SystemAudio.Instance.FireWarning();
			break;
		case ConfirmDialogUI.ConfirmTemplate.Warning:
			title = "WARNING!";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Redeem:
			title = "REDEEM";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Custom:
			title = customHeader;
			break;
		}
		return StartCoroutine(StepWaitAndShowCustom(title, message, false, 0, string.Empty, buttonOption, callback));
	}

	/// <summary>
	/// Shows a dialog with caller-supplied button texts and sprite styles; an empty or null
	/// button02Text leaves only one centered button.
	/// </summary>
	public Coroutine Show(string message, string button01Text, bool bttn01NegSprite, string button02Text, bool bttn02NegSprite, ConfirmDialogUI.ConfirmTemplate template, string customHeader, Action<ConfirmDialogUI.ConfirmDialogResult> callback = null)
	{
		base.gameObject.SetActive(true);
		string title = string.Empty;
		switch (template)
		{
		case ConfirmDialogUI.ConfirmTemplate.Regular:
			title = "CONFIRM?";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Error:
			title = "ERROR!";
			SystemAudio.Instance.FireWarning();
			break;
		case ConfirmDialogUI.ConfirmTemplate.Warning:
			title = "WARNING!";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Redeem:
			title = "REDEEM";
			break;
		case ConfirmDialogUI.ConfirmTemplate.Custom:
			title = customHeader;
			break;
		}
		return StartCoroutine(StepWaitAndShowCustom(title, message, button01Text, bttn01NegSprite, button02Text, bttn02NegSprite, false, 0, string.Empty, callback));
	}

	/// <summary>
	/// Shows the price panel with Yes/No buttons; a priceUnit of 2 selects the gem sprite and any
	/// other value selects the gold sprite.
	/// </summary>
	public Coroutine ShowConfirmPayment(string title, string message, int price, byte priceUnit, Action<ConfirmDialogUI.ConfirmDialogResult> callback)
	{
		base.gameObject.SetActive(true);
		return StartCoroutine(StepWaitAndShow(title, message, true, price, (priceUnit != 2) ? "currency_gold" : "currency_gem", ConfirmDialogUI.ButtonOptions.YesNo, callback));
	}

	/// <summary>
	/// Coroutine behind each show call. It waits its turn and fills the dialog, then drives the
	/// fade-in, the wait for a click and the fade-out before restoring input and running the
	/// callback.
	/// </summary>
	private IEnumerator StepWaitAndShow(string title, string message, bool showPrice, int price, string currency, ConfirmDialogUI.ButtonOptions buttonOption, Action<ConfirmDialogUI.ConfirmDialogResult> callback)
	{
		// Polls each frame while another dialog is on screen; queuing tells that dialog not to
		// deactivate the object on its way out.
		while (showing)
		{
			queuing = true;
			yield return null;
		}
		queuing = false;
		showing = true;
		buttonPress = false;
		header.text = title;
		if (showPrice)
		{
			purchaseObject.SetActive(true);
			regularObject.SetActive(false);
			this.message = purchaseMessage;
			this.message.text = message;
			this.currency.alpha = 1f;
			this.currency.spriteName = currency;
			this.price.alpha = 1f;
			// The "#,#" format groups thousands, so 12500 reads as 12,500 in an English culture; a
			// price of 0 formats as an empty string.
			this.price.text = price.ToString("#,#");
		}
		else
		{
			purchaseObject.SetActive(false);
			regularObject.SetActive(true);
			this.message = regularMessage;
			this.message.text = message;
		}
		UpdateButtonAppearance(buttonOption);
		// Stored only now, after the wait, so a queued call does not overwrite the callback of the
		// dialog still showing.
		ConfirmDialogUI.confirmCallback = callback;
		// Saved before narrowing input so the exact prior mask can be restored after the dialog
		// closes.
		savedInputMask = InputWrapper.InputMask;
		InputWrapper.SetEnableOnly(4);
		animating = true;
		panel.alpha = 0f;
		background.localPosition = new Vector3(0f, -60f, 0f);
		// In the fade-in, lerp grows by four times the frame time, so the fade lasts about 0.25 s.
		// At 60 fps lerp goes 0.067, 0.133 and so on, reaching 1 after 15 frames while the
		// background rises from y -60 to 0.
		float lerp = 0f;
		while (lerp < 1f)
		{
			lerp += Time.deltaTime * 4f;
			panel.alpha = lerp;
			background.localPosition = new Vector3(0f, Mathf.Lerp(-60f, 0f, lerp), 0f);
			yield return null;
		}
		animating = false;
		// Clicks are accepted only from here on, because animating is now false.
		while (!buttonPress)
		{
			yield return null;
		}
		// The fade-out mirrors the fade-in, sliding the background back down to -60 over about
		// 0.25 s.
		animating = true;
		lerp = 0f;
		while (lerp < 1f)
		{
			lerp += Time.deltaTime * 4f;
			panel.alpha = 1f - lerp;
			background.localPosition = new Vector3(0f, Mathf.Lerp(0f, -60f, lerp), 0f);
			yield return null;
		}
		animating = true;
		// When another call is waiting, the object stays active so its coroutine keeps running.
		if (!queuing)
		{
			ConfirmDialogUI.instance.gameObject.SetActive(false);
		}
		InputWrapper.SetEnableOnly(ConfirmDialogUI.instance.savedInputMask);
		// showing is cleared before the callback so a callback that calls Show starts its dialog
		// at once instead of waiting.
		showing = false;
		ManageCallback(_confirmResult);
	}

	/// <summary>
	/// Same flow as StepWaitAndShow, except the buttons take caller texts and sprites through
	/// UpdateButtonAppearanceCustom.
	/// </summary>
	private IEnumerator StepWaitAndShowCustom(string title, string message, string button01Text, bool bttn01NegSprite, string button02Text, bool bttn02NegSprite, bool showPrice, int price, string currency, Action<ConfirmDialogUI.ConfirmDialogResult> callback)
	{
		while (showing)
		{
			queuing = true;
			yield return null;
		}
		queuing = false;
		showing = true;
		buttonPress = false;
		header.text = title;
		if (showPrice)
		{
			purchaseObject.SetActive(true);
			regularObject.SetActive(false);
			this.message = purchaseMessage;
			this.message.text = message;
			this.currency.alpha = 1f;
			this.currency.spriteName = currency;
			this.price.alpha = 1f;
			this.price.text = price.ToString("#,#");
		}
		else
		{
			purchaseObject.SetActive(false);
			regularObject.SetActive(true);
			this.message = regularMessage;
			this.message.text = message;
		}
		UpdateButtonAppearanceCustom(button01Text, bttn01NegSprite, button02Text, bttn02NegSprite);
		ConfirmDialogUI.confirmCallback = callback;
		savedInputMask = InputWrapper.InputMask;
		InputWrapper.SetEnableOnly(4);
		animating = true;
		panel.alpha = 0f;
		background.localPosition = new Vector3(0f, -60f, 0f);
		float lerp = 0f;
		while (lerp < 1f)
		{
			lerp += Time.deltaTime * 4f;
			panel.alpha = lerp;
			background.localPosition = new Vector3(0f, Mathf.Lerp(-60f, 0f, lerp), 0f);
			yield return null;
		}
		animating = false;
		while (!buttonPress)
		{
			yield return null;
		}
		animating = true;
		lerp = 0f;
		while (lerp < 1f)
		{
			lerp += Time.deltaTime * 4f;
			panel.alpha = 1f - lerp;
			background.localPosition = new Vector3(0f, Mathf.Lerp(0f, -60f, lerp), 0f);
			yield return null;
		}
		animating = true;
		if (!queuing)
		{
			ConfirmDialogUI.instance.gameObject.SetActive(false);
		}
		InputWrapper.SetEnableOnly(ConfirmDialogUI.instance.savedInputMask);
		showing = false;
		ManageCallback(_confirmResult);
	}

	/// <summary>
	/// Follows the same steps as StepWaitAndShow, with the standard button labels.
	/// </summary>
	private IEnumerator StepWaitAndShowCustom(string title, string message, bool showPrice, int price, string currency, ConfirmDialogUI.ButtonOptions buttonOption, Action<ConfirmDialogUI.ConfirmDialogResult> callback)
	{
		while (showing)
		{
			queuing = true;
			yield return null;
		}
		queuing = false;
		showing = true;
		buttonPress = false;
		header.text = title;
		if (showPrice)
		{
			purchaseObject.SetActive(true);
			regularObject.SetActive(false);
			this.message = purchaseMessage;
			this.message.text = message;
			this.currency.alpha = 1f;
			this.currency.spriteName = currency;
			this.price.alpha = 1f;
			this.price.text = price.ToString("#,#");
		}
		else
		{
			purchaseObject.SetActive(false);
			regularObject.SetActive(true);
			this.message = regularMessage;
			this.message.text = message;
		}
		UpdateButtonAppearance(buttonOption);
		ConfirmDialogUI.confirmCallback = callback;
		savedInputMask = InputWrapper.InputMask;
		InputWrapper.SetEnableOnly(4);
		animating = true;
		panel.alpha = 0f;
		background.localPosition = new Vector3(0f, -60f, 0f);
		float lerp = 0f;
		while (lerp < 1f)
		{
			lerp += Time.deltaTime * 4f;
			panel.alpha = lerp;
			background.localPosition = new Vector3(0f, Mathf.Lerp(-60f, 0f, lerp), 0f);
			yield return null;
		}
		animating = false;
		while (!buttonPress)
		{
			yield return null;
		}
		animating = true;
		lerp = 0f;
		while (lerp < 1f)
		{
			lerp += Time.deltaTime * 4f;
			panel.alpha = 1f - lerp;
			background.localPosition = new Vector3(0f, Mathf.Lerp(0f, -60f, lerp), 0f);
			yield return null;
		}
		animating = true;
		if (!queuing)
		{
			ConfirmDialogUI.instance.gameObject.SetActive(false);
		}
		InputWrapper.SetEnableOnly(ConfirmDialogUI.instance.savedInputMask);
		showing = false;
		ManageCallback(_confirmResult);
	}

	/// <summary>
	/// Resets both sprites to neutral, then lays out the buttons. Ok centers a single confirm
	/// button at x 0; every other option shows both buttons, confirm at x -150 and cancel at x 150,
	/// both at y -135.
	/// </summary>
	private void UpdateButtonAppearance(ConfirmDialogUI.ButtonOptions buttonOption)
	{
		ResetButtonAppearanceToDefault();
		ConfirmDialogUI.instance.confirmButton.gameObject.SetActive(true);
		if (buttonOption == ConfirmDialogUI.ButtonOptions.Ok)
		{
			ConfirmDialogUI.instance.cancelButton.gameObject.SetActive(false);
			ConfirmDialogUI.instance.confirmButton.transform.localPosition = new Vector3(0f, -135f, -2f);
			ConfirmDialogUI.instance.confirmText.text = "OK";
		}
		else
		{
			ConfirmDialogUI.instance.cancelButton.gameObject.SetActive(true);
			ConfirmDialogUI.instance.confirmButton.transform.localPosition = new Vector3(-150f, -135f, -2f);
			ConfirmDialogUI.instance.cancelButton.transform.localPosition = new Vector3(150f, -135f, -2f);
			switch (buttonOption)
			{
			case ConfirmDialogUI.ButtonOptions.YesNo:
				ConfirmDialogUI.instance.confirmText.text = "YES";
				ConfirmDialogUI.instance.cancelText.text = "NO";
				break;
			case ConfirmDialogUI.ButtonOptions.OkCancel:
				ConfirmDialogUI.instance.confirmText.text = "OK";
				ConfirmDialogUI.instance.cancelText.text = "CANCEL";
				break;
			}
		}
	}

	/// <summary>
	/// Unlike UpdateButtonAppearance, this does not reset sprites first. It sets each visible
	/// button's normal and highlight sprite from its flag, where true gives the neg pair and false
	/// the neutral pair.
	/// </summary>
	private void UpdateButtonAppearanceCustom(string button01Text, bool bttn01NegSprite, string button02Text, bool bttn02NegSprite)
	{
		ConfirmDialogUI.instance.confirmButton.gameObject.SetActive(true);
		// No second text means a single centered confirm button; the hidden cancel button's
		// sprites are left untouched.
		if (string.IsNullOrEmpty(button02Text))
		{
			ConfirmDialogUI.instance.cancelButton.gameObject.SetActive(false);
			ConfirmDialogUI.instance.confirmButton.transform.localPosition = new Vector3(0f, -135f, -2f);
			ConfirmDialogUI.instance.confirmText.text = button01Text;
			if (bttn01NegSprite)
			{
				mConfirmButtonUI.NormalSpriteName = "button_neg_background_normal";
				mConfirmButtonUI.HighlightSpriteName = "button_neg_background_highlight";
				mConfirmButtonUI.Refresh();
			}
			else
			{
				mConfirmButtonUI.NormalSpriteName = "button_neutral_background_normal";
				mConfirmButtonUI.HighlightSpriteName = "button_neutral_background_highlight";
				mConfirmButtonUI.Refresh();
			}
		}
		else
		{
			ConfirmDialogUI.instance.cancelButton.gameObject.SetActive(true);
			ConfirmDialogUI.instance.confirmButton.transform.localPosition = new Vector3(-150f, -135f, -2f);
			ConfirmDialogUI.instance.cancelButton.transform.localPosition = new Vector3(150f, -135f, -2f);
			ConfirmDialogUI.instance.confirmText.text = button01Text;
			if (bttn01NegSprite)
			{
				mConfirmButtonUI.NormalSpriteName = "button_neg_background_normal";
				mConfirmButtonUI.HighlightSpriteName = "button_neg_background_highlight";
				mConfirmButtonUI.Refresh();
			}
			else
			{
				mConfirmButtonUI.NormalSpriteName = "button_neutral_background_normal";
				mConfirmButtonUI.HighlightSpriteName = "button_neutral_background_highlight";
				mConfirmButtonUI.Refresh();
			}
			ConfirmDialogUI.instance.cancelText.text = button02Text;
			if (bttn02NegSprite)
			{
				mCancelButtonUI.NormalSpriteName = "button_neg_background_normal";
				mCancelButtonUI.HighlightSpriteName = "button_neg_background_highlight";
				mCancelButtonUI.Refresh();
			}
			else
			{
				mCancelButtonUI.NormalSpriteName = "button_neutral_background_normal";
				mCancelButtonUI.HighlightSpriteName = "button_neutral_background_highlight";
				mCancelButtonUI.Refresh();
			}
		}
	}

	/// <summary>
	/// Puts both buttons back on the neutral sprite pair; the click handlers call it so custom
	/// looks end with their dialog.
	/// </summary>
	public void ResetButtonAppearanceToDefault()
	{
		mConfirmButtonUI.NormalSpriteName = "button_neutral_background_normal";
		mConfirmButtonUI.HighlightSpriteName = "button_neutral_background_highlight";
		mConfirmButtonUI.Refresh();
		mCancelButtonUI.NormalSpriteName = "button_neutral_background_normal";
		mCancelButtonUI.HighlightSpriteName = "button_neutral_background_highlight";
		mCancelButtonUI.Refresh();
	}

	/// <summary>
	/// The static helpers read the single instance, so Awake must have run first.
	/// </summary>
	public static bool IsShowing()
	{
		return ConfirmDialogUI.instance.showing;
	}

	public static NGUIButtonEvent GetConfirmButton()
	{
		return ConfirmDialogUI.instance.confirmButton;
	}

	public static NGUIButtonEvent GetCancelButton()
	{
		return ConfirmDialogUI.instance.cancelButton;
	}
}
