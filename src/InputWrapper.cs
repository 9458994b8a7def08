using UnityEngine;

using BellaRo;

/// <summary>
/// Input gated by layers. InputMask holds one bit per enabled layer (Settings.INPUT_LAYER_*), and
/// a control on a layer takes input only while one of its bits is set, so layer 0 never does. The
/// mouse reads also pass the main-input gate and, while one is set, the limited clickable area.
/// Touches come from the touch screen, or else from the mouse: button 0 held is one touch.
/// </summary>
public static class InputWrapper
{
	public const byte INPUT_LAYER_ALL = Settings.INPUT_LAYER_ALL;
	public const byte INPUT_LAYER_MAIN = Settings.INPUT_LAYER_DEFAULT;
	public const byte INPUT_LAYER_BATTLE = Settings.INPUT_LAYER_DEFAULT;
	// Menu pages listen on the default layer (ModuleInstallingUIPage.ReceiveInputLayer = 1), and the
	// arena dialog on the dialog layer, as ConfirmDialogUI does.
	public const byte INPUT_LAYER_MENU = Settings.INPUT_LAYER_DEFAULT;
	public const byte INPUT_LAYER_ARENA = Settings.INPUT_LAYER_DIALOG;

	public const byte INPUT_BLOCK_ALL = Settings.INPUT_LAYER_ALL;
	// Every layer but the default one, which DialogUI reads.
	public const byte INPUT_BLOCK_DIALOG = Settings.INPUT_LAYER_ALL & ~Settings.INPUT_LAYER_DEFAULT;
	public const byte INPUT_BLOCK_HUD = Settings.INPUT_LAYER_DEFAULT;

	/// <summary>
	/// A press held longer than this counts as holding rather than a tap.
	/// </summary>
	private const float HOLD_TIME = 0.2f;

	private static byte mInputMask = Settings.INPUT_LAYER_ALL;
	private static bool mIsMainInputEnabled = true;
	private static bool mIsAreaLimited;
	private static Vector2 mAreaMin;
	private static Vector2 mAreaMax;

	private static Sampler mSampler;
	private static int mSampledFrame = -1;
	private static int mTouchCount;
	private static int mLastTouchCount;
	private static Vector2 mTouchA;
	private static Vector2 mLastTouchA;
	private static Vector2 mTouchB;
	private static Vector2 mLastTouchB;
	private static float mPressTime;

	public static bool IsVibrateEnabled { get; set; }

	public static bool IsClickOnUi { get; private set; }

	public static byte InputMask
	{
		get { return mInputMask; }
	}

	public static void SetEnable(byte bits)
	{
		mInputMask |= bits;
	}

	public static void SetDisable(byte bits)
	{
		mInputMask &= (byte)~bits;
	}

	public static void SetEnableOnly(byte bits)
	{
		mInputMask = bits;
	}

	public static bool IsEnable(byte layer)
	{
		return (mInputMask & layer) != 0;
	}

	public static void EnableMainInputWarpper()
	{
		mIsMainInputEnabled = true;
	}

	public static void DisableMainInputWarpper()
	{
		mIsMainInputEnabled = false;
	}

	/// <summary>
	/// Presses outside the rectangle (screen pixels, from its bottom-left corner) are ignored until
	/// UnsetLimitedClickableArea.
	/// </summary>
	public static void SetLimitedClickableArea(Vector2 bottomLeft, float width, float height)
	{
		mIsAreaLimited = true;
		mAreaMin = bottomLeft;
		mAreaMax = new Vector2(bottomLeft.x + width, bottomLeft.y + height);
	}

	public static void UnsetLimitedClickableArea()
	{
		mIsAreaLimited = false;
	}

	public static bool GetMouseButtonDown(int button, byte layer = INPUT_LAYER_ALL)
	{
		return IsMouseInputAllowed(layer) && Input.GetMouseButtonDown(button);
	}

	public static bool GetMouseButtonUp(int button, byte layer = INPUT_LAYER_ALL)
	{
		return IsMouseInputAllowed(layer) && Input.GetMouseButtonUp(button);
	}

	public static bool GetMouseButton(int button, byte layer = INPUT_LAYER_ALL)
	{
		return IsMouseInputAllowed(layer) && Input.GetMouseButton(button);
	}

	public static bool GetKeyDown(KeyCode key)
	{
		return Input.GetKeyDown(key);
	}

	/// <summary>
	/// The phone's back button, which is Escape on other platforms.
	/// </summary>
	public static bool IsWP8BackButtonPress(byte layer)
	{
		return IsEnable(layer) && Input.GetKeyDown(KeyCode.Escape);
	}

	/// <summary>
	/// The first touch's position, or the mouse's when nothing touches the screen.
	/// </summary>
	public static Vector3 MousePosition
	{
		get { return Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition; }
	}

	public static bool IsMouse0Holding()
	{
		Sample();
		return mTouchCount > 0 && Time.time - mPressTime > HOLD_TIME;
	}

	/// <summary>
	/// A HUD element reports its press and release, so the press is not also taken as world input.
	/// </summary>
	public static void UITouch(bool pressed)
	{
		IsClickOnUi = pressed;
	}

	public static int TouchCount
	{
		get { Sample(); return mTouchCount; }
	}

	public static int LastTouchCount
	{
		get { Sample(); return mLastTouchCount; }
	}

	public static Vector2 TouchA
	{
		get { Sample(); return mTouchA; }
	}

	public static Vector2 LastTouchA
	{
		get { Sample(); return mLastTouchA; }
	}

	public static Vector2 TouchADelta
	{
		get { Sample(); return mLastTouchCount > 0 ? mTouchA - mLastTouchA : Vector2.zero; }
	}

	public static Vector2 TouchB
	{
		get { Sample(); return mTouchB; }
	}

	public static Vector2 LastTouchB
	{
		get { Sample(); return mLastTouchB; }
	}

	public static Vector2 TouchBDelta
	{
		get { Sample(); return mLastTouchCount > 1 && mTouchCount > 1 ? mTouchB - mLastTouchB : Vector2.zero; }
	}

	public static void WP8PhoneVibrate(float seconds)
	{
		if (IsVibrateEnabled)
		{
			WP8StaticInterop.PhoneVibrate(seconds);
		}
	}

	public static void WP8PhoneStopVibrate()
	{
		if (IsVibrateEnabled)
		{
			WP8StaticInterop.PhoneStopVibrate();
		}
	}

	private static bool IsMouseInputAllowed(byte layer)
	{
		if (!mIsMainInputEnabled || !IsEnable(layer))
		{
			return false;
		}
		if (!mIsAreaLimited)
		{
			return true;
		}
		Vector3 p = Input.mousePosition;
		return p.x >= mAreaMin.x && p.x <= mAreaMax.x && p.y >= mAreaMin.y && p.y <= mAreaMax.y;
	}

	/// <summary>
	/// Reads the touch once per frame, keeping the previous frame's values as the last ones. The
	/// first read makes a hidden object that samples every frame from then on, so no press or
	/// release is missed in frames where nothing reads.
	/// </summary>
	private static void Sample()
	{
		if (mSampler == null)
		{
			GameObject samplerObject = new GameObject("InputWrapperSampler");
			Object.DontDestroyOnLoad(samplerObject);
			mSampler = samplerObject.AddComponent<Sampler>();
		}
		if (mSampledFrame == Time.frameCount)
		{
			return;
		}
		mSampledFrame = Time.frameCount;
		mLastTouchCount = mTouchCount;
		mLastTouchA = mTouchA;
		mLastTouchB = mTouchB;
		if (Input.touchCount > 0)
		{
			mTouchCount = Input.touchCount;
			mTouchA = Input.GetTouch(0).position;
			mTouchB = mTouchCount > 1 ? Input.GetTouch(1).position : Vector2.zero;
		}
		else
		{
			mTouchCount = Input.GetMouseButton(0) ? 1 : 0;
			mTouchA = Input.mousePosition;
			mTouchB = Vector2.zero;
		}
		if (mTouchCount > 0 && mLastTouchCount == 0)
		{
			mPressTime = Time.time;
		}
	}

	private class Sampler : MonoBehaviour
	{
		private void Update()
		{
			Sample();
		}
	}
}
