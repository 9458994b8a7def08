/*
 * Drives the star map's overlay: it turns taps on beacons into a confirm-travel dialog, slides the
 * return-to-player and return-to-hangar buttons in and out, shows the explored percentage and
 * places text labels over navigator markers. Each frame FrameUpdate pairs a press with a release
 * on the same beacon and hands it to HandleUserClickOnBeacon, which starts the dialog coroutine.
 * The Accept or Cancel button hides the dialog and passes true or false to the stored callback,
 * which either warps the ship through Battle or clears the travel target. DeferLateUpdate watches
 * the token-to-camera distance to toggle the return button, and SyncNavigatorControllerLabels
 * starts a per-frame coroutine that repositions labels. After Close, Open must run before the
 * dialog can appear again, since Close sets a flag that blocks ShowTravelDialog until Open clears
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BellaRo;
using BellaRo.Utilities;

public class StarMapUI : BellaRoBaseMonoBehavior
{
	const int STATE_IDLE = 0;
	const int STATE_CONFIRM_MOVING = 1;
	const int STATE_MOVING = 2;

	/// <summary>
	/// Singleton reference set by the first Awake; any later instance destroys its own GameObject.
	/// </summary>
	public static StarMapUI Current;
	public StarMapController StarMapController;

	public CoordinateUI coordinateUI;
	public NavigationPanelUI NavigationPanel;

	public GameObject BttnTravelAccept;
	public GameObject BttnTravelCancel;
	public GameObject TravelDialog;
	public UISprite TravelDialogFocus;

	public Camera UiCamera;

	public UIRoot UIRoot;

	public bool IsDisableOnFirstAwake;

	public UIAnchorOffsetTweener BottomDock;
	public UIAnchorOffsetTweener BottomLeftDock;

	public NGUIButtonEvent BttnReturnToPlayer;

	public NGUIButtonEvent BttnReturnToLastHangar;

	public UIWidget NavigatorLabelsContainer;
	public GameObject NavigatorLabelOriginal;

	public UISprite BlackOverlay;

	public UILabel ExploreLabel;

	/// <summary>
	/// Layer passed to InputWrapper for pointer reads until progress overrides it in
	/// QuickFix_InputLayer; defaults to 1.
	/// </summary>
	byte mInputLayer = 1;

	bool mIsShowingTravelDialog;
	System.Action<bool> mTravelDialogCallback;
	/// <summary>
	/// Set by HideTravelDialog and consumed by the next FrameUpdate, which then skips all pointer
	/// handling for that one frame, so nothing in that frame is read as a beacon tap.
	/// </summary>
	bool mCancelTravelDialogThisFrame;

	Transform mTravelingDialogPanel;
	
	/// <summary>
	/// Screen-space rectangle of the dialog panel, measured each time the dialog is shown; a press
	/// outside it closes the dialog.
	/// </summary>
	Bounds mTravelingDialogBounds;

	/// <summary>
	/// Squared distance seen on the last DeferLateUpdate; starts at -1 so the first comparison
	/// always differs, since a squared length is never negative.
	/// </summary>
	float mLastDistanceBetweenPlayerTokenAndCamera;

	/// <summary>
	/// Beacon the dialog offers to travel to; Beacon.Empty when there is none, and reset to it on
	/// cancel.
	/// </summary>
	Beacon mTravelTargetBeacon;

	int mState;

	/// <summary>
	/// Beacon under the pointer at the last press, or null when the press hit no beacon; a release
	/// only counts as a tap when it lands on this same beacon.
	/// </summary>
	Beacon? mUserMouseButtonDownOnBeacon;

	/// <summary>
	/// True until the dialog is first activated; that first time the show coroutine waits one frame
	/// before reading the focus sprite's parent position.
	/// </summary>
	bool dialogFocusFirstActive =true;

	public bool IsShowTravelingDialog
	{
		get { return mIsShowingTravelDialog; }
	}

	/// <summary>
	/// The set input layer. Once overall progress reaches 2.4 it is layer 1 instead, so
	/// SetInputLayer stops having any effect from then on.
	/// </summary>
	byte QuickFix_InputLayer()
	{
		if (Game.Current != null && Game.Current.CurrentPlayerProfile.OverallProgress >= 2.4f)
		{
			return 1;
		}
		return mInputLayer;
	}

	/// <summary>
	/// Reads a press on QuickFix_InputLayer.
	/// </summary>
	bool QuickFix_GetMouseButtonDown()
	{
		return InputWrapper.GetMouseButtonDown(0, QuickFix_InputLayer());
	}

	/// <summary>
	/// Reads a release on the same layer as QuickFix_GetMouseButtonDown.
	/// </summary>
	bool QuickFix_GetMouseButtonUp()
	{
		return InputWrapper.GetMouseButtonUp(0, QuickFix_InputLayer());
	}

	/// <summary>
	/// Wires the button events once and resets the travel state. A duplicate destroys its own
	/// GameObject and returns before subscribing, so events are bound only on the surviving
	/// instance. Deactivating on first awake does not stop the rest of this method from running.
	/// </summary>
	void Awake()
	{
		// Singleton
		if (Current != null)
		{
			UnityEngine.Object.Destroy(gameObject);
			Debug.Log("Duplicate StarMapUI");
			return;
		}
		else
			Current = this;

		if (IsDisableOnFirstAwake)
			gameObject.SetActive(false);

		// Tranveling
		mTravelingDialogPanel = TravelDialog.transform.FindChild("Dialog");

		BttnTravelAccept.GetComponent<NGUIButtonEvent>().OnClicked += BttnTravelAccept_OnClicked;
		BttnTravelCancel.GetComponent<NGUIButtonEvent>().OnClicked += BttnTravelCancel_OnClicked;

		mIsShowingTravelDialog = false;
		NavigationPanel.BttnBack.OnClicked += NavigationPanelBttnBack_OnClicked;

		BttnReturnToPlayer.OnClicked += BttnReturnToPlayer_OnClicked;
		BttnReturnToLastHangar.OnClicked += BttnReturnToLastHangar_OnClicked;

		mLastDistanceBetweenPlayerTokenAndCamera = -1.0f;

		mTravelTargetBeacon = Beacon.Empty;

		mState = STATE_IDLE;
	}

	/// <summary>
	/// Resets to idle, re-allows the travel dialog and refreshes the hangar button and the
	/// exploration label. The hangar button is hidden when the player already stands on a hangar or
	/// no hangar has been recorded; otherwise it starts at (-60, 60), the same spot the hide
	/// animation moves it to.
	/// </summary>
	public void Open()
	{
		mState = STATE_IDLE;

		if (Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType () == BellaRo.Prefabs.PlanetPrefabHeader.PlanetType.HANGAR) {
			BttnReturnToLastHangar.gameObject.SetActive(false);
		}
		else if (Beacon.IsEmpty (Game.Current.CurrentPlayerProfile.LastHangarBeacon))
		{
			BttnReturnToLastHangar.gameObject.SetActive(false);
		}
		else {
			BttnReturnToLastHangar.gameObject.SetActive(true);
			BttnReturnToLastHangar.gameObject.transform.localPosition = new Vector3(-60, 60, 0);
		}

		/// Update Galaxy Explored
		float exploredInt = System.Convert.ToSingle(GalaxyController.Current.Galaxy.TotalVisited());
		float totalCountInt = System.Convert.ToSingle(GalaxyController.Current.Galaxy.GetTotalBeaconCount());

		float percent = (exploredInt / totalCountInt) * 100;
		ExploreLabel.text = "Exploration  " + percent.ToString("0.00") + "%";

		mIsClosing = false;

	}

	public void SetInputLayer(byte layer)
	{
		mInputLayer = layer;
	}

	private void BttnMenu_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
	}

	/// <summary>
	/// Takes exactly one of three branches per frame: skip once after the dialog was hidden, handle
	/// presses while the dialog is up, or match press and release on beacons and navigators while
	/// it is not.
	/// </summary>
	public override void FrameUpdate(float deltaTime)
	{
		base.FrameUpdate(deltaTime);

		// update coordinate game

		Vector2 screenPositionCenter = (Vector2)(this.StarMapController.ControlledCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2)) / 0.03f);
		// The world point at the screen center divided by 0.03 gives map coordinates, the inverse
		// of the 0.03 factor used when moving the camera to a beacon; world (3, 6) reads as (100,
		// 200).
		this.coordinateUI.UpdateCoordinatePosition((int)screenPositionCenter.x, (int)screenPositionCenter.y);

		// Processing travellingly
		if (this.mCancelTravelDialogThisFrame) {
			this.mCancelTravelDialogThisFrame = false;
		}
		// For Galaxy
		else if (mIsShowingTravelDialog)
		{
			// The dialog flag turns true before the panel is activated, after the 0.3 s camera
			// move, so during that gap presses are ignored here.
			if (TravelDialog.activeSelf)
			{

				// The back button on input layer 4 cancels exactly like the Cancel button and ends
				// this frame's handling.
				if (InputWrapper.IsWP8BackButtonPress(4)) {
					BttnTravelCancel_OnClicked(BttnTravelCancel.GetComponent<NGUIButtonEvent>());
					return;
				}

				if (QuickFix_GetMouseButtonDown())
				{
					// A press outside the dialog closes it; if that press hit a beacon it is
					// recorded, so a later release on the same beacon opens that beacon's dialog.
					if (!mTravelingDialogBounds.Contains(InputWrapper.MousePosition))
					{
						this.HideTravelDialog();

						Beacon b;
						if (this.StarMapController.GetBeaconFromMousePosition(InputWrapper.MousePosition, out b)) {
							mUserMouseButtonDownOnBeacon = b;
						}
					}
				}
			}
		}
		else
		{
			// First frame of mouse down --> there may be a navigator controller here
			// Because Click on Navigator also equals to click on Beacon
			if (QuickFix_GetMouseButtonDown())
			{
				Beacon b;
				// A press on empty space clears the record, so a later release over a beacon is
				// not taken as a tap.
				if (this.StarMapController.GetBeaconFromMousePosition(InputWrapper.MousePosition, out b))
				{
					mUserMouseButtonDownOnBeacon = b;
				}
				else
				{
					mUserMouseButtonDownOnBeacon = null;
				}
			}

			// This block runs on release, so the beacon recorded at press time is compared with
			// the beacon under the pointer when the button is let go.
			if (QuickFix_GetMouseButtonUp())
			{
				
				// Releases over NGUI widgets belong to the UI and are ignored here.
				if (UICamera.isOverUI) {
					return;
				}


				if (!mIsShowingTravelDialog)
				{
					// Pinning
					NavigatorController navigatorController = this.StarMapController.GetNavigatorControllerFromMousePosition(InputWrapper.MousePosition);
					// An unpinned navigator under the pointer takes priority over any beacon
					// beneath it: the camera glides to its target over 1 s and no dialog opens.
					if (navigatorController != null && !navigatorController.IsPinned())
					{
						SystemAudio.Instance.UIOk();

						Beacon targetBeacon = navigatorController.TargetBeacon;
						GalaxyController.Current.MoveCameraToTarget(
							new Vector2 (targetBeacon.x, targetBeacon.y) * 0.03f, 
							1.0f
						);
						return;
					}
				}


				Beacon b;
				// There is a beacon was pressed
				if (this.StarMapController.GetBeaconFromMousePosition(InputWrapper.MousePosition, out b))
				{
					// this IF and the mechanism of set value to mUserMouseButtonDownOnBeacon make sure that
					// player will not view travelling dialog by accident by dragging some beacon onto another beacon
					if (mUserMouseButtonDownOnBeacon.HasValue && b == mUserMouseButtonDownOnBeacon.Value)
					{
						HandleUserClickOnBeacon(b);
					}
				}
			}
		}


	}

	/// <summary>
	/// Acts on the beacon under the pointer at once, without the press-release matching, and does
	/// nothing when no beacon is there.
	/// </summary>
	public void __QUICK_FIX_FRAME_UPDATE_RACE__FORCE_CLICK_ON_BEACON__()
	{
		Beacon b;
		if (this.StarMapController.GetBeaconFromMousePosition(InputWrapper.MousePosition, out b))
		{
			HandleUserClickOnBeacon (b);
		}
	}

	/// <summary>
	/// Returns whether the player token can move to the beacon and plays the ok or disabled sound.
	/// A reachable beacon restarts the dialog only if it differs from the current target or the
	/// dialog is hidden, so tapping the target again while its dialog is up changes nothing.
	/// </summary>
	bool HandleUserClickOnBeacon(Beacon beacon)
	{
		bool result = this.StarMapController.PlayerToken.CanMoveToBeacon (beacon);

		// Hide or display traveling dialog if the player clicked on a beacon
		if (result)
		{
			SystemAudio.Instance.UIOk();
			if (beacon != mTravelTargetBeacon || !mIsShowingTravelDialog)
			{
				mTravelTargetBeacon = beacon;

				this.ShowTravelDialog(TravelDialogCallback);
			}
		} 
		else 
		{
			SystemAudio.Instance.UIDisabled();
		}

		return result;
	}

	/// <summary>
	/// Toggles the return-to-player button only when the squared flat distance changes: below 49,
	/// that is 7 world units, it hides, otherwise it shows; an offset of (5, 5) gives 50 and shows
	/// it. Z is zeroed so camera depth does not count.
	/// </summary>
	public override void DeferLateUpdate(float deltaTime)
	{
		base.DeferLateUpdate(deltaTime);

		Vector3 position = this.StarMapController.PlayerToken.transform.position - this.StarMapController.ControlledCamera.transform.position;
		position.z = 0f;
		float distance = position.sqrMagnitude;
		if (distance != mLastDistanceBetweenPlayerTokenAndCamera)
		{
			if (distance < 49)
			{
				this.HideButtonReturnToPlayer();
			}
			else
			{
				this.ShowButtonReturnToPlayer();
			}
			mLastDistanceBetweenPlayerTokenAndCamera = distance;
		}

	}
	#region Travel Dialog

	/// <summary>
	/// Receives the dialog result. On accept it starts realtime coordinate updates and warps to the
	/// target within the player's current sector and galaxy, then sends a travel event plus, past
	/// progress 5.25, one event chosen by the destination's planet type; on cancel it clears the
	/// target.
	/// </summary>
	void TravelDialogCallback(bool result)
	{
		if (result)
		{
			coordinateUI.StartRealtimeCoordinateUpdate();

			int destinationSector = Game.Current.CurrentPlayerProfile.Sector;
			int destinationGalaxy = Game.Current.CurrentPlayerProfile.Galaxy;
			Beacon destinationBeacon = this.mTravelTargetBeacon;
			Battle.Current.ChangeToBattleSceneAndDoWarpingPlayerShip(destinationSector, destinationGalaxy, destinationBeacon);

			JALRATOAdjustHelper.TRACK_EVENT_SHIP_TRAVEL(null);
			if(Game.Current.CurrentPlayerProfile.OverallProgress > 5.25f) {
				if(this.mTravelTargetBeacon.GetPlanetType() == BellaRo.Prefabs.PlanetPrefabHeader.PlanetType.PLANET) {
					JALRATOAdjustHelper.TRACK_EVENT_PLANET_VISITED(null);
				}
				else if(this.mTravelTargetBeacon.GetPlanetType() == BellaRo.Prefabs.PlanetPrefabHeader.PlanetType.STORE) {
					JALRATOAdjustHelper.TRACK_EVENT_STORE_VISITED(null);
				}
				else if(this.mTravelTargetBeacon.GetPlanetType() == BellaRo.Prefabs.PlanetPrefabHeader.PlanetType.HANGAR) {
					JALRATOAdjustHelper.TRACK_EVENT_HANGAR_VISITED(null);
				}
				else if(this.mTravelTargetBeacon.GetPlanetType() == BellaRo.Prefabs.PlanetPrefabHeader.PlanetType.STARGATE) {
					JALRATOAdjustHelper.TRACK_EVENT_STARGATE_VISITED(null);
				}
				else if(this.mTravelTargetBeacon.GetPlanetType() == BellaRo.Prefabs.PlanetPrefabHeader.PlanetType.ARENA) {
					JALRATOAdjustHelper.TRACK_EVENT_ARENA_VISITED(null);
				}
			}
		}
		else
		{
			mTravelTargetBeacon = Beacon.Empty;
		}
	}

	/// <summary>
	/// Handle of the running show coroutine, cleared at its end so HideTravelDialog knows whether
	/// one must be stopped.
	/// </summary>
	private Coroutine mShowTravelDialogCoroutine;

	/// <summary>
	/// Set by Close and cleared by Open; while set, ShowTravelDialog returns without starting
	/// anything.
	/// </summary>
	bool mIsClosing = false;

	public void ShowTravelDialog(System.Action<bool> callback)
	{
		if (mIsClosing) return;

		mShowTravelDialogCoroutine = StartCoroutine(__ShowTravelDialog(callback));
	}

	/// <summary>
	/// Shows the dialog in stages over several frames. A dialog already up is hidden first and one
	/// frame is skipped; then the flag is set, the camera glides to the target for 0.3 s and the
	/// coroutine waits the same time before the confirm sound and panel activation. The callback is
	/// stored only when the panel was inactive, and the panel's screen bounds are measured after
	/// activation so FrameUpdate can tell presses inside from outside.
	/// </summary>
	IEnumerator __ShowTravelDialog(System.Action<bool> callback)
	{
		if (mIsShowingTravelDialog)
		{
			// case: spamming click on item
			this.HideTravelDialog();
			yield return null;
		}
		
		
		mIsShowingTravelDialog = true;

		Beacon targetBeacon = this.mTravelTargetBeacon;
		GalaxyController.Current.MoveCameraToTarget(new Vector2(targetBeacon.x, targetBeacon.y) * 0.03f, 0.3f);

		// waitng for camera move
		yield return new WaitForSeconds(0.3f);

		SystemAudio.Instance.StarmapConfirm();

		// IF NOT ACTIVE THEN DISPLAY
		if (!TravelDialog.activeSelf)
		{
			TravelDialog.SetActive(true);
			if (dialogFocusFirstActive) {
				dialogFocusFirstActive = false;
				yield return null;
			}

			// The focus size tween is replayed from its beginning on every activation of the
			// panel.
			TravelDialogFocus.transform.localPosition = new Vector3 (0.0f, -TravelDialogFocus.transform.parent.localPosition.y, 0.0f);
			TweenSize t = TravelDialogFocus.GetComponent<TweenSize>();
			t.ResetToBeginning();
			t.PlayForward();
			
			mTravelDialogCallback = callback;
		}

		mTravelingDialogBounds = Utility.GetUIWidgetBoundaryInScreenSpace(this.UiCamera, this.mTravelingDialogPanel, this.UIRoot);
		yield return null;

		// finish this frame before next frame.
		// the target is to guarantee time for TweenSize is having to caculate.
		// After this frame, the UI is prepare all component ready for next frame input calculating.
		// this need for checking input of speding click.
		// In other word. After timing for each frame is the only time to click.

		mShowTravelDialogCoroutine = null;
	}

	/// <summary>
	/// Stops a show coroutine midway so it cannot activate the panel later, clears the flag,
	/// deactivates the panel, re-enables input layer 1, disables layer 4 and flags the next
	/// FrameUpdate to skip input. It does not invoke the callback; the Accept and Cancel handlers
	/// do that after calling it.
	/// </summary>
	public void HideTravelDialog()
	{
		if (mShowTravelDialogCoroutine != null)
		{
			StopCoroutine(mShowTravelDialogCoroutine);
			mShowTravelDialogCoroutine = null;
		}
		mIsShowingTravelDialog = false;
		TravelDialog.SetActive (false);

		InputWrapper.SetEnable (1);
		InputWrapper.SetDisable (4);
		
		this.mCancelTravelDialogThisFrame = true;
	}

	/// <summary>
	/// Hides first, then invokes and clears the callback, so it fires at most once per shown
	/// dialog.
	/// </summary>
	void BttnTravelAccept_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		this.HideTravelDialog();

		if (mTravelDialogCallback != null)
		{
			mTravelDialogCallback(true);
			mTravelDialogCallback = null;
		}
	}

	/// <summary>
	/// Same order as accept but passes false, which makes TravelDialogCallback clear the travel
	/// target.
	/// </summary>
	void BttnTravelCancel_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UICancel();
		this.HideTravelDialog();

		if (mTravelDialogCallback != null)
		{
			mTravelDialogCallback(false);
			mTravelDialogCallback = null;
		}
	}

	#endregion

	/// <summary>
	/// Back in the navigation panel closes the star map.
	/// </summary>
	private void NavigationPanelBttnBack_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UICancel();
		this.Close();
	}
	#region Debug

	private void NavigationPanelBttnAddGold_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		Battle.Current.SetBeginUIPage(UIPage.MenuPageType.Bank, null);
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
	}
	
	private void NavigationPanelBttnAddGem_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument ();
		arg.OpenTab = CashStoreUIPage.TabType.Gem;
		Battle.Current.SetBeginUIPage(UIPage.MenuPageType.CashStore, arg);
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
	}

	#endregion

	#region Return to player button

	/// <summary>
	/// At most one of these is non-null at a time: Show and Hide both return early while either
	/// runs, so an animation always finishes before the opposite one can start.
	/// </summary>
	Coroutine mShowBttnReturnToPlayerCoroutine;
	Coroutine mHideBttnReturnToPlayerCoroutine;

	/// <summary>
	/// Activates the button before animating it in; a call made while either animation runs is
	/// dropped.
	/// </summary>
	public void ShowButtonReturnToPlayer()
	{
		if (mHideBttnReturnToPlayerCoroutine != null)
		{
			return;
		}
		if (mShowBttnReturnToPlayerCoroutine != null)
		{
			return;
		}

		this.BttnReturnToPlayer.gameObject.SetActive (true);
		mShowBttnReturnToPlayerCoroutine = StartCoroutine (this.Step_ShowButtonReturnToPlayer ());
	}

	public void HideButtonReturnToPlayer()
	{
		if (mHideBttnReturnToPlayerCoroutine != null)
		{
			return;
		}
		if (mShowBttnReturnToPlayerCoroutine != null)
		{
			return;
		}

		mHideBttnReturnToPlayerCoroutine = StartCoroutine (this.Step_HideButtonReturnToPlayer ());
	}

	/// <summary>
	/// Slides the player button to (-60, 60) over 0.25 s; if the hangar button is visible it is
	/// pushed left to (-160, 60) so both fit. Elapsed time grows by Time.deltaTime each frame,
	/// about 15 frames at 60 fps, and the final assignments snap exactly to the targets because t/T
	/// stops short of 1.
	/// </summary>
	IEnumerator Step_ShowButtonReturnToPlayer()
	{
		if (BttnReturnToLastHangar.gameObject.activeSelf) {
			Vector3 p1 = BttnReturnToLastHangar.transform.localPosition;
			Vector3 p2 = new Vector3(-160f, 60f, 0);

			Vector3 p3 = BttnReturnToPlayer.transform.localPosition;
			Vector3 p4 = new Vector3(-60f, 60f, 0);	
			float t = 0;
			float T = 0.25f;
			while (t < T)
			{
				BttnReturnToLastHangar.transform.localPosition = Vector3.Lerp(p1, p2, t/T);
				BttnReturnToPlayer.transform.localPosition = Vector3.Lerp(p3, p4, t/T);
				t += Time.deltaTime;
				yield return null;
			}
			BttnReturnToLastHangar.transform.localPosition = p2;
			BttnReturnToPlayer.transform.localPosition = p4;
		}
		else
		{
			Vector3 p3 = BttnReturnToPlayer.transform.localPosition;
			Vector3 p4 = new Vector3(-60f, 60f, 0);	
			float t = 0;
			float T = 0.25f;
			while (t < T)
			{
				BttnReturnToPlayer.transform.localPosition = Vector3.Lerp(p3, p4, t/T);
				t += Time.deltaTime;
				yield return null;
			}
			BttnReturnToPlayer.transform.localPosition = p4;
		}
		mShowBttnReturnToPlayerCoroutine = null;
	}

	/// <summary>
	/// Reverse of the show animation: the player button slides to (65, 60) and is then deactivated,
	/// while a visible hangar button moves back to (-60, 60), where Open places it.
	/// </summary>
	IEnumerator Step_HideButtonReturnToPlayer()
	{

		if (BttnReturnToLastHangar.gameObject.activeSelf) {
			Vector3 p1 = BttnReturnToLastHangar.transform.localPosition;
			Vector3 p2 = new Vector3(-60, 60, 0);

			Vector3 p3 = BttnReturnToPlayer.transform.localPosition;
			Vector3 p4 = new Vector3(65, 60, 0);	
			float t = 0;
			float T = 0.25f;
			while (t < T)
			{
				BttnReturnToLastHangar.transform.localPosition = Vector3.Lerp(p1, p2, t/T);
				BttnReturnToPlayer.transform.localPosition = Vector3.Lerp(p3, p4, t/T);
				t += Time.deltaTime;
				yield return null;
			}
			BttnReturnToLastHangar.transform.localPosition = p2;
			BttnReturnToPlayer.transform.localPosition = p4;
			BttnReturnToPlayer.gameObject.SetActive(false);
		}
		else
		{
			Vector3 p3 = BttnReturnToPlayer.transform.localPosition;
			Vector3 p4 = new Vector3(65, 60, 0);	
			float t = 0;
			float T = 0.25f;
			while (t < T)
			{
				BttnReturnToPlayer.transform.localPosition = Vector3.Lerp(p3, p4, t/T);
				t += Time.deltaTime;
				yield return null;
			}
			BttnReturnToPlayer.transform.localPosition = p4;
			BttnReturnToPlayer.gameObject.SetActive(false);
		}
		mHideBttnReturnToPlayerCoroutine = null;
	}
	
	/// <summary>
	/// Recenters the camera on the player token's beacon over 0.3 s, converting map coordinates to
	/// world with the same 0.03 factor.
	/// </summary>
	void BttnReturnToPlayer_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		Beacon b = Game.Current.PlayerToken.Beacon;
		GalaxyController.Current.MoveCameraToTarget(new Vector2(b.x, b.y) * 0.03f, 0.3f);
	}

	/// <summary>
	/// Offers travel to the last hangar only when it lies in the player's current sector and
	/// galaxy; otherwise shows an error dialog with a single Ok button.
	/// </summary>
	void BttnReturnToLastHangar_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		if (Game.Current.CurrentPlayerProfile.LastHangarBeaconSector == Game.Current.CurrentPlayerProfile.Sector &&
			Game.Current.CurrentPlayerProfile.LastHangarBeaconGalaxy  == Game.Current.CurrentPlayerProfile.Galaxy)
		{
			mTravelTargetBeacon = Game.Current.CurrentPlayerProfile.LastHangarBeacon;
			ShowTravelDialog(TravelDialogCallback);
		}
		else
		{
			ConfirmDialogUI.Instance.Show("You haven't reached the Hangar in this area yet.", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
		}
	}

	/// <summary>
	/// Blocks further dialogs until Open, stops the label coroutine, hides the dialog and, when a
	/// Battle exists, switches it to battle scene mode.
	/// </summary>
	public void Close()
	{
		mIsClosing = true;
		
		// block in doing co-rotuine
		if (mUpdateNavigatorLabelCoroutine != null)
		{
			StopCoroutine(mUpdateNavigatorLabelCoroutine);
			mUpdateNavigatorLabelCoroutine = null;
		}

		HideTravelDialog ();

		if (Battle.Current != null)
		{
			Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
		}
	}

	public void SetAllDocksOut()
	{
		BottomDock.ForceToEnd();
		BottomLeftDock.ForceToEnd();
	}

	public void MoveAllDocksOut()
	{
		BottomDock.Play(true);
		BottomLeftDock.Play(true);
	}

	public void MoveAllDocksIn()
	{
		BottomDock.Play(false);
		BottomLeftDock.Play(false);
	}

	#region NavigatorLabel

	/// <summary>
	/// Parallel lists: label i shows controller i, so the update coroutine removes from both at the
	/// same index.
	/// </summary>
	List<NavigatorController> mCachedNavigatorController;
	List<UILabel> mNavigatorLabels;
	/// <summary>
	/// Rebuilds the controller snapshot from GalaxyController and resizes the label pool to match,
	/// then restarts the per-frame label coroutine. With no controllers in use it hides every label
	/// and leaves the coroutine stopped. Missing labels are cloned from NavigatorLabelOriginal
	/// under the container; surplus ones are destroyed from the front of the list.
	/// </summary>
	public void SyncNavigatorControllerLabels()
	{
		// block in doing co-rotuine
		if (mUpdateNavigatorLabelCoroutine != null)
		{
			StopCoroutine(mUpdateNavigatorLabelCoroutine);
		}

		if (mCachedNavigatorController == null)
		{
			mCachedNavigatorController = new List<NavigatorController>();
		}
		mCachedNavigatorController.Clear();

		int numberOfUsedNavigatorController = GalaxyController.Current.GetNumberOfInUseNavigatorControllers();

		if (numberOfUsedNavigatorController <= 0)
		{
			if (mNavigatorLabels != null && mNavigatorLabels.Count > 0)
			{
				for (int i = 0; i < mNavigatorLabels.Count; i++)
				{
					mNavigatorLabels[i].gameObject.SetActive(false);
				}
			}
			return;
		}

		if (mNavigatorLabels == null)
		{
			mNavigatorLabels = new List<UILabel>(numberOfUsedNavigatorController);
		}

		// Prepare labels
		while (mNavigatorLabels.Count < numberOfUsedNavigatorController)
		{
			GameObject a = UnityEngine.Object.Instantiate(this.NavigatorLabelOriginal) as GameObject;
			a.transform.parent = this.NavigatorLabelsContainer.transform;
			a.transform.localScale = new Vector3(1, 1, 1);
			a.transform.localPosition = new Vector3(1, 10, 1);
			UILabel label = a.GetComponent<UILabel>();
			mNavigatorLabels.Add(label);
		}
		while (mNavigatorLabels.Count > numberOfUsedNavigatorController)
		{
			UILabel label = mNavigatorLabels[0];
			mNavigatorLabels.RemoveAt(0);
			UnityEngine.Object.Destroy(label.gameObject);
		}

		// prepare navigator controllers
		for (int i = 0; i < numberOfUsedNavigatorController; i++)
		{
			NavigatorController navigatorController = GalaxyController.Current.GetNavigatorControllerAtIndex(i);
			mCachedNavigatorController.Add(navigatorController);
		}

		mUpdateNavigatorLabelCoroutine = StartCoroutine(__UpdateNavigatorLabel__());
	}

	Coroutine mUpdateNavigatorLabelCoroutine;
	/// <summary>
	/// Runs every frame until stopped. A destroyed controller compares equal to null in Unity; its
	/// entry and label are dropped from both lists and the loop breaks, so the remaining labels
	/// wait until the next frame.
	/// </summary>
	IEnumerator __UpdateNavigatorLabel__()
	{
		while (true)
		{
			for (int i = 0; i < mCachedNavigatorController.Count; i++)
			{
				NavigatorController navigatorController = mCachedNavigatorController[i];
				UILabel uiLabel = mNavigatorLabels[i];
				
				if (navigatorController == null)
				{
					mCachedNavigatorController.RemoveAt(i);
					mNavigatorLabels.RemoveAt(i);
					break;
				}

				Camera cam = GalaxyController.Current.ControlledCamera;
				Vector3 pos = cam.WorldToScreenPoint(navigatorController.transform.position);
				float px = pos.x;
				float py = pos.y;
				float mx = Screen.width;
				float my = Screen.height;

				// Labels of controllers outside the screen rectangle are hidden rather than
				// clamped to the edge.
				if (px < 0 || px > mx)
				{
					uiLabel.gameObject.SetActive(false);
					continue;
				}

				if (py < 0 || py > my)
				{
					uiLabel.gameObject.SetActive(false);
					continue;
				}
				
				// On Screen Space
				int xPosition = Mathf.CeilToInt((px / mx - 0.5f) * NavigatorLabelsContainer.width);
				int yPosition = Mathf.CeilToInt((py / my - 0.5f) * NavigatorLabelsContainer.height);

				float xP = px / mx;
				float yP = py / my;
				uiLabel.gameObject.SetActive(true);

				// Pivot follows the horizontal quarter: the left quarter anchors top-left so text
				// runs rightward, the right quarter top-right, otherwise top center; pin-only
				// markers are always centered.
				if (navigatorController.IsPinModeOnly)
				{
					uiLabel.pivot = UIWidget.Pivot.Top;
					uiLabel.alignment = NGUIText.Alignment.Center;
				}
				else if (xP < 0.25f)
				{
					uiLabel.pivot = UIWidget.Pivot.TopLeft;
					uiLabel.alignment = NGUIText.Alignment.Left;
				}
				else if (xP > 0.75f)
				{
					uiLabel.pivot = UIWidget.Pivot.TopRight;
					uiLabel.alignment = NGUIText.Alignment.Right;
				}
				else
				{
					uiLabel.pivot = UIWidget.Pivot.Top;
					uiLabel.alignment = NGUIText.Alignment.Center;
				} 

				// Labels in the bottom quarter of the screen sit 60 units above the marker, all
				// others 60 below.
				if (yP < 0.25f)
					yPosition += 60;
				else
					yPosition -= 60;
				
				uiLabel.transform.localPosition = new Vector3(xPosition, yPosition, 0);
				// Marker types add a bracketed, color-tagged word after the info text using NGUI
				// color markup.
				if(navigatorController.GetMarkerType() == Settings.BEACON_MARKER_ELITE) {
					uiLabel.text = navigatorController.info + " [[ea80ff]Tough[-]]";
				}
				else if(navigatorController.GetMarkerType() == Settings.BEACON_MARKER_BOSS) {
					uiLabel.text = navigatorController.info + " [[ff0000]Boss[-]]";
				}
				else if(navigatorController.GetMarkerType() == Settings.BEACON_MARKER_BOUNTY) {
					uiLabel.text = navigatorController.info + " [[ff3333]Bounty[-]]";
				}
				else if(navigatorController.GetMarkerType() == Settings.BEACON_MARKER_SIDEQUEST) {
					uiLabel.text = navigatorController.info + " [[00ffff]Side Story[-]]";
				}
				else {
					uiLabel.text = navigatorController.info;
				}
			}

			yield return null;
		}
	}

	#endregion
}
#endregion
