/*
 * Shows one crew member's name, description, race, base stats and four skill levels on a menu
 * page. When the page is opened for a cash-store purchase, it also shows a gem price and a buy
 * button. Awake fills the page from a placeholder CrewData so it has a sprite and text before any
 * OnOpen. Each OnOpen then replaces the data, the animated crew sprite and the labels, and sets
 * button and price visibility from the opening purpose. ReloadAttributes is the shared step that
 * copies CrewData fields into the labels.
 */
using UnityEngine;
using System;

namespace BellaRo {
    public class CrewDetailUIPage : UIPage {
        public enum Purpose {
            ViewOnly,
            ForBuying_FromCashStore,
        }

        /// <summary>
        /// Carries what OnOpen needs: the crew to show, why the page was opened, and the price in
        /// gems, which is displayed only for ForBuying_FromCashStore.
        /// </summary>
        public class CrewDetailUIPageArgument : UIPageArgument {
            public CrewData Data;
            public Purpose OpeningPurpose;
            public int Price;
        }

        public UILabel LblCrewName;
        public UILabel LblCrewDetailText;

        public UILabel LblAttibuteRace_Value;
        public UILabel LblAttibuteHP_Value;
        public UILabel LblAttibuteMoveSpeed_Value;
        public UILabel LblAttibuteRepairRate_Value;
        public UILabel LblAttibutePilotSkill_Value;
        public UILabel LblAttibuteGunnerSkill_Value;
        public UILabel LblAttibuteScientistSkill_Value;
        public UILabel LblAttibuteEngineerSkill_Value;

        public NGUIButtonEvent BttnBuy;

        public Transform CrewSpriteContainer;

        public GameObject PriceTag;
        public UILabel LblPrice;

        private FrameAnimator mCrewSprite;
        private CrewData mCrewData;
        private Purpose mPurpose;
        private int mPrice;

        private void Awake() {
            BttnBuy.OnClicked += BttnBuy_OnClicked;

            // Placeholder crew with style 101, so the sprite container and labels hold content
            // before OnOpen supplies real data.
            mCrewData = new CrewData();
            mCrewData.Style = 101;

            GameObject o = UnityEngine.Object.Instantiate(CrewData.GetCrewSpritePrefab(mCrewData.Style));
            mCrewSprite = o.GetComponent<FrameAnimator>();
            mCrewSprite.body.parent = CrewSpriteContainer;
            mCrewSprite.body.localPosition = Vector3.zero;
            mCrewSprite.body.localScale = Vector3.one;
            // The palette index is the style divided by 21 using integer division; for style 101
            // this gives 4, which the cast keeps as a byte.
            mCrewSprite.ColorPalette = (byte)(mCrewData.Style / 21);

            this.ReloadAttributes(mCrewData);
        }

        void BttnBuy_OnClicked(NGUIButtonEvent obj) {
            // Purchase is refused when the player's gems are below the price, matching the
            // Enable/Disable check done in OnOpen.
            if (mPrice > Game.Current.CurrentPlayerProfile.Gem)
                return;

            var crewName = mCrewData.CrewName;
        }

        void OnConfirmBuying(ConfirmDialogUI.ConfirmDialogResult result) {
            if (result.Answer) {
                InGameMenuController.Current.Back(true);
            } else {
                InGameMenuController.Current.Back(false);
            }
        }

        public override void OnOpen(UIPageArgument arg) {
            base.OnOpen(arg);

            // OnOpen expects a CrewDetailUIPageArgument; its fields are read directly after the
            // cast.
            var openArg = arg as CrewDetailUIPageArgument;

            mCrewData = openArg.Data;
            mPurpose = openArg.OpeningPurpose;
            mPrice = openArg.Price;

            GoogleAnalyticManager.current.TrackEvent("CrewDetail", "View", mCrewData.DatabaseKey, 1);

            // Destroys the sprite made by Awake or a previous open, so repeated opens leave a
            // single crew sprite under CrewSpriteContainer.
            if (mCrewSprite != null)
                Destroy(mCrewSprite.gameObject);

            // Same sprite setup as Awake, now using the style of the crew passed in.
            GameObject o = UnityEngine.Object.Instantiate(CrewData.GetCrewSpritePrefab(mCrewData.Style));
            mCrewSprite = o.GetComponent<FrameAnimator>();
            mCrewSprite.body.parent = CrewSpriteContainer;
            mCrewSprite.body.localPosition = Vector3.zero;
            mCrewSprite.body.localScale = Vector3.one;
            mCrewSprite.ColorPalette = (byte)(mCrewData.Style / 21);

            this.ReloadAttributes(mCrewData);
            
            // ViewOnly hides both the buy button and the price tag; a purpose outside the two enum
            // values leaves their visibility as it was.
            if(mPurpose == Purpose.ViewOnly) {
                BttnBuy.gameObject.SetActive(false);
                PriceTag.gameObject.SetActive(false);
            } else if(mPurpose == Purpose.ForBuying_FromCashStore) {
                PriceTag.gameObject.SetActive(true);
                LblPrice.text = mPrice.ToString();

                BttnBuy.gameObject.SetActive(true);

                // Buy is enabled when gems are at least the price: with price 50, 50 gems enables
                // it and 49 disables it. The gem count is read only here, when the page opens.
                if (Game.Current.CurrentPlayerProfile.Gem >= mPrice)
                    BttnBuy.GetComponent<SPCUIButton>().Enable();
                else
                    BttnBuy.GetComponent<SPCUIButton>().Disable();
            }
        }

        private void ReloadAttributes(CrewData data) {
            // Race comes from a two-step lookup, from style to character type to race, and is
            // shown by its enum name.
            var characterType = CrewData.GetCharacterTypeFromCrewStyle(data.Style);
            var race = CrewData.GetCrewRaceFromCharacterType(characterType).ToString();

            LblCrewName.text = data.CrewName;
            LblCrewDetailText.text = data.LongBriefText;

            LblAttibuteRace_Value.text = race;
            LblAttibuteHP_Value.text = data.BaseHealth.ToString();
            // Move speed is shown as fixed text instead of a CrewData value.
            LblAttibuteMoveSpeed_Value.text = "2";
		    LblAttibuteRepairRate_Value.text = data.BaseRepairRate.ToString();

            LblAttibutePilotSkill_Value.text = data.PilotSkillLevel.ToString();
            LblAttibuteEngineerSkill_Value.text = data.EngineeringSkillLevel.ToString();
            LblAttibuteGunnerSkill_Value.text = data.WeaponSkillLevel.ToString();
            LblAttibuteScientistSkill_Value.text = data.ScienceSkillLevel.ToString();
        }
    }
}
