/*
 * Drives the in-game menu: it loads page prefabs on demand, keeps one instance per page type, and
 * moves between them with fade-and-scale transitions. Open fades in the background and shows a
 * first page. Next pushes the current page onto a stack and shows another, while Back pops that
 * stack or closes the whole menu when it is empty. Open, Next and the default Back lock input
 * through InputWrapper and unlock it once the new page is in place. Pages are called through
 * OnOpen, OnBeforeNavigate, OnClose, OnNavigateBackTo and DidTransitionEnd, and Back can be
 * swapped for a caller-supplied coroutine.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BellaRo;

public class InGameMenuController : BellaRoBaseMonoBehavior
{
    /// <summary>
    /// Custom back handler that receives the current page's IsAllowBack and returns a coroutine,
    /// which Back starts in place of the default stack pop.
    /// </summary>
    public delegate IEnumerator OverriddenNavigateBackBehaviorHandlerDelegate(bool isAllowBack);

    /// <summary>
    /// Raised at the very end of Close, after the menu has been hidden and the page stack cleared.
    /// </summary>
    public event System.Action OnClosed;

    // Cached Resource
    public const string UIPAGE_PREFAB_PATH = "Prefab/UI/InGameMenu/";
    // Child Object
    public UIPanel BackgroundPanel;
    public UIPanel HeaderPanel;
    public Transform MenuBackgroundUIPanel;
    public NavigationPanelUI NavigationPanel;

    /// <summary>
    /// Singleton set in Awake. A second controller destroys itself, and __DestroySelf__ sets this
    /// back to null so that a new one can register.
    /// </summary>
    public static InGameMenuController Current = null;

    // Current On Display Page
    private UIPage mCurrentPage;

    public UIPage CurrentPage
    {
        get
        {
            return this.mCurrentPage;
        }
    }

    // For Private Non-Exclusive Use 
    public UIPage.MenuPageType PreviousPageType
    {
        // Set only by Close, to the type of the page that was showing when the menu closed.
        get
        {
            return this.previousPageType;
        }
    }

    /// <summary>
    /// True from the end of StepOpen until Close. While it is false, Next hands over to Open.
    /// </summary>
    public bool IsVisible { get; private set; }

    // Page & Behavior Management
    private UIPage.MenuPageType previousPageType;
    /// <summary>
    /// Holds the pages left by Next, with the most recent on top. Back pops from here, and Close
    /// and ClearStackedPages empty it.
    /// </summary>
    private Stack<UIPage> mStackedPages;

    // By Design: How do we find out if this page has been cached before? -- Using Dictionary
    private Dictionary<UIPage.MenuPageType, UIPage> mPages;

    // Overridden Navigate Back Behavior Section
    private bool mIsOverriddenNavigateBackBehavior;
    /// <summary>
    /// Used by Back only when the flag above is true. The settings button also refuses to open
    /// Settings whenever this is non-null.
    /// </summary>
    private OverriddenNavigateBackBehaviorHandlerDelegate mOverriddenNavigateBackBehaviorHandler;
    /// <summary>
    /// One instance is reused for every default back navigation, and its Argument is reset to null
    /// after being delivered.
    /// </summary>
    private UIPageNavigateBackArgument mNavigateBackArgument;

	// Cash Store Arg
	CashStoreUIPage.CashStoreUIPageArgument mCashStorePageArgument;

    void Awake()
    {
        // A controller that registered earlier wins, so this duplicate is destroyed before it
        // touches any state or subscribes to buttons.
        if (Current != null)
        {
            DestroyImmediate(this.gameObject);
            Debug.Log("Duplicate InGameMenuController object");
            return;
        }

        Current = this;
        // These are initial capacities only, and both collections grow as pages are created or
        // stacked.
        this.mStackedPages = new System.Collections.Generic.Stack<UIPage>(8);
        this.mPages = new System.Collections.Generic.Dictionary<UIPage.MenuPageType, UIPage>(4);
        this.mIsOverriddenNavigateBackBehavior = false;
        this.mNavigateBackArgument = new UIPageNavigateBackArgument();

        // Argument creation
        this.mCashStorePageArgument = new CashStoreUIPage.CashStoreUIPageArgument();

        this.NavigationPanel.BttnBack.OnClicked += NavigationPanelBttnBack_OnClicked;
        this.NavigationPanel.BttnSettings.OnClicked += NavigationPanelBttnSettings_OnClicked;
    }
	
    /// <summary>
    /// Returns the cached page of the given type, loading and caching it first if needed.
    /// </summary>
    /// <param name="pageType">Page type.</param>
    private UIPage GetOrCreateUIPage(UIPage.MenuPageType pageType)
    {
        // Each page type is loaded and instantiated at most once while its component is cached,
        // and later calls return that same instance.
        UIPage page = null;
        if (this.mPages.ContainsKey(pageType) == false)
        {
            GameObject prefab = null;

            // Each case maps a page type to a prefab name under UIPAGE_PREFAB_PATH. For example,
            // Hangar loads "Prefab/UI/InGameMenu/HangarUIPage".
            switch (pageType)
            {
                case UIPage.MenuPageType.MainMenu:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "MainMenuUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Settings:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "SettingsUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Cargo:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "CargoUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.ItemDetail:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "ItemDetailUIPage") as GameObject;
                    break;
				case UIPage.MenuPageType.Confirmation:
	                prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "ConfirmUIPage") as GameObject;
	                break;
                case UIPage.MenuPageType.CrewManagement:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "CrewManagementUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.CrewDetail:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "CrewDetailUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Shop:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "ShopUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.ModuleInstall:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "ModuleInstallingUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Hangar:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "HangarUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.HangarShipMng:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "HangarShipMngUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.ShipDetail:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "ShipDetailUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.HangarCargoMng:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "HangarCargoMngUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.HangarCrewTransfer:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "CrewTransferUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Maintenance:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "MaintenanceUIPage") as GameObject;
                    break;
				case UIPage.MenuPageType.ShipStore:
					prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "ShipStoreUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.CashStore:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "CashStoreUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Bank:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "BankUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.StarGate:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "StarGateUIPage") as GameObject;
                    break;
				case UIPage.MenuPageType.AccountMng:
					prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "AccountMngUIPage") as GameObject;
					break;
                case UIPage.MenuPageType.AdventureBook:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "AdventureBookUIPage") as GameObject;
                    break;
                case UIPage.MenuPageType.Gajapong:
                    prefab = Resources.Load(InGameMenuController.UIPAGE_PREFAB_PATH + "GajapongUIPage") as GameObject;
                    break;
            }

            GameObject instanceOfPage = GameObject.Instantiate(prefab) as GameObject;
            page = instanceOfPage.GetComponent<UIPage>();
            // The page is cached only when the instance carries a UIPage component. Otherwise null
            // is returned and the instance stays under this controller, inactive.
            if (page != null)
            {
                this.mPages.Add(pageType, page);
            }

            // Each page is parented at the controller's origin and starts inactive, so it only
            // appears through Open, Next or a Back that pops it.
            instanceOfPage.transform.parent = this.transform;
            instanceOfPage.transform.localPosition = Vector3.zero;
            instanceOfPage.SetActive(false);
            prefab = null;
        }
        else
        {
            page = this.mPages[pageType];
        }

        return page;
    }
	
    /// <summary>
    /// This is a lookup only. Unlike GetOrCreateUIPage, it never loads a prefab, and it returns
    /// null with a log line for a type that has not been created yet.
    /// </summary>
    public UIPage GetPage(UIPage.MenuPageType pageType)
    {
        if(!mPages.ContainsKey(pageType)) 
        {
            Debug.Log("There still no " + pageType.ToString() + " in Pages");
            return null;
        }

        return mPages[pageType];
    }

    /// <summary>
    /// Opens the specified page
    /// </summary>
    public Coroutine Open(UIPage.MenuPageType pageType, UIPageArgument arg)
    {
        // The page is created synchronously before the coroutine starts, so a caller can yield on
        // the returned Coroutine to wait for the whole opening sequence.
        UIPage page = this.GetOrCreateUIPage(pageType);
        return StartCoroutine(this.StepOpen(page, arg));
    }

    /// <summary>
    /// Opening sequence: input is turned off, the background fades in, then a 0.2 s pause, the
    /// scanline, and a 0.25 s pause. The page is then activated, filled by OnOpen and faded in
    /// before input returns.
    /// </summary>
    private IEnumerator StepOpen(UIPage page, UIPageArgument arg)
    {
		this.DisableInput();
		

        if (this.NavigationPanel.gameObject.activeSelf == false)
        {
            this.NavigationPanel.gameObject.SetActive(true);
        }

        // This branch runs when Open is called while a page is already showing. That page is only
        // deactivated: it gets no OnClose and is not pushed onto the stack.
        if (this.mCurrentPage != null)
        {
            this.mCurrentPage.gameObject.SetActive(false);
        }

        this.ShowBackground();
        // The background fades at 3 per second, about 0.33 s at a steady frame rate. This 0.2 s
        // wait plus the later 0.25 s wait together outlast that fade, so it has normally finished
        // before the page appears.
        yield return new WaitForSeconds(0.2f);

        this.PlayScanLine();
        yield return new WaitForSeconds(0.25f);

        page.gameObject.SetActive(true);

        // The page is activated first so its components are live when OnOpen fills them, and it is
        // filled before the fade starts.
        page.OnOpen(arg);
        yield return this.ShowPage(page);

        // CurrentPage changes only after the fade completes, so during the transition it still
        // refers to the previous page, or to null on the first open.
        this.mCurrentPage = page;
        this.ManageScreenName(this.mCurrentPage);

        this.ManageNavigationFooter(this.mCurrentPage.PageType);
        
        this.IsVisible = true;
        
        
        
        // Restores the mask that DisableInput saved at the top of StepOpen.
        this.EnableInput();
    }

    /// <summary>
    /// Holds the mask captured by the latest DisableInput call, and EnableInput restores from it.
    /// </summary>
    private byte savedInputMask;

    public void DisableInput()
    {
        // The current mask is saved first, then 0xFF disables every bit of the byte mask.
        this.savedInputMask = InputWrapper.InputMask;
        InputWrapper.SetDisable(0xFF);
    }

    public void EnableInput()
    {
        InputWrapper.SetEnableOnly(this.savedInputMask);
        // After the saved mask is restored, the bit with value 16 is enabled on top of it,
        // whatever the saved mask held.
        InputWrapper.SetEnable(16);
    }

    /// <summary>
    /// Drops the back history without touching the current page, so the next default Back closes
    /// the menu.
    /// </summary>
    public void ClearStackedPages()
    {
        this.mStackedPages.Clear();
    }

    /// <summary>
    /// Hides the whole menu: the current page gets OnClose and is deactivated, the stack is
    /// emptied, the navigation panel and background are turned off, and OnClosed fires last. A
    /// current page must exist, because its type is read first.
    /// </summary>
    public void Close()
    {
        this.previousPageType = this.mCurrentPage.PageType;

        this.mCurrentPage.OnClose();
        this.mCurrentPage.gameObject.SetActive(false);

        this.mStackedPages.Clear();
        this.mCurrentPage = null;

        this.NavigationPanel.gameObject.SetActive(false);

        if (this.BackgroundPanel.gameObject.activeSelf == true)
        {
            this.BackgroundPanel.gameObject.SetActive(false);
        }

        this.IsVisible = false;

        if (this.OnClosed != null)
        {
            this.OnClosed();
        }
    }

	/// <summary>
	/// Destroys the controller at once and clears Current so that a later controller's Awake can
	/// register.
	/// </summary>
	public void __DestroySelf__()
	{
		DestroyImmediate(this.gameObject);
		Current = null;
	}


    /// <summary>
    /// The argument is wrapped in the shared UIPageNavigateBackArgument and reaches the previous
    /// page through OnNavigateBackTo. When an override is installed, the argument is ignored and
    /// input is left as it is.
    /// </summary>
    public Coroutine Back(object argument = null)
    {
        if (this.mIsOverriddenNavigateBackBehavior == true
            && this.mOverriddenNavigateBackBehaviorHandler != null)
        {
            return this.StartCoroutine(this.mOverriddenNavigateBackBehaviorHandler(this.mCurrentPage.IsAllowBack));
        }

        this.mNavigateBackArgument.Argument = argument;
        // Input is locked here, and DefaultNavigateBackBehavior turns it back on in every path.
        this.DisableInput();
        return this.StartCoroutine(this.DefaultNavigateBackBehavior(this.mCurrentPage.IsAllowBack));
    }

    /// <summary>
    /// Has three outcomes: if back is not allowed, input is re-enabled and nothing else happens; a
    /// non-empty stack swaps back to the previous page; an empty stack closes the menu.
    /// </summary>
    private IEnumerator DefaultNavigateBackBehavior(bool isAllowBack)
    {
        if (isAllowBack == false)
        {
            Debug.Log("InGameMenuController - Back button is not allowed");
            this.EnableInput();
            yield break;
        }

        if (this.mStackedPages.Count > 0)
        {
            byte savedInputMask = InputWrapper.InputMask;
            InputWrapper.SetDisable(0xFF);

            // Recorded before the swap so the page returned to can tell which page it came back
            // from.
            this.mNavigateBackArgument.BackFromPageType = this.mCurrentPage.PageType;
            this.mCurrentPage.OnClose();
            // Read before the swap, so both the hide and the show in this back step follow the
            // setting of the page being left, not the page returned to.
            bool playTransition = this.mCurrentPage.PlayBackTransition;

            if (playTransition == true)
            {
                this.PlayScanLine();

                // The hide runs as its own coroutine with an empty callback and deactivates the
                // page itself when its fade ends. The 0.25 s wait matches its rate of 4 per
                // second.
                this.HidePage(this.mCurrentPage, delegate(UIPage p)
                {
                });

                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                this.mCurrentPage.gameObject.SetActive(false);
            }

            // The popped page is reactivated before the fade so that ShowPage animates a live
            // page. The other branch snaps alpha and scale straight to their final values.
            this.mCurrentPage = this.mStackedPages.Pop();
            this.mCurrentPage.gameObject.SetActive(true);

            // Input is turned fully back on before the returning page's fade, so the page accepts
            // input while it is still fading in.
            InputWrapper.SetEnable(0xFF);

            if (playTransition == true)
            {
                yield return this.ShowPage(this.mCurrentPage);
            }
            else
            {
                this.mCurrentPage.mainPanel.alpha = 1;
                this.mCurrentPage.mainPanel.cachedTransform.localScale = Vector3.one;
            }

            
            
            // Every page returned to gets OnNavigateBackTo, but the shared argument is passed only
            // when a payload was given. The payload is then cleared so it does not carry into the
            // next back step.
            if (this.mNavigateBackArgument.Argument != null)
            {
                this.mCurrentPage.OnNavigateBackTo(this.mNavigateBackArgument);
                this.mNavigateBackArgument.Argument = null;
            }
            else
            {
                this.mCurrentPage.OnNavigateBackTo(null);
            }

            this.ManageScreenName(this.mCurrentPage);
            this.ManageNavigationFooter(this.mCurrentPage.PageType);
        }
        else
        {
            // With nothing left to go back to, input is restored first and then the whole menu
            // closes.
            this.EnableInput();
            this.Close();
        }
    }

    /// <summary>
    /// This overload always plays the scanline and fade transition.
    /// </summary>
    public Coroutine Next(UIPage.MenuPageType pageType, UIPageArgument arg)
    {
        UIPage page = this.GetOrCreateUIPage(pageType);
        return this.StartCoroutine(this.Next(page, arg, true));
    }
    
    public Coroutine Next(UIPage.MenuPageType pageType, UIPageArgument arg, bool playTransition)
    {
        UIPage page = this.GetOrCreateUIPage(pageType);
        return this.StartCoroutine(this.Next(page, arg, playTransition));
    }

    /// <summary>
    /// Pushes the current page and shows the new one. When the menu is hidden, it starts Open and
    /// ends at once, so a caller yielding on Next does not wait for that opening sequence.
    /// Navigating to the page already shown does nothing.
    /// </summary>
    private IEnumerator Next(UIPage page, UIPageArgument arg, bool playTransition)
    {
        if (this.IsVisible == false)
        {
            this.Open(page.PageType, arg);
            yield break;
        }
        if (this.mCurrentPage == page)
        {
            yield break;
        }

        // This is only a warning and navigation continues. For example, Hangar → Cargo → Hangar
        // leaves Hangar both showing and still stacked beneath Cargo.
        if(this.mStackedPages.Contains(page) == true)
            Debug.LogWarning("Page existed in stack ...");

        // Kept in a local variable, separate from the field used by DisableInput, and restored at
        // the end of this method.
        byte savedInputMask = InputWrapper.InputMask;
        InputWrapper.SetDisable(0xFF);

        // Called before the push and before any hiding, while the outgoing page is still current
        // and visible.
        this.mCurrentPage.OnBeforeNavigate(page.PageType);
        // Stack current page and proceed to opening new page
        this.mStackedPages.Push(this.mCurrentPage);

        if (playTransition == true)
        {
            this.PlayScanLine();
            this.HidePage(this.mCurrentPage, null);
            // Matches the hide fade, where t falls from 1 at 4 per second, taking about 0.25 s.
            yield return new WaitForSeconds(0.25f);
        }
        else
        {
            this.mCurrentPage.gameObject.SetActive(false);
        }

        page.gameObject.SetActive(true);

        // As in StepOpen, the page is activated before OnOpen and populated before it becomes
        // visible.
        page.OnOpen(arg);

        if (playTransition == true)
        {
            yield return this.ShowPage(page);
        }
        else
        {
            // The no-transition path snaps to the end state ShowPage would reach and calls
            // DidTransitionEnd itself, so pages get that callback on both paths.
            page.mainPanel.alpha = 1;
            page.mainPanel.cachedTransform.localScale = Vector3.one;
            page.DidTransitionEnd();
        }

        // CurrentPage changes only after the transition, as in StepOpen.
        this.mCurrentPage = page;

        this.ManageScreenName(this.mCurrentPage);
        this.ManageNavigationFooter(this.mCurrentPage.PageType);

        InputWrapper.SetEnableOnly(savedInputMask);
    }

    /// <summary>
    /// Stays in effect until ResetToDefaultNavigationBackBehavior is called. While it is set, Back
    /// runs the handler instead of the stack logic, and the settings button does nothing.
    /// </summary>
    public void OverrideNavigationBackBehavior(OverriddenNavigateBackBehaviorHandlerDelegate handler)
    {
        this.mIsOverriddenNavigateBackBehavior = true;
        this.mOverriddenNavigateBackBehaviorHandler = handler;
    }

    public void ResetToDefaultNavigationBackBehavior()
    {
        this.mIsOverriddenNavigateBackBehavior = false;
        this.mOverriddenNavigateBackBehaviorHandler = null;
    }

    /// <summary>
    /// Only the sound depends on IsAllowBack here, because the default Back checks IsAllowBack
    /// again itself and an override receives it as its parameter.
    /// </summary>
    private void NavigationPanelBttnBack_OnClicked(NGUIButtonEvent obj)
    {
        if (this.CurrentPage.IsAllowBack)
        {
            SystemAudio.Instance.UICancel();
            this.Back(null);
        }
        else
        {
            SystemAudio.Instance.UIDisabled();
        }
    }

    private void NavigationPanelBttnSettings_OnClicked(NGUIButtonEvent obj)
    {
        // This tests the handler, not the flag, so any installed handler blocks opening Settings.
        if (this.mOverriddenNavigateBackBehaviorHandler == null)
        {
            SystemAudio.Instance.UIOk();
            this.Next(UIPage.MenuPageType.Settings, null);
        }
    }

    /// <summary>
    /// Handles the nagivation panel bttn add gold
    /// </summary>
    private void NavigationPanelBttnAddGold_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();

        this.Next(UIPage.MenuPageType.Bank, null);
    }

    /// <summary>
    /// Handles the nagivation panel bttn add gem
    /// </summary>
    private void NavigationPanelBttnAddGem_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();


        // The shared cash store argument is reused, and its tab is set on each click so the store
        // always opens on gems.
        this.mCashStorePageArgument.OpenTab = CashStoreUIPage.TabType.Gem;
        this.Next(UIPage.MenuPageType.CashStore, this.mCashStorePageArgument);
    }

    /// <summary>
    /// A null page is ignored and a blank PageName clears the header. A ship store opened for
    /// blueprint viewing shows a fixed title instead of its own name.
    /// </summary>
    private void ManageScreenName(UIPage page)
    {
        if (page == null)
        {
            return;
        }
        if (String.IsNullOrEmpty(page.PageName) == true)
        {
            this.NavigationPanel.SetDisplayScreenName(String.Empty);
        }
        else if (page.PageType == UIPage.MenuPageType.ShipStore)
        {
            string s = page.PageName;
            if ((page as ShipStoreUIPage).OpenForBlueprintView == true)
            {
                s = "BLUEPRINT DETAILS";
            }
            this.NavigationPanel.SetDisplayScreenName(s);
        }
        else
        {
            this.NavigationPanel.SetDisplayScreenName(page.PageName);
        }
    }

    private void ManageNavigationFooter(UIPage.MenuPageType pageType)
    {
        // pageType is not used, so every page gets an empty footer.
        this.NavigationPanel.SetFooterMessage(string.Empty);
    }

    public void HideNavigationPanel()
    {
        this.NavigationPanel.gameObject.SetActive(false);
    }

    public void ShowNavigationPanel()
    {
        this.NavigationPanel.gameObject.SetActive(true);
    }
    


    public Coroutine ShowPage(UIPage page)
    {
        return this.StartCoroutine(this.StepShowPage(page));
    }

    /// <summary>
    /// Fade-in: alpha follows t and scale goes from 0.75 to 1 as t rises at 4 per second, about
    /// 0.25 s. At 60 fps each frame adds about 0.067, which makes roughly 15 frames.
    /// </summary>
    private IEnumerator StepShowPage(UIPage page)
    {
        var trans = page.mainPanel.cachedTransform;
        float t = 0;

        while (t < 1f)
        {
            page.mainPanel.alpha = t;
            trans.localScale = Vector3.Lerp(new Vector3(0.75f, 0.75f, 0.75f), Vector3.one, t);
            t += Time.deltaTime * 4f;

            yield return null;
        }

        // The loop can end with t just under 1 on its last drawn frame, so the exact end state is
        // set before DidTransitionEnd.
        page.mainPanel.alpha = 1;
        trans.localScale = Vector3.one;
        page.DidTransitionEnd();
    }

    public Coroutine HidePage(UIPage page,System.Action<UIPage> callback)
    {
        return this.StartCoroutine(this.StepHidePage(page, callback));
    }

    /// <summary>
    /// Works as the reverse of StepShowPage. Alpha is not reset afterwards, because the page is
    /// deactivated once t reaches zero, and then the callback runs if one was given.
    /// </summary>
    private IEnumerator StepHidePage(UIPage page, System.Action<UIPage> callback)
    {
        var trans = page.mainPanel.cachedTransform;
        float t = 1f;

        while (t > 0f)
        {
            page.mainPanel.alpha = t;
            trans.localScale = Vector3.Lerp(new Vector3(0.75f, 0.75f, 0.75f), Vector3.one, t);
            t -= Time.deltaTime * 4f;

            yield return null;
        }

        page.gameObject.SetActive(false);

        if (callback != null)
        {
            callback(page);
        }
    }
    
    public Coroutine ShowBackground()
    { 
        return this.StartCoroutine(this.StepShowBackGround());
    }

    /// <summary>
    /// Alpha is written before the check, so the last frame sets it to the first t at or above 1.
    /// At 3 per second this takes about 0.33 s.
    /// </summary>
    private IEnumerator StepShowBackGround()
    {
        this.BackgroundPanel.gameObject.SetActive(true);
        float t = 0f;

        while (true)
        {
            this.BackgroundPanel.alpha = t;

            if (t >= 1f)
            {
                break;
            }

            t += Time.deltaTime * 3f;
            yield return null;
        }
    }

    /// <summary>
    /// The scanline objects are activated here and switched off by the coroutine after 0.5 s. That
    /// is longer than the 0.25 s waits in Next and StepOpen, so the effect overlaps the incoming
    /// page's fade.
    /// </summary>
    public Coroutine PlayScanLine()
    {
        this.NavigationPanel.scanUp.gameObject.SetActive(true);
        this.NavigationPanel.scanDown.gameObject.SetActive(true);

        return this.StartCoroutine(this.StepPlayScanLine());
    }

    private IEnumerator StepPlayScanLine()
    {
        // The tweens are reset before playing so that repeated calls restart them from the
        // beginning rather than from their end state.
        this.NavigationPanel.scanUp.ResetToBeginning();
        this.NavigationPanel.scanDown.ResetToBeginning();

        this.NavigationPanel.scanUp.PlayForward();
        this.NavigationPanel.scanDown.PlayForward();
        
        yield return new WaitForSeconds(0.5f);
        this.NavigationPanel.scanUp.gameObject.SetActive(false);
        this.NavigationPanel.scanDown.gameObject.SetActive(false);
    }

    /// <summary>
    /// Query if any page from the stack is having this page.
    /// This check is before it get transfered from stack to 
    /// __current page__ variable.
    /// </summary>
    public bool IsPageInStack(UIPage.MenuPageType pageType)
    {
        // Goes through GetOrCreateUIPage, so querying a type that has not been created yet loads
        // and instantiates its prefab. The current page counts only if it is also in the stack.
        if (this.mStackedPages.Contains(this.GetOrCreateUIPage(pageType)) == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Color32 bytes are divided by 255 on conversion to Color, so this returns about (0.18, 0.47,
    /// 0.52, 1).
    /// </summary>
    public Color ButtonBlue()
    {
        return new Color32(46, 121, 133, 255);
    }

    public Color ButtonYellow()
    {
        return new Color32(255, 204, 39, 255);
    }

    public Color ButtonGreen()
    {
        return new Color32(19, 210, 26, 255);
    }

    public Color ButtonRed()
    {
        return new Color32(219, 56, 58, 255);
    }

    public Color ButtonWhite()
    {
        return new Color32(255, 255, 255, 255);
    }
	
	/// <summary>
	/// Waits one frame, then unloads assets that nothing references any more and forces a garbage
	/// collection.
	/// </summary>
	private IEnumerator ReleaseResourceNextFrame()
	{
		yield return null;
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
}
