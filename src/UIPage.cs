/*
 * Base class for menu pages. Subclasses set mPageType and override the virtual hooks. By default
 * the hooks report page opens and scene changes to the analytics manager and re-enable menu input.
 */
using UnityEngine;

public class UIPage : BellaRoBaseMonoBehavior
{
    public string PageName;

    public UIPanel mainPanel;
    /// <summary>
    /// Stays at the first enum value, MainMenu, unless a subclass assigns it.
    /// </summary>
    protected MenuPageType mPageType;
    public bool IsAllowBack { get; protected set; }

    public bool PlayBackTransition = true; // play an animation when navigate back to this page   

    public MenuPageType PageType
    {
        get
        {
            return this.mPageType;
        }
    }

    public enum MenuPageType
    {
        MainMenu,
        Settings,
        Cargo,
        ItemDetail,
        Confirmation,
        CrewManagement,
        CrewDetail,
        Shop,
        ModuleInstall,
        Hangar,
        HangarShipMng,
        HangarCargoMng,
        HangarCrewTransfer,
        ShipDetail,
        Maintenance,
        ShipStore,
        CashStore,
        Bank,
        StarGate,
        AccountMng,
        AdventureBook,
        Gajapong,
    }

    /// <summary>
    /// This function invoked when UI plays open transition and becomes visible.
    /// </summary>
    public virtual void OnOpen(UIPageArgument arg)
    {
        // Back navigation becomes allowed when the page opens; subclasses can clear it through the
        // protected setter.
        IsAllowBack = true;

        GoogleAnalyticManager.current.TrackUIOpen(PageName);
    }

    public virtual void OnBeforeNavigate(MenuPageType toPage)
    {
        return;
    }

    public virtual void OnNavigateBackTo(UIPageNavigateBackArgument arg)
    {
        InGameMenuController.Current.EnableInput();

        // The scene tracker gets the page name with a "UI_" prefix.
        GoogleAnalyticManager.current.SetSceneTrackerTo("UI_" + PageName);
    }

    public virtual void OnClose()
    {
        // Closing a page sets the scene tracker back to "Battle".
        GoogleAnalyticManager.current.SetSceneTrackerTo("Battle");
    }

    public virtual void DidTransitionEnd()
    {
        InGameMenuController.Current.EnableInput();
    }
}
