/*
 * Drives a crew management screen for one ship. When opened with a CrewManagementUIPageArgument,
 * it rebuilds a grid of portrait slots sized to the larger of the ship's crew slot count and its
 * on-board crew count. Occupied slots get portraits, the rest get an empty placeholder, and all
 * slot items go to a drag-drop table. Tapping a slot looks up its crew through mButton_Crew, shows
 * that crew's stats, skill bars and animated model, and moves the highlight onto it. Dismiss and
 * transfer-to-hangar both lock the slots and ask for confirmation; on yes they remove the selected
 * crew, rebuild the list from the team and reselect the first crew. On close the page either runs
 * the dismiss callback or saves the hangar, depending on the purpose it was opened for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using BellaRo;

/// <summary>
/// Page listing a ship's on-board crews and letting the player select, dismiss or move one to the
/// hangar; its per-opening state is rebuilt in OnOpen.
/// </summary>
public class CrewManagementUIPage : UIPage
{
    // UIElements.
	public UIAtlas MainMenuAtlas;
	public UIAtlas CharacterPortraitAtlas;
	
	public UILabel LblCrewName;
    public UILabel LblCrewDetailText;
    public SPCUIButton BttnDismiss;
	public SPCUIButton BttnTransferToHangar;
	
	// CrewContainer
	public Transform CrewThumbnailContainer;
    /// <summary>
    /// Template thumbnail; it fills slot 0 itself and is cloned for every further slot in
    /// onLoadCrewThumbnails.
    /// </summary>
    public GameObject FirstCrewThumbnailGO;
	/// <summary>
	/// Reparented onto the selected thumbnail so it follows it, and parked under the crew table
	/// while the slots are rebuilt.
	/// </summary>
	public UISprite SelectedCrewHighlightSprite;
	
	// CrewAttriubutes
	public UILabel LblCrewHP;
	
	// Dismiss
	public UILabel LblDismissCrewMessage;
	
	// Technology
	public UILabel levelWpn;
    public UILabel levelPlt;
    public UILabel levelTch;
    public UILabel levelEng;

    /// <summary>
    /// Fill amounts are set by SkillFillAmountCal to the fraction of experience earned toward each
    /// skill's next level.
    /// </summary>
    public UISprite progressWpn;
    public UISprite progressPlt;
    public UISprite progressTch;
    public UISprite progressEng;

    // Private variables.
	private Ship mShip;
	/// <summary>
	/// Decides which crew is preselected, whether back navigation is blocked, and which callback
	/// OnClose runs.
	/// </summary>
	private Purpose mOpeningPurpose;
    /// <summary>
    /// Snapshot of the team's on-board crews in display order; index i matches thumbnail slot i in
    /// ReloadCrewThumbnails.
    /// </summary>
    private List<Crew> mOnBoardCrews;
    
	private Crew mSelectedCrew;
	
	/// <summary>
	/// Set only when the page is opened ForDismiss; invoked once and cleared in OnClose.
	/// </summary>
	private Action mFinishDismissExceeedingCrewCallback;
	/// <summary>
	/// Set only when the page is opened Regular; invoked once and cleared in OnClose after the
	/// hangar is saved.
	/// </summary>
	private Action mFinishCrewRefreshBadgesCallback;
	
	/// <summary>
	/// One sprite per slot, length mMaxCrews; slot 0 is FirstCrewThumbnailGO's own sprite.
	/// </summary>
	private UISprite[] mCrewThumbnailSprites;
    /// <summary>
    /// Maps an occupied thumbnail's GameObject to its crew; empty slots have no entry, so taps on
    /// them find nothing.
    /// </summary>
    private Dictionary<GameObject, Crew> mButton_Crew;

	private CrewDetailUIPage.CrewDetailUIPageArgument mCrewDetailPageArg;

    // Crew model.
    public Transform CrewSpriteContainer;
    /// <summary>
    /// Animated model of the selected crew; destroyed and re-instantiated on every selection
    /// change.
    /// </summary>
    private FrameAnimator mCrewSprite;

    // Crew table.
    public GameObject crewItemPrefab;
    public DragDropTableViewController crewTable;

    /// <summary>
    /// Set after a dismiss or transfer and reset on each OnOpen.
    /// </summary>
    private bool mHasDismissedCrews;
    /// <summary>
    /// Table items, one per slot; each thumbnail sprite is reparented under the item at the same
    /// index.
    /// </summary>
    private List<DragDropItemController> mCrews;
    /// <summary>
    /// Slot count: the larger of the ship's CrewSlot and its on-board crew count, so an over-full
    /// crew still gets one slot per crew.
    /// </summary>
    private int mMaxCrews;

    // Public enum.
	public enum Purpose
	{
		Regular,
		/// <summary>
		/// Opened to make the player reduce the crew; back is blocked until the team no longer
		/// exceeds its limit.
		/// </summary>
		ForDismiss
	}

    public class CrewManagementUIPageArgument : UIPageArgument
    {
        public Ship Ship;
        public Purpose OpeningPurpose;
        /// <summary>
        /// Used only when OpeningPurpose is ForDismiss.
        /// </summary>
        public Action FinishDismissExceedingCrewCallback;
        /// <summary>
        /// Used only when OpeningPurpose is Regular.
        /// </summary>
        public Action RefreshCrewBadgesCallback;
    }
	
	/// <summary>
	/// Awake runs once per component, so wiring the button handlers here keeps reopening the page
	/// from subscribing them twice.
	/// </summary>
	private void Awake()
	{
		mPageType = MenuPageType.CrewManagement;

        this.BttnDismiss.GetComponent<NGUIButtonEvent>().OnClicked += BttnDismiss_OnClicked;
		this.BttnTransferToHangar.GetComponent<NGUIButtonEvent>().OnClicked += BttnTransferToHangar_OnClicked;

		this.mCrewDetailPageArg = new CrewDetailUIPage.CrewDetailUIPageArgument();
	}

    #region - CrewThumbnails

    /// <summary>
    /// Tears down the previous opening's slots and builds fresh ones. It leaves mOnBoardCrews and
    /// mButton_Crew empty, so OnOpen must fill the list and then call ReloadCrewThumbnails.
    /// </summary>
    private void onLoadCrewThumbnails()
    {
        // Dereference the highlighter.
        this.SelectedCrewHighlightSprite.transform.parent = this.crewTable.transform;

        // Clear selected crew.
        this.mSelectedCrew = null;

        // Clear mButton_Crew dictionary.
        this.mButton_Crew = null;

        // The highlight was moved under the table first because it may be a child of one of these
        // items, which are destroyed here.
        if (this.mCrews != null)
        {
            for (int i = 0; i < this.mCrews.Count; i++)
            {
                Destroy(this.mCrews[i].gameObject);
            }

            this.mCrews.Clear();

            this.mCrews = null;
        }

        // Clear mOnBoardCrews.
        if (this.mOnBoardCrews != null)
        {
            this.mOnBoardCrews.Clear();
            this.mOnBoardCrews = null;
        }

        // Clear mCrewThumbnailSprites.
        if (this.mCrewThumbnailSprites != null)
        {
            this.mCrewThumbnailSprites = null;
        }

        // Calculate total crew.
        this.mMaxCrews = this.mShip.CrewSlot >= this.mShip.Team.CrewsOnBoard.Count ? this.mShip.CrewSlot : this.mShip.Team.CrewsOnBoard.Count;
        // Visible items per page is mMaxCrews clamped to 4..8; e.g. 3 slots give 4, 6 give 6, and
        // 10 give 8.
        int itemPerPage = this.mMaxCrews <= 4 ? 4 : this.mMaxCrews >= 8 ? 8 : this.mMaxCrews;

        // Up to 8 slots fit in one page, so scrolling is turned off.
        if (this.mMaxCrews <= 8)
        {
            this.crewTable.scrollView.enabled = false;
        }

        // Resize drag panel rect
        UIPanel dragPanel = this.crewTable.dragPanel.GetComponent<UIPanel>();
        this.crewTable.dragPanel.transform.localPosition = new Vector3(0f, -45f, 0f);
        // Panel width is 130 per visible item; e.g. 6 items give a 780 by 166 rect.
        dragPanel.SetRect(0f, 0, 130 * itemPerPage, 166f);

        // Create crew.
        this.mCrews = new List<DragDropItemController>();

        // Initialize mOnBoardCrews.
        this.mOnBoardCrews = new List<Crew>();

        // Create sprites.
        Vector3 p = Vector3.zero;
        this.mCrewThumbnailSprites = new UISprite[this.mMaxCrews];
        this.mCrewThumbnailSprites[0] = this.FirstCrewThumbnailGO.GetComponent<UISprite>();
        this.mCrewThumbnailSprites[0].enabled = true;

        // Clones are laid out four per row, 140 apart; e.g. slot 5 goes to x 140, y -140. These
        // positions are replaced once ReloadCrewThumbnails parents each sprite under its table
        // item.
        for (int i = 1; i < this.mCrewThumbnailSprites.Length; i++)
        {
            p.x = ((i % 4) * 140f);
            p.y = (i / 4) == 0 ? 0 : -140;

            GameObject crewContainer = GameObject.Instantiate(this.FirstCrewThumbnailGO, Vector3.zero, Quaternion.identity);
            crewContainer.transform.parent = this.CrewThumbnailContainer;
            crewContainer.transform.localPosition = p;
            crewContainer.transform.localScale = FirstCrewThumbnailGO.transform.localScale;
            this.mCrewThumbnailSprites[i] = crewContainer.GetComponent<UISprite>();
        }

        // Create Crew 
        for (int i = 0; i < this.mCrewThumbnailSprites.Length; i++)
        {
            // One table item per slot; dragging is disabled and taps go to
            // bttnCrewThumbnail_OnClicked.
            GameObject go = GameObject.Instantiate(this.crewItemPrefab);
            DragDropItemController crew = go.GetComponent<DragDropItemController>();
            crew.pressAndHoldDelay = 0.2f;
            crew.interactable = false;
            crew.enableDrag = false;
            crew.OnTouch += bttnCrewThumbnail_OnClicked;

            this.mCrews.Add(crew);
        }

        // Initialize mButton_Crew.
        this.mButton_Crew = new Dictionary<GameObject, Crew>(this.mMaxCrews);
    }

    /// <summary>
    /// Resolves a tapped item to a crew via its first child, the thumbnail sprite placed there by
    /// ReloadCrewThumbnails; taps on empty slots match no key and do nothing. A match selects the
    /// crew, refreshes the details and highlight, and clears its New badge.
    /// </summary>
    private void bttnCrewThumbnail_OnClicked(DragDropItemController obj)
    {
        if (this.mButton_Crew.ContainsKey(obj.transform.GetChild(0).gameObject))
        {
            SystemAudio.Instance.UISelect();

            // Fetch corrsponded crew.
            this.mSelectedCrew = this.mButton_Crew[obj.transform.GetChild(0).gameObject];

            // Refresh displayed attributes.
            this.RefreshDisplayAttributes(this.mSelectedCrew);

            // Set crew highlight sprite.
            this.SetSelectedCrewHighlightSprite(obj.transform);

            // Existance check of "New" badge.
            if (PlayerPrefsWrapper.ShowNewCrewBadge)
            {
                // The badge is the thumbnail's first child; hiding it and removing the name from
                // the stored list keeps it hidden on the next reload.
                string[] crewNames = PlayerPrefsWrapper.GetNewCrewBadgeList;
                foreach (string name in crewNames)
                {
                    if (name == this.mSelectedCrew.CrewName)
                    {
                        obj.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                        PlayerPrefsWrapper.RemoveNewCrewBadgeByName(this.mSelectedCrew.CrewName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Null hides the highlight; otherwise it is parented to the thumbnail so it moves with it,
    /// offset by (60, -60) and sized 142 square.
    /// </summary>
    private void SetSelectedCrewHighlightSprite(Transform crewThumbnail)
    {
        if (crewThumbnail != null)
        {
            this.SelectedCrewHighlightSprite.gameObject.SetActive(true);
            this.SelectedCrewHighlightSprite.transform.parent = crewThumbnail;
            this.SelectedCrewHighlightSprite.transform.localPosition = new Vector3(60f, -60f, 0f);
            this.SelectedCrewHighlightSprite.transform.localScale = Vector3.one;
            this.SelectedCrewHighlightSprite.width = 142;
            this.SelectedCrewHighlightSprite.height = 142;
        }
        else
        {
            this.SelectedCrewHighlightSprite.gameObject.SetActive(false);
        }
    }

    #endregion

    #region - On Button Functions

    /// <summary>
    /// Dismissing needs more than one crew aboard; with one or none it shows an error and stops.
    /// Otherwise every slot is locked while the dialog is up, and OnConfirmDismissCrew unlocks them
    /// whatever the answer.
    /// </summary>
    private void BttnDismiss_OnClicked(NGUIButtonEvent obj)
    {
        // Check if the on-board crews is only Captain.
        if (this.mShip.Team.CrewsOnBoard.Count <= 1)
        {
            SystemAudio.Instance.UIDisabled();

            ConfirmDialogUI.Instance.Show("Cannot [FF0000]dismiss[-] your crew. You need to have at least one crew on your ship.",
                ConfirmDialogUI.ConfirmTemplate.Error,
                null,
                ConfirmDialogUI.ButtonOptions.Ok);

            return;
        }

        for (int i = 0; i < this.mCrews.Count; i++)
        {
            this.mCrews[i].Lock();
        }

        SystemAudio.Instance.UIOk();

        ConfirmDialogUI.Instance.Show(string.Format("Are you sure you want to [FF0000]dismiss[-] {0}?", this.mSelectedCrew.CrewName),
                                        ConfirmDialogUI.ConfirmTemplate.Regular,
                                        this.OnConfirmDismissCrew,
                                        ConfirmDialogUI.ButtonOptions.YesNo);
    }

    /// <summary>
    /// Checks, in order, that more than one crew is aboard, that a crew is selected and that the
    /// hangar can take a crew. Each failure shows its own dialog and returns before any slot is
    /// locked.
    /// </summary>
    private void BttnTransferToHangar_OnClicked(NGUIButtonEvent obj)
    {
        if (this.mShip.Team.CrewsOnBoard.Count <= 1)
        {
            SystemAudio.Instance.UIDisabled();

            ConfirmDialogUI.Instance.Show("Cannot send your crew to Hanger. You need to have at least one crew on your ship.",
                                            ConfirmDialogUI.ConfirmTemplate.Error,
                                            null,
                                            ConfirmDialogUI.ButtonOptions.Ok);

            return;
        }

        if (this.mSelectedCrew == null)
        {
            SystemAudio.Instance.UIDisabled();

            ConfirmDialogUI.Instance.Show("Please select a crew.",
                                            ConfirmDialogUI.ConfirmTemplate.Regular,
                                            null,
                                            ConfirmDialogUI.ButtonOptions.Ok);

            return;
        }
        else if (!Hangar.Current.CanAddCrew())
        {
            SystemAudio.Instance.UIDisabled();

            ConfirmDialogUI.Instance.Show("Crew transfer is not allowed. Due to Hangar crew slot is already full.",
                                            ConfirmDialogUI.ConfirmTemplate.Warning,
                                            null,
                                            ConfirmDialogUI.ButtonOptions.Ok);

            return;
        }

        SystemAudio.Instance.UIOk();

        for (int i = 0; i < this.mCrews.Count; i++)
        {
            this.mCrews[i].Lock();
        }

        ConfirmDialogUI.Instance.Show(string.Format("Are you sure you want to send [00FFFF]{0}[-] to Hangar?", this.mSelectedCrew.CrewName),
                                        ConfirmDialogUI.ConfirmTemplate.Regular,
                                        (r) =>  {

                                                    for (int i = 0; i < this.mCrews.Count; i++)
                                                    {
                                                        this.mCrews[i].Unlock();
                                                    }

                                                    if (r.Answer)
                                                    {
                                                        // The list is rebuilt from the team after
                                                        // RemoveAgent so it reflects what the team holds
                                                        // now.
                                                        Game.Current.RemoveAgent(this.mSelectedCrew);

                                                        this.mOnBoardCrews.Clear();
                                                        for (int i = 0; i < mShip.Team.CrewsOnBoard.Count; i++)
                                                        {
                                                            Crew c = mShip.Team.CrewsOnBoard[i];
                                                            this.mOnBoardCrews.Add(c);
                                                        }

                                                        // A copy of the crew's data, not the Crew object, is
                                                        // added to the hangar.
                                                        CrewData cd = new CrewData();
                                                        cd.CopyFrom(this.mSelectedCrew.Data);
                                                        Hangar.Current.AddCrewData(cd);

                                                        // The first remaining crew becomes the selection;
                                                        // with none left, the details and highlight are
                                                        // cleared.
                                                        if (mOnBoardCrews.Count > 0)
                                                        {
                                                            this.mSelectedCrew = this.mOnBoardCrews[0];
                                                            this.ReloadCrewThumbnails();
                                                            this.RefreshDisplayAttributes(this.mSelectedCrew);
                                                            this.SetSelectedCrewHighlightSprite(this.mCrewThumbnailSprites[0].transform);
                                                        }
                                                        else
                                                        {
                                                            this.mSelectedCrew = null;
                                                            this.ReloadCrewThumbnails();
                                                            this.RefreshDisplayAttributes(this.mSelectedCrew);
                                                            this.SetSelectedCrewHighlightSprite(null);
                                                        }

                                                        // In dismiss mode, back navigation is restored and
                                                        // the message hidden only once the team no longer
                                                        // exceeds its limit.
                                                        if (this.mOpeningPurpose == Purpose.ForDismiss)
                                                        {
                                                            if (!this.mShip.Team.IsOnBoardCrewsExceed())
                                                            {
                                                                this.IsAllowBack = true;
                                                                this.LblDismissCrewMessage.gameObject.SetActive(false);
                                                            }
                                                        }

                                                        this.mHasDismissedCrews = true;

                                                        SystemAudio.Instance.RepairNow();

                                                        // Unlike OnConfirmDismissCrew, a transfer saves game
                                                        // data right away.
                                                        Game.Current.SaveData();
                                                    }
                                                },
                                        ConfirmDialogUI.ButtonOptions.YesNo);


    }

    private void OnCheckOnlyOneDismissCrew(ConfirmDialogUI.ConfirmDialogResult result)
    {
        Debug.Log("Hello Worlds");
    }

    /// <summary>
    /// Handles the dismiss dialog. It always unlocks the slots; on yes it removes the selected
    /// crew, rebuilds the list from the team and selects the first crew. In dismiss mode it also
    /// unblocks back once the team fits. No save is made here.
    /// </summary>
    private void OnConfirmDismissCrew(ConfirmDialogUI.ConfirmDialogResult result)
    {
        for (int i = 0; i < this.mCrews.Count; i++)
        {
            this.mCrews[i].Unlock();
        }

        if (result.Answer)
        {
            Game.Current.RemoveAgent(this.mSelectedCrew);

            this.mOnBoardCrews.Clear();
            for (int i = 0; i < mShip.Team.CrewsOnBoard.Count; i++)
            {
                Crew c = mShip.Team.CrewsOnBoard[i];
                this.mOnBoardCrews.Add(c);
            }

            this.mSelectedCrew = this.mOnBoardCrews[0];
            this.ReloadCrewThumbnails();
            this.RefreshDisplayAttributes(this.mSelectedCrew);
            this.SetSelectedCrewHighlightSprite(this.mCrewThumbnailSprites[0].transform);

            if (this.mOpeningPurpose == Purpose.ForDismiss)
            {
                if (!this.mShip.Team.IsOnBoardCrewsExceed())
                {
                    this.IsAllowBack = true;
                    this.LblDismissCrewMessage.gameObject.SetActive(false);
                }
            }

            this.mHasDismissedCrews = true;

            SystemAudio.Instance.RepairNow();
        }
    }

    #endregion

    #region - UIPage Method

    /// <summary>
    /// Reads the argument, which is expected to be a CrewManagementUIPageArgument, then rebuilds
    /// the slot grid and snapshots the team's on-board crews. The initial selection is the last
    /// crew when opened ForDismiss and the first otherwise.
    /// </summary>
    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);

        CrewManagementUIPage.CrewManagementUIPageArgument crewManagementArg = arg as CrewManagementUIPage.CrewManagementUIPageArgument;
        this.mShip = crewManagementArg.Ship;
        this.mOpeningPurpose = crewManagementArg.OpeningPurpose;

        this.onLoadCrewThumbnails();

        for (int i = 0; i < this.mShip.Team.CrewsOnBoard.Count; i++)
        {
            Crew c = this.mShip.Team.CrewsOnBoard[i];
            // Each crew is updated from its own Data before it is listed and displayed.
            c.UpdateToCrewData(c.Data);

            this.mOnBoardCrews.Add(c);
        }

        if (this.mOnBoardCrews.Count > 0)
        {
            // E.g. with 3 crews aboard, ForDismiss selects index 2 and Regular selects index 0;
            // the same index picks the highlighted thumbnail below.
            this.mSelectedCrew = mOnBoardCrews[mOpeningPurpose == Purpose.ForDismiss ? this.mOnBoardCrews.Count - 1 : 0];
        }

        this.ReloadCrewThumbnails();
        this.RefreshDisplayAttributes(this.mSelectedCrew);
        if (this.mSelectedCrew != null)
        {
            this.SetSelectedCrewHighlightSprite(this.mCrewThumbnailSprites[mOpeningPurpose == Purpose.ForDismiss ? this.mOnBoardCrews.Count - 1 : 0].transform);
            this.BttnDismiss.gameObject.SetActive(true);
            this.BttnTransferToHangar.gameObject.SetActive(true);
        }
        else
        {
            this.SetSelectedCrewHighlightSprite(null);
            this.BttnDismiss.gameObject.SetActive(false);
            this.BttnTransferToHangar.gameObject.SetActive(false);
        }

        this.mHasDismissedCrews = false;

        // ForDismiss blocks the back action and shows the dismiss message until enough crew leave.
        if (this.mOpeningPurpose == Purpose.ForDismiss)
        {
            this.mFinishDismissExceeedingCrewCallback = crewManagementArg.FinishDismissExceedingCrewCallback;

            this.IsAllowBack = false;
            this.LblDismissCrewMessage.gameObject.SetActive(true);
        }
        else
        {
            this.mFinishDismissExceeedingCrewCallback = null;
        }

        // Only the current purpose's callback is kept; the other is nulled so OnClose cannot run a
        // stale one from an earlier opening.
        if (this.mOpeningPurpose == Purpose.Regular)
        {
            this.mFinishCrewRefreshBadgesCallback = crewManagementArg.RefreshCrewBadgesCallback;
        }
        else
        {
            this.mFinishCrewRefreshBadgesCallback = null;
        }

		// Beg : Procedure Learn
        if (Game.Current.CurrentPlayerProfile.OverallProgress <= 5.25f)
        {
            // While overall progress is at or below 5.25, the page shows a dismiss prompt, hides
            // the transfer button and moves the dismiss button to x 0.
            this.LblDismissCrewMessage.text = "Please dismiss your crew.";
            this.BttnTransferToHangar.gameObject.SetActive(false);
            this.BttnDismiss.transform.localPosition = new Vector3(0f, BttnDismiss.transform.localPosition.y, 0f);
        }
		// End
    }

    /// <summary>
    /// Clears every New badge and empties the crew list, then runs the purpose-specific ending.
    /// ForDismiss calls its callback; Regular saves the hangar and the ship's team before calling
    /// the badge refresh callback. Each callback runs at most once per opening and is then cleared.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();

        // Dereference the playerprefs for crews : New Badge.
        BellaRo.PlayerPrefsWrapper.RemoveAllNewCrewBadge();

        // Clear on-board crews.
        this.mOnBoardCrews.Clear();

        if (this.mOpeningPurpose == Purpose.ForDismiss)
        {
            // Callback.
            if (this.mFinishDismissExceeedingCrewCallback != null)
            {
                this.mFinishDismissExceeedingCrewCallback();
                this.mFinishDismissExceeedingCrewCallback = null;
            }
        }
        else if (this.mOpeningPurpose == Purpose.Regular)
        {
            Hangar.Current.Save();
            Hangar.Current.SaveTeam(this.mShip.Team, this.mShip.Team.ReferenceGuid);

            // Callback.
            if (this.mFinishCrewRefreshBadgesCallback != null)
            {
                this.mFinishCrewRefreshBadgesCallback();
                this.mFinishCrewRefreshBadgesCallback = null;
            }
        }
    }

    #endregion

    #region - HELPER METHODS

    /// <summary>
    /// With a crew, shows its details and replaces the model with a fresh instance of its style's
    /// prefab. With null, clears the details and destroys the model.
    /// </summary>
    private void RefreshDisplayAttributes(Crew crew)
    {
        if (crew != null)
        {
            this.SetCrewDetail(crew.Data);

            if (this.mCrewSprite != null)
            {
                GameObject.Destroy(this.mCrewSprite.gameObject);
            }

            // CrewModel.
            GameObject p = GameObject.Instantiate(CrewData.GetCrewSpritePrefab(crew.Style));
            this.mCrewSprite = p.GetComponent<FrameAnimator>();

            this.mCrewSprite.body.parent = this.CrewSpriteContainer;
            this.mCrewSprite.body.localPosition = Vector3.zero;
            this.mCrewSprite.body.localScale = Vector3.one;

            // Palette is the style divided by 21; e.g. style 42 gives palette 2.
            this.mCrewSprite.ColorPalette = crew.Style / 21;
        }
        else
        {
            this.SetCrewDetail(null);

            // CrewModel.
            if (this.mCrewSprite != null)
            {
                GameObject.Destroy(this.mCrewSprite.gameObject);
                this.mCrewSprite = null;
            }
        }
    }

    /// <summary>
    /// Fills the detail panel from data; when data is null it resets the panel to placeholders and
    /// disables both action buttons.
    /// </summary>
    private void SetCrewDetail(CrewData data)
    {
        if (data == null)
        {
            this.LblCrewName.text = "No crew selected";
            this.LblCrewDetailText.text = "-";

            this.LblCrewHP.text = "Race: -    HP :  -";

            levelWpn.text = "0";
            levelPlt.text = "0";
            levelTch.text = "0";
            levelEng.text = "0";

            progressWpn.fillAmount = 0f;
            progressPlt.fillAmount = 0f;
            progressTch.fillAmount = 0f;
            progressEng.fillAmount = 0f;

            this.BttnDismiss.Disable();
			this.BttnTransferToHangar.Disable ();
        }
        else
        {
            this.LblCrewName.text = data.CrewName;
            this.LblCrewDetailText.text = data.ShortBriefText;

            // Only a positive bonus is shown, in green after the base value; e.g. base 100 and
            // health 120 show "100 +20".
            int bonusHP = data.Health - data.BaseHealth;
            this.LblCrewHP.text = string.Format("Race: {0}    HP : {1} {2}",	CrewData.GetCrewRaceFromCharacterType(CrewData.GetCharacterTypeFromCrewStyle(data.Style)),
                                                                                data.BaseHealth,
                                                                                bonusHP > 0 ? string.Format("[00ff22]+{0}[-]", bonusHP) : string.Empty);

            levelWpn.text = data.WeaponSkillLevel.ToString();
            levelPlt.text = data.PilotSkillLevel.ToString();
            levelTch.text = data.ScienceSkillLevel.ToString();
            levelEng.text = data.EngineeringSkillLevel.ToString();

            this.SkillFillAmountCal(progressWpn, data.WeaponSkillLevel, data.WeaponSkillExperience);
            this.SkillFillAmountCal(progressPlt, data.PilotSkillLevel, data.PilotSkillExperience);
            this.SkillFillAmountCal(progressTch, data.ScienceSkillLevel, data.ScienceSkillExperience);
            this.SkillFillAmountCal(progressEng, data.EngineeringSkillLevel, data.EngineeringSkillExperience);

            this.BttnDismiss.Enable();
			this.BttnTransferToHangar.Enable ();
        }
    }

    /// <summary>
    /// Bar fill is the share of experience earned within the current level, and level 10 or above
    /// shows a full bar. E.g. if levels 2 and 3 need 100 and 300 experience, exp 150 at level 2
    /// gives (150-100)/(300-100) = 0.25. Experience below the level's threshold clamps to 0.
    /// </summary>
    private void SkillFillAmountCal(UISprite sprite, byte level, int exp)
    {
        if (level >= 10f)
        {
            sprite.fillAmount = 1f;
        }
        else
        {
            float levelExpFrom = CrewData.CalculateRequiredExperienceForLevel(level);
            float levelExpTo = CrewData.CalculateRequiredExperienceForLevel(level + 1) - levelExpFrom;
            float levelExpActive = Mathf.Max(0, exp - levelExpFrom);

            sprite.fillAmount = levelExpActive / levelExpTo;
        }
    }

    /// <summary>
    /// Fills the first slots with the on-board crews' portraits in list order and the rest with the
    /// empty cargo_item sprite, recording crew slots in mButton_Crew. It then reparents each sprite
    /// under its table item and hands the items to the table. mCrewThumbnailSprites must hold at
    /// least as many entries as mOnBoardCrews.
    /// </summary>
    private void ReloadCrewThumbnails()
    {
        int onBoardCrews = this.mOnBoardCrews.Count;
        int i = 0;

        // Cleared first so the rebuilt pairs replace the old ones; Dictionary.Add throws on a
        // sprite key that is already present.
        this.mButton_Crew.Clear();

        for (i = 0; i < onBoardCrews; i++)
        {
            UISprite sprite = this.mCrewThumbnailSprites[i];
            sprite.gameObject.SetActive(true);

            sprite.atlas = this.CharacterPortraitAtlas;
            sprite.spriteName = Crew.GetCrewPortraitSpriteName(this.mOnBoardCrews[i].characterType, this.mOnBoardCrews[i].colorPalette.ToString());

            // The New badge is turned on for names in the stored list and turned off for every
            // crew when badges are not shown. A crew not in the list keeps whatever state its
            // badge already had.
            if (PlayerPrefsWrapper.ShowNewCrewBadge)
            {
                string[] crewNames = PlayerPrefsWrapper.GetNewCrewBadgeList;
                foreach (string name in crewNames)
                {
                    if (name == this.mOnBoardCrews[i].CrewName)
                    {
                        sprite.transform.GetChild(0).gameObject.SetActive(true);
                    }
                }
            }
            else if (sprite.transform.GetChild(0).gameObject.activeSelf)
            {
                sprite.transform.GetChild(0).gameObject.SetActive(false);
            }

            // Record button and crew.
            this.mButton_Crew.Add(sprite.gameObject, this.mOnBoardCrews[i]);
        }

        // Empty slots get no dictionary entry, so taps on them are ignored.
        for (i = onBoardCrews; i < this.mMaxCrews; i++)
        {
            UISprite sprite = this.mCrewThumbnailSprites[i];
            sprite.gameObject.SetActive(true);

            sprite.atlas = this.MainMenuAtlas;
            sprite.spriteName = "cargo_item";
            sprite.transform.GetChild(0).gameObject.SetActive(false);
        }

        // Position (0, 0, 10) places each sprite on its item, replacing the grid position it got
        // when it was created.
        for (i = 0; i < this.mCrews.Count; i++)
        {
            this.mCrewThumbnailSprites[i].transform.parent = this.mCrews[i].transform;
            this.mCrewThumbnailSprites[i].transform.localPosition = new Vector3(0f, 0f, 10f);
            this.mCrewThumbnailSprites[i].transform.localScale = Vector3.one;
        }

        this.crewTable.SetItems(this.mCrews);
    }

    #endregion
}
