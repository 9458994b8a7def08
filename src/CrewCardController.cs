/*
 * Drives one crew card in the battle UI: a portrait, a health bar, burn/sleep and healing icons, a
 * sleep countdown, four skill levels and, optionally, four experience bars with gaining-experience
 * effects. SetCrew or UnSetCrew binds the card to a Crew and calls Refresh, which shows or hides
 * the whole card and forces one FrameUpdate. FrameUpdate keeps the health bar current, while
 * DeferUpdate handles state icons, the countdown, skill labels and experience bars. Most shown
 * values are cached in fields, and a widget is written only when its source value changes. The
 * sentinels set in Awake, Start, SetCrew and Refresh force the next update to write.
 */
using UnityEngine;

using BellaRo;

public class CrewCardController : BellaRoBaseMonoBehavior {
    public Crew Crew { get; private set; }

    public UISprite Thumbnail;
    public UISprite CrewHealth;
    public UISprite BurnSprite;
    public UISprite HealingSprite;
    public UILabel LblSleepCountdown;

    public Transform SkillDisplay;
    public UILabel LblWeaponSkillLevel;
    public UILabel LblPilotSkillLevel;
    public UILabel LblScienceSkillLevel;
    public UILabel LblEngineerSkillLevel;

    public Transform ExpPanelBackground;
    public UISprite SpriteWeaponSkillExpBar;
    public UISprite SpritePilotSkillExpBar;
    public UISprite SpriteScienceSkillExpBar;
    public UISprite SpriteEngineerSkillExpBar;

    public CrewSkillExpGainingEffect WeaponSkillExpGainingEffect;
    public CrewSkillExpGainingEffect PilotSkillExpGainingEffect;
    public CrewSkillExpGainingEffect ScienceSkillExpGainingEffect;
    public CrewSkillExpGainingEffect EngineeringSkillExpGainingEffect;

    public NGUIButtonEvent CrewButton { get; private set; }

    /// <summary>
    /// Tween that makes the health bar blink; FrameUpdate enables it only while remaining health is
    /// at or below 30 percent.
    /// </summary>
    TweenAlpha mCrewHealthTweenAlpha;
    /// <summary>
    /// Last ratio used to choose the health bar colour; SetCrew sets it to -1 so the first
    /// FrameUpdate for a new crew always picks a colour.
    /// </summary>
    float mLastCrewRemainHealthRatio;

    int mCachedPilotSkillLevel;
    int mCachedWeaponSkillLevel;
    int mCachedEgineeringSkillLevel;
    int mCachedScienceSkillLevel;

    /// <summary>
    /// When false, DeferUpdate skips all experience bar and gaining-effect work.
    /// </summary>
    bool mIsShowExpBar;

    int mCachedWeaponSkillExp;
    int mCachedPilotSkillExp;
    int mCachedScienceSkillExp;
    int mCachedEngineeringSkillExp;

    /// <summary>
    /// Last whole-second countdown written to LblSleepCountdown; int.MinValue means nothing is
    /// shown, so the next sleeping update always rewrites the text.
    /// </summary>
    int mCachedSleepCountdownTimer;

    void Awake() {
        mCrewHealthTweenAlpha = CrewHealth.GetComponent<TweenAlpha>();
        CrewButton = Thumbnail.gameObject.GetComponent<NGUIButtonEvent>();

        // Starting from Dead means the first DeferUpdate sees a state change for any crew not
        // already dead, and so sets the icons.
        mLastCrewState = CrewState.Dead;

        // -1 makes the first DeferUpdate compare unequal to any level other than -1 and write all
        // four labels.
        mCachedEgineeringSkillLevel = -1;
        mCachedPilotSkillLevel = -1;
        mCachedScienceSkillLevel = -1;
        mCachedWeaponSkillLevel = -1;

        mIsShowExpBar = true;

        // Same -1 sentinel for experience, so each bar's fill is computed on the first DeferUpdate
        // while bars are shown.
        mCachedWeaponSkillExp = -1;
        mCachedPilotSkillExp = -1;
        mCachedScienceSkillExp = -1;
        mCachedEngineeringSkillExp = -1;

        // Only the weapon effect is assigned in the inspector; the other three are clones of it,
        // given the same parent and scale so they render alike.
        PilotSkillExpGainingEffect = GameObject.Instantiate(WeaponSkillExpGainingEffect.gameObject, Vector3.zero, Quaternion.identity).GetComponent<CrewSkillExpGainingEffect>();
        ScienceSkillExpGainingEffect = GameObject.Instantiate(WeaponSkillExpGainingEffect.gameObject, Vector3.zero, Quaternion.identity).GetComponent<CrewSkillExpGainingEffect>();
        EngineeringSkillExpGainingEffect = GameObject.Instantiate(WeaponSkillExpGainingEffect.gameObject, Vector3.zero, Quaternion.identity).GetComponent<CrewSkillExpGainingEffect>();

        PilotSkillExpGainingEffect.gameObject.transform.parent = WeaponSkillExpGainingEffect.transform.parent;
        ScienceSkillExpGainingEffect.gameObject.transform.parent = WeaponSkillExpGainingEffect.transform.parent;
        EngineeringSkillExpGainingEffect.gameObject.transform.parent = WeaponSkillExpGainingEffect.transform.parent;

        PilotSkillExpGainingEffect.gameObject.transform.localScale = WeaponSkillExpGainingEffect.transform.localScale;
        ScienceSkillExpGainingEffect.gameObject.transform.localScale = WeaponSkillExpGainingEffect.transform.localScale;
        EngineeringSkillExpGainingEffect.gameObject.transform.localScale = WeaponSkillExpGainingEffect.transform.localScale;

        // Each effect is placed at its bar's local position with z reduced by 2, so it sits at a
        // different depth from the bar it covers.
        var move = 2f;

        var pos = SpriteWeaponSkillExpBar.transform.localPosition;
        pos.z -= move;
        WeaponSkillExpGainingEffect.transform.localPosition = pos;

        pos = SpritePilotSkillExpBar.transform.localPosition;
        pos.z -= move;
        PilotSkillExpGainingEffect.transform.localPosition = pos;

        pos = SpriteScienceSkillExpBar.transform.localPosition;
        pos.z -= move;
        ScienceSkillExpGainingEffect.transform.localPosition = pos;

        pos = SpriteEngineerSkillExpBar.transform.localPosition;
        pos.z -= move;
        EngineeringSkillExpGainingEffect.transform.localPosition = pos;


        mCachedSleepCountdownTimer = int.MinValue;
    }

    public void Start() {
        // Applies the flag here because SetExpBarVisible may run before Start; the widgets then
        // match the stored choice.
        SetExpBarVisible(mIsShowExpBar);

        mCachedSleepCountdownTimer = int.MinValue;
    }

    public void SetExpBarVisible(bool isVisible) {
        SpriteWeaponSkillExpBar.gameObject.SetActive(isVisible);
        SpritePilotSkillExpBar.gameObject.SetActive(isVisible);
        SpriteScienceSkillExpBar.gameObject.SetActive(isVisible);
        SpriteEngineerSkillExpBar.gameObject.SetActive(isVisible);

        var background = ExpPanelBackground.GetComponent<UISprite>();

        if (background != null) {
            // The background is 102 wide with bars and 60 without; if ExpPanelBackground has no
            // UISprite, the width is left unchanged.
            background.width = isVisible ? 102 : 60;
        }

        mIsShowExpBar = isVisible;
    }

    public void SetSkillDisplayVisible(bool isVisible) {
        SkillDisplay.gameObject.SetActive(isVisible);
    }

    public void SetCrew(Crew crew) {
        // Binding the same crew again returns early, so OnDie is not subscribed twice.
        if (Crew == crew)
            return;

        mLastCrewRemainHealthRatio = -1f;
        Crew = crew;
        Crew.OnDie += Crew_OnDie;
        Refresh();
    }

    public void UnSetCrew() {
        if (Crew != null) {
            Crew.OnDie -= Crew_OnDie;
        }

        Crew = null;
        Refresh();
    }

    void Crew_OnDie(Crew crew) {
        //do nothing
    }

    void Refresh() {
        // With no crew, the whole card is deactivated and the countdown reset, so a later SetCrew
        // starts with a hidden countdown.
        if (Crew == null) {
            gameObject.SetActive(false);
            mCachedSleepCountdownTimer = int.MinValue;
            LblSleepCountdown.cachedGameObject.SetActive(false);
        } else {
            gameObject.SetActive(true);

            Thumbnail.spriteName = Crew.GetCrewPortraitSpriteName(Crew.characterType, Crew.colorPalette.ToString());

            mCachedSleepCountdownTimer = int.MinValue;
            LblSleepCountdown.cachedGameObject.SetActive(false);

            // Draws the health bar immediately instead of waiting for the next frame.
            FrameUpdate(0);
        }
    }

    /// <summary>
    /// Last Crew.State seen by DeferUpdate; transitions are detected by comparing against it.
    /// </summary>
    byte mLastCrewState;

    public override void FrameUpdate(float deltaTime) {
        // Health of 0 or less leaves the ratio at 1, avoiding a division by zero. Otherwise,
        // Health 100 with HealthDamages 75 gives 0.25; that is below the 0.3 threshold, so the bar
        // turns red and blinks.
        float crewRemainHealthRatio = 1f;

        if (Crew.Health > 0)
            crewRemainHealthRatio = (float)(Crew.Health - Crew.HealthDamages) / Crew.Health;

        // Colour and tween change only when the ratio moves; fillAmount is set on every call.
        if (mLastCrewRemainHealthRatio != crewRemainHealthRatio) {
            if (crewRemainHealthRatio > 0.3f) {
                CrewHealth.color = new Color(0.2f, 1f, 0f, 1f);
                mCrewHealthTweenAlpha.enabled = false;
            } else {
                CrewHealth.color = new Color(1f, 0f, 0f);
                mCrewHealthTweenAlpha.enabled = true;
            }

            mLastCrewRemainHealthRatio = crewRemainHealthRatio;
        }

        CrewHealth.fillAmount = crewRemainHealthRatio;
    }

    public override void DeferUpdate(float deltaTime) {
        if (Crew == null)
            return;

        // Burning and Sleeping share BurnSprite with different sprite names. It is registered for
        // blinking when entering Burning from any state except Sleeping, and when entering
        // Sleeping from any other state. Leaving both states unregisters it, and leaving Sleeping
        // also hides and resets the countdown.
        if (mLastCrewState != Crew.State) {
            if (Crew.State == CrewState.Burning) {
                BurnSprite.spriteName = "crew_burn";

                // Coming from Sleeping, the sprite is already registered for blinking, so only its
                // name changes.
                if (mLastCrewState != CrewState.Sleeping)
                    BattleUI.Current.AddBlinkSprite(BurnSprite);
            } else if (Crew.State == CrewState.Sleeping) {
                BurnSprite.spriteName = "crew_sleep";

                if (mLastCrewState != CrewState.Sleeping) {
                    BattleUI.Current.AddBlinkSprite(BurnSprite);
                    LblSleepCountdown.cachedGameObject.SetActive(true);
                }
            } else {
                if (mLastCrewState == CrewState.Sleeping || mLastCrewState == CrewState.Burning) {
                    BattleUI.Current.RemoveBlinkSprite(BurnSprite);
                    if (mLastCrewState == CrewState.Sleeping) {
                        LblSleepCountdown.cachedGameObject.SetActive(false);
                        mCachedSleepCountdownTimer = int.MinValue;
                    }
                }
            }

            mLastCrewState = Crew.State;
        }

        // CeilToInt rounds up, so 2.3 seconds left shows 3, and the label changes only when the
        // whole-second value does. The "#,#" format adds group separators, so 1234 shows as 1,234.
        if (Crew.State == CrewState.Sleeping && Crew.SleepCountdownTimer > 0) {
            var sleepCountdown = Mathf.CeilToInt(Crew.SleepCountdownTimer);

            if (mCachedSleepCountdownTimer != sleepCountdown) {
                mCachedSleepCountdownTimer = sleepCountdown;
                LblSleepCountdown.text = mCachedSleepCountdownTimer.ToString("#,#");
            }
        }

        // The healing icon's active state is changed only when it differs from IsHealing.
        if (Crew.IsHealing) {
            if (!HealingSprite.cachedGameObject.activeSelf) {
                HealingSprite.cachedGameObject.SetActive(true);
            }
        } else {
            if (HealingSprite.cachedGameObject.activeSelf) {
                HealingSprite.cachedGameObject.SetActive(false);
            }
        }

        // Each skill label is rewritten only when its level differs from the cached one.
        if (mCachedEgineeringSkillLevel != Crew.EngineeringSkillLevel) {
            mCachedEgineeringSkillLevel = Crew.EngineeringSkillLevel;
            LblEngineerSkillLevel.text = mCachedEgineeringSkillLevel.ToString();
        }

        if (mCachedPilotSkillLevel != Crew.PilotSkillLevel) {
            mCachedPilotSkillLevel = Crew.PilotSkillLevel;
            LblPilotSkillLevel.text = mCachedPilotSkillLevel.ToString();
        }

        if (mCachedScienceSkillLevel != Crew.ScienceSkillLevel) {
            mCachedScienceSkillLevel = Crew.ScienceSkillLevel;
            LblScienceSkillLevel.text = mCachedScienceSkillLevel.ToString();
        }

        if (mCachedWeaponSkillLevel != Crew.WeaponSkillLevel) {
            mCachedWeaponSkillLevel = Crew.WeaponSkillLevel;
            LblWeaponSkillLevel.text = mCachedWeaponSkillLevel.ToString();
        }

        if (mIsShowExpBar) {
            // Fill is the share of the current level's experience band already earned: (exp -
            // req(level)) / (req(level+1) - req(level)), with the numerator clamped at 0. If req
            // returned 100 for level 3 and 250 for level 4, 175 experience gives 75/150 = 0.5.
            // Level 10 or higher shows a full bar. The fill is recomputed only when experience
            // changes.
            if (mCachedWeaponSkillExp != Crew.WeaponSkillExperience) {
                mCachedWeaponSkillExp = Crew.WeaponSkillExperience;

                var requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.WeaponSkillLevel);
                var requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.WeaponSkillLevel + 1);
                var totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
                var currentExp = Mathf.Max(0, mCachedWeaponSkillExp - requiredExpForCurrentLevel);

                if (Crew.WeaponSkillLevel >= 10f)
                    SpriteWeaponSkillExpBar.fillAmount = 1f;
                else
                    SpriteWeaponSkillExpBar.fillAmount = ((float)currentExp / (float)totalRequiredExpForNextLevel);
            }

            // Same band calculation as the weapon bar, applied to pilot experience.
            if (mCachedPilotSkillExp != Crew.PilotSkillExperience) {
                mCachedPilotSkillExp = Crew.PilotSkillExperience;

                var requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.PilotSkillLevel);
                var requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.PilotSkillLevel + 1);
                var totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
                var currentExp = Mathf.Max(0, mCachedPilotSkillExp - requiredExpForCurrentLevel);

                if (Crew.PilotSkillLevel >= 10f)
                    SpritePilotSkillExpBar.fillAmount = 1f;
                else
                    SpritePilotSkillExpBar.fillAmount = ((float)currentExp / (float)totalRequiredExpForNextLevel);
            }

            // Same band calculation, applied to science experience.
            if (mCachedScienceSkillExp != Crew.ScienceSkillExperience) {
                mCachedScienceSkillExp = Crew.ScienceSkillExperience;

                var requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.ScienceSkillLevel);
                var requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.ScienceSkillLevel + 1);
                var totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
                var currentExp = Mathf.Max(0, mCachedScienceSkillExp - requiredExpForCurrentLevel);

                if (Crew.ScienceSkillLevel >= 10f)
                    SpriteScienceSkillExpBar.fillAmount = 1f;
                else
                    SpriteScienceSkillExpBar.fillAmount = ((float)currentExp / (float)totalRequiredExpForNextLevel);
            }

            // Same band calculation, applied to engineering experience.
            if (mCachedEngineeringSkillExp != Crew.EngineeringSkillExperience) {
                mCachedEngineeringSkillExp = Crew.EngineeringSkillExperience;

                var requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.EngineeringSkillLevel);
                var requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(Crew.EngineeringSkillLevel + 1);
                var totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
                var currentExp = Mathf.Max(0, mCachedEngineeringSkillExp - requiredExpForCurrentLevel);

                if (Crew.EngineeringSkillLevel >= 10f)
                    SpriteEngineerSkillExpBar.fillAmount = 1f;
                else
                    SpriteEngineerSkillExpBar.fillAmount = ((float)currentExp / (float)totalRequiredExpForNextLevel);
            }

            // Each effect shows only while the crew gains experience in that skill and the skill
            // is below level 10. Effects are not updated while the experience bars are hidden.
            if (Crew.IsGainingExpForSkill(CrewSkillType.ENGINEERING) && Crew.EngineeringSkillLevel < 10f)
                EngineeringSkillExpGainingEffect.Show();
            else
                EngineeringSkillExpGainingEffect.Hide();

            if (Crew.IsGainingExpForSkill(CrewSkillType.PILOT) && Crew.PilotSkillLevel < 10f)
                PilotSkillExpGainingEffect.Show();
            else
                PilotSkillExpGainingEffect.Hide();

            if (Crew.IsGainingExpForSkill(CrewSkillType.SCIENCE) && Crew.ScienceSkillLevel < 10f)
                ScienceSkillExpGainingEffect.Show();
            else
                ScienceSkillExpGainingEffect.Hide();

            // The weapon skill is checked under CrewSkillType.SHOOTING.
            if (Crew.IsGainingExpForSkill(CrewSkillType.SHOOTING) && Crew.WeaponSkillLevel < 10f)
                WeaponSkillExpGainingEffect.Show();
            else
                WeaponSkillExpGainingEffect.Hide();
        }
    }
}
