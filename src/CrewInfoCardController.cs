/*
 * Drives one crew member's on-screen card: name, portrait, HP text and bar, four skill levels with
 * progress bars, and status icons for burn, sleep, healing and severe damage. SetCrew binds a crew
 * and subscribes to its death event, then Refresh activates the card, fills the static parts and
 * calls UpdateCard and FrameUpdate(0) at once. While IsShowCrewInfoCard is set, DeferUpdate reacts
 * to crew state transitions, the sleep countdown and healing, then reruns UpdateCard. FrameUpdate
 * recolors the HP bar and pulses the damage overlay. Cached "last" fields let each visual change
 * only when its source value changes.
 */
using UnityEngine;
using BellaRo;

public class CrewInfoCardController : BellaRoBaseMonoBehavior
{
    public UILabel CrewName;
    public UISprite Thumbnail;
    public UILabel HpLabel;
    public UIProgressBar HpBar;
    public UILabel[] ExpLabel;
    public UIProgressBar[] ExpBar;
    public UISprite BurnSprite;
    public UISprite HealingSprite;
    public UILabel SleepCounter;
    public UISprite SevereDamageOverlay;
    public CrewSkillExpGainingEffect WeaponSkillExpGainingEffect;
    public CrewSkillExpGainingEffect PilotSkillExpGainingEffect;
    public CrewSkillExpGainingEffect ScienceSkillExpGainingEffect;
    public CrewSkillExpGainingEffect EngineeringSkillExpGainingEffect;
    /// <summary>
    /// Gates the per-frame work in FrameUpdate and DeferUpdate; SetCrew sets it and UnSetCrew
    /// clears it, so it is true only while a crew is bound through SetCrew.
    /// </summary>
    public bool IsShowCrewInfoCard;
    

    public Crew Crew { get; private set; }
    private float health;
    /// <summary>
    /// Scratch values that UpdateCard overwrites for each of the four skills in turn; they hold no
    /// state between calls.
    /// </summary>
    private int expSkill;
    private int currentLevelRequireExp;
    private int nextLevelRequireExp;
    private float totalExp;
    private float currentExp;
    /// <summary>
    /// Last crew state seen by DeferUpdate, so sprite and blink changes run only on a transition;
    /// Awake starts it at Arrived.
    /// </summary>
    private byte mLastCrewState;
    private float mLastCrewRemainHealthRatio;
    private int mCachedSleepCountdownTimer;
    private float mCachedHpRemainRatio;

    private void Awake()
    {
        mLastCrewState = CrewState.Arrived;
        // MinValue sentinels can never equal a real countdown (always above 0) or a ratio (0 to
        // 1), so the first comparison always triggers an update.
        mCachedSleepCountdownTimer = int.MinValue;
        mCachedHpRemainRatio = float.MinValue;
    }

    public void SetCrew(Crew crew)
    {
        // Rebinding the same crew returns early, so the OnDie handler is not added a second time.
        if (Crew == crew)
        {
            return;
        }

        Crew = crew;
        Crew.OnDie += Crew_OnDie;

        IsShowCrewInfoCard = true;
        // Resets the ratio cache so the severe-damage overlay is re-evaluated for the new crew.
        mCachedHpRemainRatio = float.MinValue;
        Refresh();
    }

    public void UnSetCrew()
    {
        if (Crew != null)
        {
            Crew.OnDie -= Crew_OnDie;
        }
        Crew = null;

        IsShowCrewInfoCard = false;
        // Crew is null here, so Refresh returns at once and leaves the card's visuals as they
        // were.
        Refresh();
    }

    private void Crew_OnDie(Crew crew)
    {

    }

    public void Refresh()
    {
        if (Crew == null)
        {
            return;
        }

        this.gameObject.SetActive(true);
        CrewName.text = Crew.Data.CrewName;

        // Update thumbnail image
        Thumbnail.spriteName = Crew.GetCrewPortraitSpriteName(Crew.characterType, Crew.colorPalette.ToString());

        UpdateCard();
        
        // Hides the sleep counter and clears its cache; DeferUpdate shows it again when the crew
        // enters Sleep.
        mCachedSleepCountdownTimer = int.MinValue;
        SleepCounter.cachedGameObject.SetActive(false);

        // Applies the HP color and overlay pulse now instead of waiting for the next frame.
        FrameUpdate(0);
    }

    private void UpdateCard()
    {
        // Damage is truncated before subtracting: Health 100 and HealthDamages 37.8 give 63, the
        // label "63/100" and a bar value of 0.63.
        health = Crew.Health - (int)(Crew.HealthDamages);
        HpLabel.text = health + "/" + (int)Crew.Health;
        HpBar.value = health / Crew.Health;

        ExpLabel[0].text = Crew.WeaponSkillLevel.ToString();
        // Level 10 and above counts as maxed, so the bar is full and no experience lookup is made.
        if (Crew.WeaponSkillLevel >= 10)
        {
            ExpBar[0].value = 1;
        }
        else
        {
            // Progress is measured within the current level: with thresholds of 200 for this level
            // and 500 for the next, experience 350 gives (350-200)/300 = 0.5; Mathf.Max keeps it
            // from going below 0.
            expSkill = Crew.WeaponSkillExperience;
            currentLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.WeaponSkillLevel);
            nextLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.WeaponSkillLevel + 1);
            totalExp = nextLevelRequireExp - currentLevelRequireExp;
            currentExp = Mathf.Max(0, expSkill - currentLevelRequireExp);
            ExpBar[0].value = currentExp / totalExp;
        }
        
        ExpLabel[1].text = Crew.PilotSkillLevel.ToString();
        if (Crew.PilotSkillLevel >= 10)
        {
            ExpBar[1].value = 1;
        }
        else
        {
            expSkill = Crew.PilotSkillExperience;
            currentLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.PilotSkillLevel);
            nextLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.PilotSkillLevel + 1);
            totalExp = nextLevelRequireExp - currentLevelRequireExp;
            currentExp = Mathf.Max(0, expSkill - currentLevelRequireExp);
            ExpBar[1].value = currentExp / totalExp;
        }

        ExpLabel[2].text = Crew.ScienceSkillLevel.ToString();
        if (Crew.ScienceSkillLevel >= 10)
        {
            ExpBar[2].value = 1;
        }
        else
        {
            expSkill = Crew.ScienceSkillExperience;
            currentLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.ScienceSkillLevel);
            nextLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.ScienceSkillLevel + 1);
            totalExp = nextLevelRequireExp - currentLevelRequireExp;
            currentExp = Mathf.Max(0, expSkill - currentLevelRequireExp);
            ExpBar[2].value = currentExp / totalExp;
        }

        ExpLabel[3].text = Crew.EngineeringSkillLevel.ToString();
        if (Crew.EngineeringSkillLevel >= 10)
        {
            ExpBar[3].value = 1;
        }
        else
        {
            expSkill = Crew.EngineeringSkillExperience;
            currentLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.EngineeringSkillLevel);
            nextLevelRequireExp = CrewData.CalculateRequiredExperienceForLevel(Crew.EngineeringSkillLevel + 1);
            totalExp = nextLevelRequireExp - currentLevelRequireExp;
            currentExp = Mathf.Max(0, expSkill - currentLevelRequireExp);
            ExpBar[3].value = currentExp / totalExp;
        }

        // The gaining effect appears only while the skill is earning experience and is still below
        // the level-10 cap.
        if (Crew.IsGainingExpForSkill(CrewSkillType.Engineering) && Crew.EngineeringSkillLevel < 10)
        {
            EngineeringSkillExpGainingEffect.Show();
        }
        else
        {
            EngineeringSkillExpGainingEffect.Hide();
        }

        if (Crew.IsGainingExpForSkill(CrewSkillType.Piloting) && Crew.PilotSkillLevel < 10)
        {
            PilotSkillExpGainingEffect.Show();
        }
        else
        {
            PilotSkillExpGainingEffect.Hide();
        }

        if (Crew.IsGainingExpForSkill(CrewSkillType.Science) && Crew.ScienceSkillLevel < 10)
        {
            ScienceSkillExpGainingEffect.Show();
        }
        else
        {
            ScienceSkillExpGainingEffect.Hide();
        }

        if (Crew.IsGainingExpForSkill(CrewSkillType.Weapons) && Crew.WeaponSkillLevel<10)
        {
            WeaponSkillExpGainingEffect.Show();
        }
        else
        {
            WeaponSkillExpGainingEffect.Hide();
        }

        // Show/hide severe damage overlay
        float hpRemainingRatio = 0;
        // A crew with zero Health is treated as undamaged (ratio 1), which avoids dividing by zero
        // and keeps the overlay hidden.
        if (Crew.Health > 0)
        {
            hpRemainingRatio = Mathf.Clamp01((Crew.Health - Crew.HealthDamages) / Crew.Health);
        }
        else
        {
            hpRemainingRatio = 1f;
        }

        // The overlay is toggled only when the ratio changes; 0.4 or below shows it, e.g. 40 left
        // of 100 gives 0.4 and turns it on.
        if (hpRemainingRatio != mCachedHpRemainRatio)
        {
            if (hpRemainingRatio > 0.4f)
            {
                SevereDamageOverlay.cachedGameObject.SetActive(false);
            }
            else
            {
                SevereDamageOverlay.cachedGameObject.SetActive(true);
            }
            mCachedHpRemainRatio = hpRemainingRatio;
        }
    }

    public override void FrameUpdate(float deltaTime)
    {
        // Reads Crew without a null check, so it depends on the flag being set only while a crew
        // is bound.
        if (IsShowCrewInfoCard == true)
        {
            // Update HP Color
            float hpRemainingRatio = 0;
            if (Crew.Health > 0)
            {
                hpRemainingRatio = Mathf.Clamp01((Crew.Health - Crew.HealthDamages) / Crew.Health);
            }
            else
            {
                hpRemainingRatio = 1f;
            }

            // Green above 40% remaining, red at or below it; the color is written only when the
            // ratio differs from the last frame.
            if (mLastCrewRemainHealthRatio != hpRemainingRatio)
            {
                if (hpRemainingRatio > 0.4f)
                {
                    HpBar.foregroundWidget.color = new Color(0.2f, 1f, 0f, 1);
                }
                else
                {
                    HpBar.foregroundWidget.color = new Color(1, 0, 0);
                }
                mLastCrewRemainHealthRatio = hpRemainingRatio;
            }
        }

        if (SevereDamageOverlay.cachedGameObject.activeSelf)
        {
            Color severeDamageSpriteColor = SevereDamageOverlay.color;
            // PingPong(1.25 × time, 0.7) raises alpha from 0 to 0.7 over about 0.56 s and back
            // down, a pulse of about 1.12 s.
            severeDamageSpriteColor.a = Mathf.PingPong(1.25f * Time.time, 0.7f);
            SevereDamageOverlay.color = severeDamageSpriteColor;
        }
    }

    public override void DeferUpdate(float deltaTime)
    {
        if (Crew == null)
        {
            return;
        }

        if (IsShowCrewInfoCard == true)
        {
            // Update burn sprite
            if (mLastCrewState != Crew.State)
            {
                // Infected (Burnt)
                if (Crew.State == CrewState.Infected)
                {
                    BurnSprite.spriteName = "crew_burn";
                    // Going from Sleep to Infected keeps the blink already registered for sleep,
                    // so the sprite is not added twice.
                    if (mLastCrewState != CrewState.Sleep)
                    {
                        BattleUI.Current.AddBlinkSprite(BurnSprite);
                    }
                }
                else if (Crew.State == CrewState.Sleep)
                {
                    BurnSprite.spriteName = "crew_sleep";
                    if (mLastCrewState != CrewState.Sleep)
                    {
                        BattleUI.Current.AddBlinkSprite(BurnSprite);
                        SleepCounter.cachedGameObject.SetActive(true);
                    }
                }
                else // Not burnt
                {
                    // Leaving either blinking state removes the blink; leaving Sleep also hides
                    // the counter and resets its cache so the next sleep prints a fresh value.
                    if (mLastCrewState == CrewState.Sleep || mLastCrewState == CrewState.Infected)
                    {
                        BattleUI.Current.RemoveBlinkSprite(BurnSprite);
                        if (mLastCrewState == CrewState.Sleep)
                        {
                            SleepCounter.cachedGameObject.SetActive(false);
                            mCachedSleepCountdownTimer = int.MinValue;
                        }
                    }
                }

                mLastCrewState = Crew.State;
            }
            // Update sleep counter
            if (Crew.State == CrewState.Sleep && Crew.SleepCountdownTimer > 0)
            {
                // Rounds up so the counter never shows 0 while time remains: 2.3 s shows 3. "#,#"
                // adds group separators, e.g. 1234 becomes "1,234".
                int countDown = Mathf.CeilToInt(Crew.SleepCountdownTimer);
                if (mCachedSleepCountdownTimer != countDown)
                {
                    mCachedSleepCountdownTimer = countDown;
                    SleepCounter.text = mCachedSleepCountdownTimer.ToString("#,#");
                }
            }

            // Update heal sprite
            if (Crew.IsHealing)
            {
                // SetActive is called only when the visibility actually has to change.
                if (HealingSprite.cachedGameObject.activeSelf == false)
                {
                    HealingSprite.cachedGameObject.SetActive(true);
                }
            }
            else
            {
                if (HealingSprite.cachedGameObject.activeSelf == true)
                {
                    HealingSprite.cachedGameObject.SetActive(false);
                }
            }

            // Update HP and completed Exp
            UpdateCard();
        }
    }
}
