/*
 * Drives one battle task card: it binds to a Module, turns presses, clicks and drags on the card
 * into battle targeting, and on each deferred frame copies the module's cooldown, hazards and
 * repair state onto overlay sprites. Awake wires the button and TaskCardEvent handlers and caches
 * the tweens that later methods replay, so it must run before the others. SetModule and
 * UnsetModule set the shared Module that every handler reads, and DeferUpdate reads it with no
 * null check, so it expects a module to be set. StartBlinking and StopBlinking swap the overlay
 * tween's endpoints and make the ready flash repeat until stopped.
 */
using UnityEngine;
using BellaRo;

public class TaskCardController : BellaRoBaseMonoBehavior {
	/// <summary>
	/// Bit flags for the hazard mask: BOTH is BURN | SHOCK, so 1 | 2 gives 3.
	/// </summary>
	private const byte NONE = 0;
	private const byte BURN = 1;
	private const byte SHOCK = 2;
	private const byte BOTH = 3;

	public UISprite Sprite;
	public UISprite CooldownSprite;
	public UISprite RepairSprite;
	public UISprite DebuffSprite;
	public UISprite FadeSprite;
	public UISprite OverlaySprite;
	public UISprite HilightSprite;
	public UILabel CountdownLabel;

    public TaskCardEvent cardEvent;
	/// <summary>
	/// True while the cooldown visuals are on; DeferUpdate plays the ready flash only when this is
	/// true and the cooldown has reached zero.
	/// </summary>
	private bool mIsCooldownShowing;
	/// <summary>
	/// Set when this card enters targeting; FrameUpdate clears it and hides the highlight once the
	/// weapon stops aiming.
	/// </summary>
	private bool mWeaponTargeting;

	/// <summary>
	/// Seconds left of the 1.2 s ready or warning flash; when it runs out the overlay is hidden, or
	/// in warning mode the flash restarts.
	/// </summary>
	private float mReadyEffectTimer;
	private TweenSize mHilightScale;
	private TweenAlpha mHilightAlpha;

	/// <summary>
	/// Hazard mask last applied to DebuffSprite, compared every frame so the sprite and blink
	/// registration change only when the mask changes.
	/// </summary>
	private byte mHazardState;

	private TweenAlpha mFadeAlpha;
	private TweenAlpha mOverlayAlpha;
	private TweenSize mOverlayScale;

	/// <summary>
	/// Endpoints of the overlay size tween as set up in the scene, kept so StopBlinking can restore
	/// them after StartBlinking swaps them.
	/// </summary>
	private Vector2 mOriginalOverlayScaleFrom;
	private Vector2 mOriginalOverlayScaleTo;

	private bool mIsWarning;

    /// <summary>
    /// Gates both drag handlers; toggled by DisableDrag and EnableDrag.
    /// </summary>
    private bool mIsDragOutActive = true;

	/* Call Awake() to initialize the internal module */
	private void Awake() {
		// Starts with the cooldown sprite and label hidden and mIsCooldownShowing false.
		HideCoolDown();

		TaskButton = Sprite.GetComponent<NGUIButtonEvent>();
		TaskButton.OnClicked += OnThumbnailClicked;
        TaskButton.OnPressed += OnThumbnailPressed;
        TaskButton.OnReleased += OnThumbnailReleased;
		mHilightScale = HilightSprite.cachedGameObject.GetComponent<TweenSize>();
		mFadeAlpha = FadeSprite.cachedGameObject.GetComponent<TweenAlpha>();
		mOverlayAlpha = OverlaySprite.cachedGameObject.GetComponent<TweenAlpha>();
        mOverlayScale = OverlaySprite.cachedGameObject.GetComponent<TweenSize>();

        // Captured here, before any StartBlinking call can swap them.
        mOriginalOverlayScaleFrom = mOverlayScale.from;
        mOriginalOverlayScaleTo = mOverlayScale.to;

        cardEvent.DragOut += OnDragOut;
        cardEvent.DragEnd += OnDragEnd;

		// Find alpha style = once
		TweenAlpha[] alphas = HilightSprite.cachedGameObject.GetComponents<TweenAlpha>();
		// The highlight object may carry several alpha tweens; the first one with style Once is
		// used so a press replays a one-shot fade. If none matches, mHilightAlpha stays null.
		for (int i=0; i < alphas.Length; i++) {
			if(alphas[i].style == UITweener.Style.Once) {
				mHilightAlpha = alphas[i];
				break;
			}
		}
	}

    private void OnDragOut(GameObject dragObject) {
        // Only a weapon card in battle starts drag targeting: the enemy ship gets focus and the
        // crosshair follows the drag.
        if (mIsDragOutActive && Battle.Current.IsInBattle() && Module.RoomType == (int)RoomTypeEnum.Weapon && 
            Battle.Current.IsInBattle()) {

            Battle.Current.FocusEnemyShip();
            mWeaponTargeting = true;
            Battle.Current.SetIsInTargeting(true);
            Battle.Current.ShowDraggingCrosshair();
        }
    }

    private void OnDragEnd() {
        // Weapon cards always drop the crosshair and highlight; other cards do so only once the
        // battle has ended.
        if (mIsDragOutActive) {
            if (Module.RoomType == (int) RoomTypeEnum.Weapon) {
                Battle.Current.HideDraggingCrosshair();
                HilightSprite.cachedGameObject.SetActive(false);
            }

            if (!Battle.Current.IsInBattle()) {
                Battle.Current.HideDraggingCrosshair();
                HilightSprite.cachedGameObject.SetActive(false);
            }
        }
    }

    public Module Module {
        get;
        set;
    }

    public NGUIButtonEvent TaskButton {
        get; 
        private set;
    }

    // Weapon / Ability card clicked
	private void OnThumbnailClicked(NGUIButtonEvent obj) {
		// A card with no module ignores clicks.
		if (Module == null)
			return;

		// A weapon click in battle enters targeting and clears any selected crew and its info
		// card; ability and cabin clicks only play a sound, and cabin not in arena battles.
		if(Module.RoomType == (int) RoomTypeEnum.Weapon) {
			if(Battle.Current.IsInBattle()) {
				mWeaponTargeting = true;
				SystemAudio.Instance.UISelect();
				Battle.Current.SetIsInTargeting (true);
				Battle.Current.SelectCrew(null);
				BattleUI.Current.UnSetCrewCardInfo();
			}
		}
		else if(Module.RoomType == (int) RoomTypeEnum.Ability) {
			if(Battle.Current.IsInBattle()) {
				SystemAudio.Instance.UIOk();
			}
		}
		else if(Module.RoomType == (int) RoomTypeEnum.Cabin) {
			if(!Battle.Current.IsInArenaBattle())
				SystemAudio.Instance.UIOk();
		}
	}

    // Weapon / Ability card pressed
    private void OnThumbnailPressed(NGUIButtonEvent obj) {
        // Presses with no module are ignored, so UITouch is not set either.
        if (Module == null)
            return;

		// Is in manual fire mode?
        if (!Battle.Current.IsAutoFireOn() && !Module.IsDisable && Module.IsOperating) {
            // Both fire modes restart the highlight for an enabled, operating weapon in battle;
            // only this manual-fire branch also enters targeting.
            if (Battle.Current.IsInBattle() && Module.RoomType == (int)RoomTypeEnum.Weapon) {
			
                mHilightAlpha.ResetToBeginning();
                mHilightScale.ResetToBeginning();

                mHilightAlpha.PlayForward();
                mHilightScale.PlayForward();

                HilightSprite.cachedGameObject.SetActive(true);

                mWeaponTargeting = true;
                Battle.Current.SetIsInTargeting(true);
            }
        } 
		// Is in auto fire mode?
		else if(Battle.Current.IsAutoFireOn() && !Module.IsDisable && Module.IsOperating) {
			if(Battle.Current.IsInBattle() &&  Module.RoomType == (int)RoomTypeEnum.Weapon) {

                mHilightAlpha.ResetToBeginning();
                mHilightScale.ResetToBeginning();

                mHilightAlpha.PlayForward();
                mHilightScale.PlayForward();

                HilightSprite.cachedGameObject.SetActive(true);
			}
        }

        // Pairs with UITouch(false) in OnThumbnailReleased.
        InputWrapper.UITouch(true);


    }

    // Weapon / Ability card released
    private void OnThumbnailReleased(NGUIButtonEvent obj) {
        if (Module == null)
            return;

        InputWrapper.UITouch(false);
    }
	
	public void DisableDrag() {
        Debug.Log("Disable Drag");
		mIsDragOutActive = false;
	}
	
	public void EnableDrag() {
        Debug.Log("Enable Drag");
		mIsDragOutActive = true;
	}

	// Update required asset every time reuse
    public void SetModule(Module module) {
        // Rebinding the same module skips Refresh.
        if (module == Module)
            return;

        Module = module;
        Refresh();
    }

    public void UnsetModule() {
        Module = null;
        Refresh();
    }

	/// <summary>
	/// With a module only the task sprite is updated; with none the cooldown visuals are hidden.
	/// </summary>
	public void Refresh() {
		if (Module != null)
		{
			Sprite.spriteName = Module.GetTaskSpriteName();
		}
		else
		{
			this.HideCoolDown();
		}
	}

    public void ShowCoolDown() {
        if (Module == null)
            return;

        // A cooldown of zero or less hides the cooldown visuals instead of showing them.
        if(Module.GetTaskCooldown() <= 0f) {
			HideCoolDown();
			return;
        }
		
		if(Module.RoomType == (int) RoomTypeEnum.Weapon) {
			CooldownSprite.gameObject.SetActive(true);
			CountdownLabel.gameObject.SetActive(true);
		} else {
			CooldownSprite.gameObject.SetActive(true);
			CountdownLabel.gameObject.SetActive(true);
		}

        mIsCooldownShowing = true;
    }

    public void HideCoolDown() {
		CooldownSprite.gameObject.SetActive(false);
		CountdownLabel.gameObject.SetActive(false);
        mIsCooldownShowing = false;
    }

    /// <summary>
    /// Toggles only the countdown label; a finished cooldown always forces it off.
    /// </summary>
    public void SetCoolDownCounter(bool active) {
        if (Module == null)
            return;

		if(Module.GetTaskCooldown() <= 0f) {
			CountdownLabel.gameObject.SetActive(false);
			mIsCooldownShowing = false;
			return;
		}

		CountdownLabel.gameObject.SetActive(active);
		mIsCooldownShowing = active;
	}

	public void ForceHilight() {
		HilightSprite.cachedGameObject.SetActive(true);
	}

	public void HideHilight() {
		HilightSprite.cachedGameObject.SetActive(false);
	}

	public override void FrameUpdate (float deltaTime)
	{
		// The module is cast to WeaponModule here, so targeting is only expected for weapon cards.
		if(mWeaponTargeting) {
			if(!(Module as WeaponModule).IsAiming) {
				mWeaponTargeting = false;
				HilightSprite.cachedGameObject.SetActive(false);
			}
		}
	}

	public override void DeferUpdate(float deltaTime)
	{
		// might be this is better in separate controller, but for now put it here for quick
		if (this.mReadyEffectTimer > 0f)
		{
			// On expiry, warning mode calls Blink, which re-arms the timer and gives a repeating
			// 1.2 s pulse; otherwise the flash sprites are hidden.
			this.mReadyEffectTimer -= deltaTime;
			if (this.mReadyEffectTimer <= 0f)
				if (mIsWarning)
				{
					this.Blink();
				}
				else
				{
					this.OverlaySprite.cachedGameObject.SetActive(false);
					this.FadeSprite.cachedGameObject.SetActive(false);
				}
		}

		var cooldown = Module.GetTaskCooldown();
		var cooldownTotal = Module.GetTaskCoolDownTotal();
		// update main sprite
		float cooldownFactor = cooldown / cooldownTotal;
		CooldownSprite.fillAmount = cooldownFactor;

		CountdownLabel.text = Mathf.CeilToInt(cooldown).ToString();
		// The cooldown visuals are switched on in the first frame the cooldown is positive, not on
		// every frame.
		if (cooldown > 0f)
		{
			if (!mIsCooldownShowing)
				ShowCoolDown();
		}
		else
		{
			if (mIsCooldownShowing)
			{
				// Runs once, in the frame the cooldown reaches zero while visuals were on: hides
				// them, plays the ready flash and its sound.
				this.mReadyEffectTimer = 1.2f;
				HideCoolDown();
				mFadeAlpha.ResetToBeginning();
				mOverlayAlpha.ResetToBeginning();
				mOverlayScale.ResetToBeginning();
				mFadeAlpha.PlayForward();
				mOverlayAlpha.PlayForward();
				mOverlayScale.PlayForward();
				OverlaySprite.cachedGameObject.SetActive(true);
				FadeSprite.cachedGameObject.SetActive(true);
				SystemAudio.Instance.CooldownFinished();
			}
		}

		// BURN is set if any block of the room is on fire, and the loop stops at the first one;
		// SHOCK is added for a short circuit, so both together give BOTH.
		byte newHazardState = 0;
		for (int i = 0, count = Module.Room.Blocks.Count; i < count; i++)
		{
			if (Module.Room.Blocks[i].IsOnFire)
			{
				newHazardState |= BURN;
				break;
			}
		}

		if (Module.IsShortCircuit)
		{
			newHazardState |= SHOCK;
		}

		// A mask back at NONE removes the debuff sprite from the blink list; any other mask picks
		// a weapon_ or skill_ sprite by room type.
		if (mHazardState != newHazardState)
		{
			if (newHazardState == NONE)
			{
				BattleUI.Current.RemoveBlinkSprite(this.DebuffSprite);
			}
			else
			if (Module.RoomType == (int)RoomTypeEnum.Weapon)
			{
				if (newHazardState == BURN)
				{
					this.DebuffSprite.spriteName = "weapon_burn";
				}
				else if (newHazardState == SHOCK)
				{
					this.DebuffSprite.spriteName = "weapon_shock";				
				}
				else if (newHazardState == BOTH)
				{
					this.DebuffSprite.spriteName = "weapon_shurn";
				}				
			}
			else
			{
				if (newHazardState == BURN)
				{
					this.DebuffSprite.spriteName = "skill_burn";
				}
				else if (newHazardState == SHOCK)
				{
					this.DebuffSprite.spriteName = "skill_shock";				
				}
				else if (newHazardState == BOTH)
				{
					this.DebuffSprite.spriteName = "skill_shurn";
				}		
			}

			// mHazardState still holds the old mask here, so the sprite joins the blink list only
			// when leaving NONE; this must stay before the assignment below.
			if (mHazardState == NONE)
			{
				BattleUI.Current.AddBlinkSprite(this.DebuffSprite);
			}

			mHazardState = newHazardState;
		}

		// The repair sprite is switched only when its active state differs from the module's.
		if (Module.IsBeingRepaired)
		{
			if (!this.RepairSprite.cachedGameObject.activeSelf)
			{
				this.RepairSprite.cachedGameObject.SetActive(true);
			}
		}
		else
		{
			if (this.RepairSprite.cachedGameObject.activeSelf)
			{
				this.RepairSprite.cachedGameObject.SetActive(false);
			}
		}

        // Update sprites
        Sprite.spriteName = Module.GetTaskSpriteName();

        // Cabin cards also copy the task sprite onto the overlay.
        if (Module.RoomType == (int)RoomTypeEnum.Cabin)
        {
            OverlaySprite.spriteName = Module.GetTaskSpriteName();
        }
	}

	/// <summary>
	/// Swaps the overlay size tween's endpoints so the flash scales the other way, then starts the
	/// first Blink; repeated calls are ignored.
	/// </summary>
	public void StartBlinking() {
		if (mIsWarning)
			return;
		
		mOverlayScale.from = mOriginalOverlayScaleTo;
		mOverlayScale.to = mOriginalOverlayScaleFrom;
		
		mIsWarning = true;
		
		Blink ();
	}
	
	/// <summary>
	/// Restores the endpoints but leaves the current flash running; when its timer expires the
	/// overlay is hidden instead of blinking again.
	/// </summary>
	public void StopBlinking() {
		if (!mIsWarning)
			return;
		
		mIsWarning = false;
		
		mOverlayScale.from = mOriginalOverlayScaleFrom;
		mOverlayScale.to = mOriginalOverlayScaleTo;
	}

	/// <summary>
	/// Replays the same tweens as the ready flash and arms the 1.2 s timer that DeferUpdate counts
	/// down.
	/// </summary>
	private void Blink() {
		this.mReadyEffectTimer = 1.2f;
		this.mFadeAlpha.ResetToBeginning();
		this.mOverlayAlpha.ResetToBeginning();
		this.mOverlayScale.ResetToBeginning();
		this.mFadeAlpha.PlayForward();
		this.mOverlayAlpha.PlayForward();
		this.mOverlayScale.PlayForward();
		this.OverlaySprite.cachedGameObject.SetActive(true);
		this.FadeSprite.cachedGameObject.SetActive(true);
	}
}
