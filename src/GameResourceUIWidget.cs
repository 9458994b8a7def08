/*
 * Shows the player's gold and gem totals as labels that count toward the profile values a step at
 * a time, and can slide its panel out of view and back. The first instance registers itself as the
 * static Instance, and any later one destroys itself. Each frame, Update compares the displayed
 * mGold and mGems with the profile and moves each one step once more than 0.01 seconds have built
 * up. Show and Hide either switch the panel at once or animate its anchors in a coroutine, guarded
 * by three state flags. The add buttons open the bank or the gem store depending on the Battle
 * scene mode.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameResourceUIWidget : MonoBehaviour
{
	public static GameResourceUIWidget Instance;

	public UILabel LblGold;

	public UILabel LblGems;

	public NGUIButtonEvent BttnAddGold;

	public NGUIButtonEvent BttnAddGems;

	public UIWidget ResourcePanel;

	[SerializeField]
	private Animator ResourceGroupAnimator;

	/// <summary>
	/// Values currently displayed, which lag behind the profile while counting. They are -1 until
	/// Start or OnEnable copies the profile.
	/// </summary>
	private int mGold;

	private int mGems;

	/// <summary>
	/// Despite its name, this is the number of seconds that must pass between counting steps.
	/// </summary>
	private const float INCREASE_RATE = 0.01f;

	private float mGoldTimer;

	private float mGemTimer;

	/// <summary>
	/// mIsHidden is true once a hide has finished. mIsShowing and mIsHiding are true while the
	/// matching coroutine runs and block a second start.
	/// </summary>
	private bool mIsHidden;

	private bool mIsShowing;

	private bool mIsHiding;

	public GameResourceUIWidget()
	{
	}

	private void Awake()
	{
		if (Instance != null)
		{
			UnityEngine.Debug.LogWarning("Duplicate GameResourceUIWidgets");
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Instance = this;
		mGold = -1;
		mGems = -1;
		BttnAddGold.OnClicked += new Action<NGUIButtonEvent>(BttnAddGold_OnClicked);
		BttnAddGems.OnClicked += new Action<NGUIButtonEvent>(BttnAddGem_OnClicked);
		BttnAddGold.gameObject.SetActive(false);
		BttnAddGems.gameObject.SetActive(false);
		mIsShowing = false;
		mIsHidden = false;
		mIsHiding = false;
	}

	private void Start()
	{
		mGold = Game.Current.CurrentPlayerProfile.Gold;
		mGems = Game.Current.CurrentPlayerProfile.Gem;
		RefreshGoldLabel();
		RefreshGemLabel();
	}

	/// <summary>
	/// Snaps to the profile values so that a re-enabled widget does not count up from a stale
	/// number.
	/// </summary>
	private void OnEnable()
	{
		mGold = Game.Current.CurrentPlayerProfile.Gold;
		mGems = Game.Current.CurrentPlayerProfile.Gem;
		RefreshGoldLabel();
		RefreshGemLabel();
	}

	private void Update()
	{
		if (Game.Current == null)
		{
			return;
		}
		if (mGold != Game.Current.CurrentPlayerProfile.Gold)
		{
			mGoldTimer += Time.deltaTime;
			if (mGoldTimer > INCREASE_RATE)
			{
				// The step is raised by powers of ten while the reduced difference exceeds 10. For
				// a difference of 4,567 it goes 456 with step 10, then 45 with step 100, then 4
				// with step 1000. The step never exceeds the difference, so the count never
				// overshoots. A difference of 10 or less moves by 1.
				int goldStep = 1;
				int goldDifference = Mathf.Abs(Game.Current.CurrentPlayerProfile.Gold - mGold);
				while (goldDifference > 10)
				{
					goldDifference /= 10;
					goldStep *= 10;
				}
				mGold += mGold < Game.Current.CurrentPlayerProfile.Gold ? goldStep : -goldStep;
				RefreshGoldLabel();
				mGoldTimer = 0f;
			}
		}
		if (mGems != Game.Current.CurrentPlayerProfile.Gem)
		{
			mGemTimer += Time.deltaTime;
			if (mGemTimer > INCREASE_RATE)
			{
				// Gems step by 1000 above a difference of 1000, then 100, 10 or 1. For example,
				// 250 goes down in steps of 100 to 50, then in steps of 10. A large gap such as
				// 500,000 still moves only 1000 per step.
				int gemStep = 0;
				int gemDifference = Mathf.Abs(Game.Current.CurrentPlayerProfile.Gem - mGems);
				if (gemDifference > 100000)
				{
					gemStep = 1000;
				}
				else if (gemDifference > 10000)
				{
					gemStep = 1000;
				}
				else if (gemDifference <= 1000)
				{
					if (gemDifference > 100)
					{
						gemStep = 100;
					}
					else if (gemDifference > 10)
					{
						gemStep = 10;
					}
					else
					{
						gemStep = 1;
					}
				}
				else
				{
					gemStep = 1000;
				}
				mGems += mGems < Game.Current.CurrentPlayerProfile.Gem ? gemStep : -gemStep;
				RefreshGemLabel();
				mGemTimer = 0f;
			}
		}
	}

	/// <summary>
	/// The "#,#" format turns zero into an empty string, so values of zero or below are written as
	/// "0" explicitly.
	/// </summary>
	private void RefreshGoldLabel()
	{
		if (mGold <= 0)
		{
			LblGold.text = "0";
		}
		else
		{
			LblGold.text = mGold.ToString("#,#");
		}
	}

	private void RefreshGemLabel()
	{
		if (mGems <= 0)
		{
			LblGems.text = "0";
		}
		else
		{
			LblGems.text = mGems.ToString("#,#");
		}
	}

	/// <summary>
	/// Without animation the panel is deactivated at once unless it is already hidden. With
	/// animation the slide coroutine starts unless one is already hiding it.
	/// </summary>
	public void Hide(bool animated)
	{
		if (!animated)
		{
			if (mIsHidden)
			{
				return;
			}
			mIsShowing = false;
			mIsHiding = false;
			mIsHidden = true;
			ResourcePanel.gameObject.SetActive(false);
		}
		else
		{
			if (mIsHiding)
			{
				return;
			}
			StartCoroutine(_Hide());
		}
	}

	private IEnumerator _Hide()
	{
		// The margin of 3 puts the panel fully off its edge. The offset grows by three panel
		// heights per second, so a 57-unit panel (60 with margin) moves 180 units per second and
		// leaves in about a third of a second.
		float panelHeight = ResourcePanel.height + 3;
		float offset = 0f;
		ResourcePanel.topAnchor.absolute = 0;
		ResourcePanel.bottomAnchor.absolute = Mathf.CeilToInt(-panelHeight);
		while (true)
		{
			mIsHiding = true;
			offset += 3f * panelHeight * Time.deltaTime;
			ResourcePanel.topAnchor.absolute = Mathf.CeilToInt(offset);
			ResourcePanel.bottomAnchor.absolute = Mathf.CeilToInt(-panelHeight + offset);
			if (offset > panelHeight)
			{
				break;
			}
			yield return null;
		}
		mIsHiding = false;
		mIsHidden = true;
		// Final anchors are set exactly, because the last frame's offset overshoots panelHeight.
		ResourcePanel.topAnchor.absolute = Mathf.CeilToInt(panelHeight);
		ResourcePanel.bottomAnchor.absolute = 0;
		ResourcePanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Acts only from the hidden state. The animated path activates the panel before sliding so
	/// that it is visible during the motion.
	/// </summary>
	public void Show(bool animated)
	{
		if (!animated)
		{
			if (!mIsHidden)
			{
				return;
			}
			mIsHidden = false;
			mIsShowing = false;
			ResourcePanel.gameObject.SetActive(true);
		}
		else
		{
			if (!mIsHidden || mIsShowing)
			{
				return;
			}
			ResourcePanel.gameObject.SetActive(true);
			StartCoroutine(_Show());
		}
	}

	/// <summary>
	/// Enables or disables the add-gems button component and jumps the animator straight to the
	/// named state with no fade.
	/// </summary>
	public void ShowGem()
	{
		BttnAddGems.enabled = true;
		ResourceGroupAnimator.CrossFade("ShowGem", 0f);
	}

	public void HideGem()
	{
		BttnAddGems.enabled = false;
		ResourceGroupAnimator.CrossFade("HideGem", 0f);
	}

	/// <summary>
	/// Mirrors _Hide, starting from the hidden anchors and ending with the anchors _Hide starts
	/// from.
	/// </summary>
	private IEnumerator _Show()
	{
		float panelHeight = ResourcePanel.height + 3;
		float offset = 0f;
		ResourcePanel.topAnchor.absolute = Mathf.CeilToInt(panelHeight);
		ResourcePanel.bottomAnchor.absolute = 0;
		while (true)
		{
			mIsShowing = true;
			offset += 3f * panelHeight * Time.deltaTime;
			ResourcePanel.topAnchor.absolute = Mathf.CeilToInt(panelHeight - offset);
			ResourcePanel.bottomAnchor.absolute = Mathf.CeilToInt(-offset);
			if (offset > panelHeight)
			{
				break;
			}
			yield return null;
		}
		mIsShowing = false;
		mIsHidden = false;
		ResourcePanel.topAnchor.absolute = 0;
		ResourcePanel.bottomAnchor.absolute = Mathf.CeilToInt(-panelHeight);
	}

	/// <summary>
	/// Any open gacha detail is closed first. In Battle mode the bank becomes the first page and
	/// the scene switches to Menu. In Menu mode the bank page is pushed. If the bank is locked,
	/// nothing opens.
	/// </summary>
	private void BttnAddGold_OnClicked(NGUIButtonEvent obj)
	{
		if (GachaponDetailUI.Instance.IsShowing)
		{
			GachaponDetailUI.Instance.Hide();
		}
		SystemAudio.Instance.UIOk();
		if (Battle.Current.Mode == Battle.SceneMode.Battle && Game.Current.CurrentPlayerProfile.IsUnlockBankMenu)
		{
			Battle.Current.SetBeginUIPage(UIPage.MenuPageType.Bank, null);
			Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
			return;
		}
		if (Battle.Current.Mode == Battle.SceneMode.Menu && Game.Current.CurrentPlayerProfile.IsUnlockBankMenu)
		{
			InGameMenuController.Current.Next(UIPage.MenuPageType.Bank, null);
		}
	}

	/// <summary>
	/// Same routing as the gold button, but it opens the cash store on its gem tab.
	/// </summary>
	private void BttnAddGem_OnClicked(NGUIButtonEvent obj)
	{
		if (GachaponDetailUI.Instance.IsShowing)
		{
			GachaponDetailUI.Instance.Hide();
		}
		SystemAudio.Instance.UIOk();
		if (Battle.Current.Mode == Battle.SceneMode.Battle && Game.Current.CurrentPlayerProfile.IsUnlockBankMenu)
		{
			CashStoreUIPage.CashStoreUIPageArgument cashStoreUIPageArgument = new CashStoreUIPage.CashStoreUIPageArgument()
			{
				OpenTab = CashStoreUIPage.TabType.Gem
			};
			Battle.Current.SetBeginUIPage(UIPage.MenuPageType.CashStore, cashStoreUIPageArgument);
			Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
			return;
		}
		if (Battle.Current.Mode == Battle.SceneMode.Menu && Game.Current.CurrentPlayerProfile.IsUnlockBankMenu)
		{
			CashStoreUIPage.CashStoreUIPageArgument cashStoreUIPageArgument1 = new CashStoreUIPage.CashStoreUIPageArgument()
			{
				OpenTab = CashStoreUIPage.TabType.Gem
			};
			InGameMenuController.Current.Next(UIPage.MenuPageType.CashStore, cashStoreUIPageArgument1);
		}
	}
}
