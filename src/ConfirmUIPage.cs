/*
 * Shows a confirmation page inside the in-game menu and calls one of two caller-supplied actions.
 * OnOpen stores the message and both actions from its argument. Each button, and the back button
 * press, allows back navigation, leaves the page through the menu controller, clears both actions
 * and then runs the one it kept.
 */
using System;
using UnityEngine;

public class ConfirmUIPage : UIPage
{
	public enum ConfirmOption
	{
		YES_NO,
		JUST_OK
	}

	public class ConfirmUIPageArgument : UIPageArgument
	{
		public string Message;

		public Action ConfirmCallback;

		public Action CancelCallback;
	}

	public NGUIButtonEvent BttnConfirm;

	public NGUIButtonEvent BttnCancel;

	public UILabel LblMessage;

	private Action mConfirmCallback;

	private Action mCancelCallback;

	private string mMesssage;

	private void Awake()
	{
		mPageType = UIPage.MenuPageType.Confirmation;
		BttnConfirm.OnClicked += BttnConfirm_OnClicked;
		BttnCancel.OnClicked += BttnCancel_OnClicked;
		mConfirmCallback = null;
		mCancelCallback = null;
	}

	/// <summary>
	/// Clearing both actions before invoking means each open fires at most one of them, even if the
	/// page is clicked again.
	/// </summary>
	private void BttnConfirm_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		IsAllowBack = true;
		InGameMenuController.Current.Back(null);
		Action action = mConfirmCallback;
		mConfirmCallback = null;
		mCancelCallback = null;
		if (action != null)
		{
			action();
		}
	}

	private void BttnCancel_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UICancel();
		IsAllowBack = true;
		InGameMenuController.Current.Back(null);
		Action action = mCancelCallback;
		mConfirmCallback = null;
		mCancelCallback = null;
		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// Expects a ConfirmUIPageArgument; any other argument makes the as cast yield null, and the
	/// next line throws. Back navigation stays blocked until a button is pressed.
	/// </summary>
	public override void OnOpen(UIPageArgument arg)
	{
		base.OnOpen(arg);
		IsAllowBack = false;
		ConfirmUIPageArgument confirmUIPageArgument = arg as ConfirmUIPageArgument;
		mConfirmCallback = confirmUIPageArgument.ConfirmCallback;
		mCancelCallback = confirmUIPageArgument.CancelCallback;
		mMesssage = confirmUIPageArgument.Message;
		LblMessage.text = mMesssage;
	}

	public override void OnClose()
	{
		base.OnClose();
	}

	/// <summary>
	/// A back button press with argument 1 is treated as Cancel.
	/// </summary>
	public override void FrameUpdate(float deltaTime)
	{
		base.FrameUpdate(deltaTime);
		if (InputWrapper.IsWP8BackButtonPress(1))
		{
			BttnCancel_OnClicked(BttnCancel);
		}
	}
}
