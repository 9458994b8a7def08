/*
 * Drives a button's look and input state together. It swaps the background sprite between the
 * normal, disabled and highlight names, tints the optional label, and switches the NGUIButtonEvent
 * and collider on the same object on or off as a pair. DoCaching runs from Awake and again from
 * each public method, so a call that arrives before Awake still finds the cached components and
 * the label's starting color.
 */
using UnityEngine;

/// <summary>
/// Simplified Unified UI Button
/// </summary>
public class SPCUIButton : MonoBehaviour {

	/// <summary>
	/// Shared by all instances: white at 40% alpha, applied to the label while disabled; Enable and
	/// Refresh put back the color captured in mTextColor.
	/// </summary>
	private static Color DisabledTextColor = new Color(1f, 1f, 1f, 0.4f);

	private Transform mCachedTransform;

	private NGUIButtonEvent mCachedNGUIButtonEvent;
	/// <summary>
	/// Cached collider
	/// </summary>
	private Collider mCachedCollider;

	private Color mTextColor;

	/// <summary>
	/// Background
	/// </summary>
	public UISprite BackgroundSprite;
	public UILabel LabelText;
	public string NormalSpriteName;
	public string DisableSpriteName;
	public string HighlightSpriteName;

	/// <summary>
	/// Makes DoCaching run its body once only; capturing again after Disable would store the dimmed
	/// color as the normal label color.
	/// </summary>
	private bool mIsDoCaching = false;

	private void Awake() {
		DoCaching();
		BackgroundSprite.spriteName = NormalSpriteName;
	}

	private void DoCaching() {
		if (mIsDoCaching) {
			return;
		}
		if (LabelText != null) {
			mTextColor = LabelText.color;
		}
		mCachedTransform = transform;
		mCachedNGUIButtonEvent = gameObject.GetComponent<NGUIButtonEvent>();
		mCachedCollider = gameObject.GetComponent<Collider>();
		mIsDoCaching = true;
	}

    public void Enable()
    {
        DoCaching();
        if (LabelText != null)
        {
            LabelText.color = mTextColor;
        }
        BackgroundSprite.spriteName = NormalSpriteName;
        mCachedNGUIButtonEvent.enabled = true;
        mCachedCollider.enabled = true;
    }

	public void Disable() {
		DoCaching();
		if (LabelText != null) {
			LabelText.color = DisabledTextColor;
		}
		BackgroundSprite.spriteName = DisableSpriteName;
		mCachedNGUIButtonEvent.enabled = false;
		mCachedCollider.enabled = false;
	}

	public void Refresh() {
		DoCaching();
		if (LabelText != null) {
			LabelText.color = mTextColor;
		}
		BackgroundSprite.spriteName = NormalSpriteName;
	}

	/// <summary>
	/// Uses the collider's enabled flag as the button state, so it follows Enable and Disable; with
	/// no collider on the object it returns false.
	/// </summary>
	public bool IsEnable() {
		DoCaching();
		if (mCachedCollider == null) {
			return false;
		}
		return mCachedCollider.enabled;
	}

	public NGUIButtonEvent GetNGUIButtonEvent() {
		DoCaching();
		return mCachedNGUIButtonEvent;
	}

	/// <summary>
	/// Tests this component's enabled flag, which Disable leaves untouched; releasing always goes
	/// back to the normal sprite.
	/// </summary>
	public void OnPress(bool isPressed) {
		if (enabled) {
			BackgroundSprite.spriteName = isPressed ? HighlightSpriteName : NormalSpriteName;
		}
	}
}
