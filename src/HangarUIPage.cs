/*
 * Hangar menu page whose three buttons each play the confirm sound and push a sub-page onto the
 * in-game menu controller. The crew and cargo buttons pass argument objects that are created once
 * in Awake and refilled with the current team or ship on every click.
 */
using UnityEngine;

public class HangarUIPage : UIPage
{
	public NGUIButtonEvent BttnShipMng;
    public NGUIButtonEvent BttnCargoMng;
    public NGUIButtonEvent BttnCrewMng;
    
    /// <summary>
    /// Reused on each cargo click, with Ship overwritten just before navigating, so the target page
    /// always sees the ship current at click time.
    /// </summary>
    private HangarCargoMngUIPage.HangarCargoMngUIPageArgument mHangarCargoMngUIPageArgument;
    private CrewTransferUIPage.CrewTransferUIPageArgument mHangarCrewTransferUIPageArgument;

    private void Awake()
    {
        this.mPageType = UIPage.MenuPageType.Hangar;
        this.BttnCargoMng.OnClicked += BttnCargoMng_OnClicked;
        this.BttnCrewMng.OnClicked += BttnCrewMng_OnClicked;
        this.BttnShipMng.OnClicked += BttnShipMng_OnClicked;
        this.mHangarCargoMngUIPageArgument = new HangarCargoMngUIPage.HangarCargoMngUIPageArgument();
        this.mHangarCrewTransferUIPageArgument = new CrewTransferUIPage.CrewTransferUIPageArgument();
    }

    void BttnShipMng_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        // No argument is passed, so the ship page receives null in OnOpen.
        InGameMenuController.Current.Next(UIPage.MenuPageType.HangarShipMng, null);
    }

    void BttnCrewMng_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        this.mHangarCrewTransferUIPageArgument.Team = Game.Current.Team;
        InGameMenuController.Current.Next(UIPage.MenuPageType.HangarCrewTransfer, this.mHangarCrewTransferUIPageArgument);
    }

    private void BttnCargoMng_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        this.mHangarCargoMngUIPageArgument.Ship = Game.Current.Team.Ship;
        InGameMenuController.Current.Next(UIPage.MenuPageType.HangarCargoMng, this.mHangarCargoMngUIPageArgument);
    }

    public override void OnOpen(UIPageArgument arg)
    {
	    base.OnOpen (arg);
    }
}
