/*
 * Runs a persistent special-offer popup as a singleton. The first instance survives scene loads,
 * and later ones destroy themselves in Awake. Start hides it. Show saves the current input mask
 * and enables only input mask 4 while the popup is up. Hide restores the saved mask. The
 * space-mall button leads to the cash store's offer tab only when the player has unlocked it.
 */
using UnityEngine;

public class SpecialOfferAdsUI : MonoBehaviour {

	private static SpecialOfferAdsUI instance;
	
	public static SpecialOfferAdsUI Instance
	{
		get {
			return instance;
		}
	}
	
	public NGUIButtonEvent closeButton;
	public NGUIButtonEvent spaceMallButton;
	
	void Awake()
	{
		// A duplicate is destroyed before it subscribes to buttons or claims the instance.
		if (instance != null) {
			Destroy(gameObject);
			Debug.Log("Duplicate SpecialOfferAdsUI instance");
			return;
		}
		
		closeButton.OnClicked += Close_OnClicked;
		spaceMallButton.OnClicked += SpaceMall_OnClicked;
		
		instance = this;
		
		DontDestroyOnLoad(gameObject);
	}
	
	void Start()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Lets Hide put input back as it was before Show.
	/// </summary>
	byte savedInputMask;
	public void Show()
	{
		SystemAudio.Instance.EventNewCrew();
		gameObject.SetActive(true);
		
		savedInputMask = InputWrapper.InputMask;
		InputWrapper.SetEnableOnly(4);
	}

	public void Hide()
	{
		InputWrapper.SetDisable(4);
		InputWrapper.SetEnableOnly(savedInputMask);
		gameObject.SetActive(false);
	}
	
	private void SpaceMall_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		// If the cash store is locked, the press only plays the sound and the popup stays open.
		if (Game.Current.CurrentPlayerProfile.IsUnlockCashStoreMenu) {
			Hide();
			
			CashStoreUIPage.CashStoreUIPageArgument obj_arg = new CashStoreUIPage.CashStoreUIPageArgument();
			obj_arg.OpenTab = CashStoreUIPage.TabType.Offer;
			
			// Sets the cash store offer tab as the first page, then switches the battle scene to
			// menu mode.
			Battle.Current.SetBeginUIPage(UIPage.MenuPageType.CashStore, obj_arg);
			Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
		}
	}
	
	private void Close_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UICancel();
		Hide();
	}
}
