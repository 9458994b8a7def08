/*
 * Shows the game-over dialog after a short delay and lets the player either accept the penalty or
 * pay 10 gems to skip it. Awake hooks up both buttons, picks the checkpoint wording from
 * OverallProgress and reloads the saved data. Start then lays out the dialog according to the
 * static HAS_PENALTY flag. Both ways out set the profile's CurrentBeacon, save and change the
 * scene to "Battle". The penalty path also takes CURRENT_PENALTY_GOLD from Gold and applies the
 * crew experience penalty.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameOverUIPage : MonoBehaviour
{
	/// <summary>
	/// Static, so its value is not tied to any one page. It is subtracted from Gold on OK and shown
	/// with "#,#" grouping in LblNumberOfGoldLost.
	/// </summary>
	public static int CURRENT_PENALTY_GOLD;

	/// <summary>
	/// Starts true and is cleared in this class only by a confirmed gem payment. Start reads it to
	/// choose between the penalty layout and the no-penalty layout.
	/// </summary>
	public static bool HAS_PENALTY = true;

	public GameObject GameOverDialog;

	public GameObject PenaltyDialog;

	public GameObject NoPenaltyDialog;

	public GameObject TutorialText;

	public NGUIButtonEvent BttnGameOverDialogOk;

	public UISprite BttnGameOverDialogOk_Sprite;

	public UILabel BttnGameOverDialogOk_Label;

	public NGUIButtonEvent BttnNoPenalty;

	public UILabel LblNumberOfGoldLost;

	public UILabel LblCrewExpLostDescription;

	public UILabel LblIgnorePenaltyCost;

	private SPCUIButton BttnGameOverDialogOk_SPCUIButton;

	private SPCUIButton BttnNoPenalty_SPCUIButton;

	/// <summary>
	/// Phrase placed after "Restart from" in button labels and in the payment prompt.
	/// </summary>
	private string mTextCheckpoint;

	public GameOverUIPage()
	{
	}

	private void Awake()
	{
		BttnGameOverDialogOk.OnClicked += new Action<NGUIButtonEvent>(BttnGameOverDialogOk_OnClicked);
		BttnNoPenalty.OnClicked += new Action<NGUIButtonEvent>(BttnNoPenalty_OnClicked);
		// Below an OverallProgress of 5.25 the wording names the last location, otherwise the last
		// Hangar. Start uses the same threshold to show the tutorial text.
		if (Game.Current.CurrentPlayerProfile.OverallProgress < 5.25f)
		{
			mTextCheckpoint = "last location visited";
		}
		else
		{
			mTextCheckpoint = "last Hangar visited";
		}
		// Both click handlers work on the profile as loaded here, then save it, so this load must
		// finish before any button is used.
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
	}

	private void BttnGameOverDialogOk_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		// Clamped at zero, for example Gold 300 with a penalty of 500 gives 0 rather than -200.
		Game.Current.CurrentPlayerProfile.Gold = Mathf.Max(0, Game.Current.CurrentPlayerProfile.Gold - GameOverUIPage.CURRENT_PENALTY_GOLD);
		// If either the hangar or the stargate beacon is set, the respawn point is the hangar
		// unless its sector or galaxy differs from the current one, in which case it is the last
		// stargate. With neither set, the respawn point falls back to CheckpointBeacon.
		if (!(Game.Current.CurrentPlayerProfile.LastHangarBeacon == BellaRo.Beacon.Empty) || !(Game.Current.CurrentPlayerProfile.LastStargateBeacon == BellaRo.Beacon.Empty))
		{
			if (Game.Current.CurrentPlayerProfile.LastHangarBeaconSector != Game.Current.CurrentPlayerProfile.Sector || Game.Current.CurrentPlayerProfile.LastHangarBeaconGalaxy != Game.Current.CurrentPlayerProfile.Galaxy)
			{
				Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.LastStargateBeacon;
			}
			else
			{
				Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.LastHangarBeacon;
			}
		}
		else
		{
			Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.CheckpointBeacon;
		}
		// The crew penalty is applied before SaveData so that it is stored along with the gold
		// loss.
		Game.Current.Team.ApplyPenaltySkillExpToAllCrew();
		Game.Current.SaveData();
		SceneManager.Instance.ChangeScene("Battle");
	}

	private void BttnNoPenalty_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		// Skipping costs 10 gems. With fewer, a Yes answer hides this dialog and opens the cash
		// store on its gem tab. The close handler then brings the dialog back.
		if (Game.Current.CurrentPlayerProfile.Gem < 10)
		{
			ConfirmDialogUI.Instance.Show(string.Format("Not enough {0}. \nDo you wat to buy more {0}?", "Catmium"), ConfirmDialogUI.ConfirmTemplate.Warning, (ConfirmDialogUI.ConfirmDialogResult r2) => {
				if (r2.Answer)
				{
					GameOverDialog.SetActive(false);
					InGameMenuController.Current.Open(UIPage.MenuPageType.CashStore, new CashStoreUIPage.CashStoreUIPageArgument()
					{
						OpenTab = CashStoreUIPage.TabType.Gem
					});
					InGameMenuController.Current.OnClosed += new Action(InGameMenuController_OnClosed);
				}
			}, ConfirmDialogUI.ButtonOptions.YesNo);
		}
		else
		{
			ConfirmDialogUI.Instance.ShowConfirmPayment("Continue?", string.Format("Restart from {0} without penalty", mTextCheckpoint), 10, 2, new Action<ConfirmDialogUI.ConfirmDialogResult>(OnConfirmClearPenalty));
		}
	}

	/// <summary>
	/// Runs when the in-game menu closes after a store visit. It re-shows the dialog and re-enables
	/// input with mask 255.
	/// </summary>
	private void InGameMenuController_OnClosed()
	{
		GameOverDialog.SetActive(true);
		InputWrapper.SetEnable(255);
	}

	/// <summary>
	/// A confirmed payment skips the gold loss and crew penalty, spends 10 gems and always restarts
	/// at CheckpointBeacon. It records the waived gold amount in analytics.
	/// </summary>
	private void OnConfirmClearPenalty(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (!result.Answer)
		{
			SystemAudio.Instance.UICancel();
		}
		else
		{
			HAS_PENALTY = false;
			SystemAudio.Instance.Buy();
			Game.Current.CurrentPlayerProfile.PayGem(10);
			Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.CheckpointBeacon;
			Game.Current.SaveData();
			GoogleAnalyticManager.current.TrackEvent("Player", "Ignore_Penalty", CURRENT_PENALTY_GOLD.ToString(), 1f);
			GoogleAnalyticManager.current.TrackGemSpend(10, "Ignore_Penalty");
			SceneManager.Instance.ChangeScene("Battle");
		}
	}

	private IEnumerator Start()
	{
		// Hidden for one frame, then the game-over sound plays, then it appears 1.25 seconds
		// later.
		GameOverDialog.SetActive(false);
		yield return null;
		SystemAudio.Instance.GameOver();
		yield return new WaitForSeconds(1.25f);
		GameOverDialog.SetActive(true);
		GoogleAnalyticManager.current.TrackUIOpen("GameOver");
		BttnGameOverDialogOk_SPCUIButton = BttnGameOverDialogOk.gameObject.GetComponent<SPCUIButton>();
		BttnNoPenalty_SPCUIButton = BttnNoPenalty.gameObject.GetComponent<SPCUIButton>();
		// Without a penalty the OK button uses the neutral sprites and restart wording, and the
		// tutorial hint appears for early progress. With a penalty it uses the negative sprites
		// and shows the gold lost.
		if (!HAS_PENALTY)
		{
			BttnGameOverDialogOk_Sprite.spriteName = "button_neutral_background_normal";
			BttnGameOverDialogOk_SPCUIButton.NormalSpriteName = "button_neutral_background_normal";
			BttnGameOverDialogOk_SPCUIButton.HighlightSpriteName = "button_neutral_background_highlight";
			BttnGameOverDialogOk_Label.text = string.Format("Restart from {0}", mTextCheckpoint);
			BttnNoPenalty.gameObject.SetActive(false);
			PenaltyDialog.SetActive(false);
			NoPenaltyDialog.SetActive(true);
			if (Game.Current.CurrentPlayerProfile.OverallProgress < 5.25f)
			{
				TutorialText.SetActive(true);
			}
			else
			{
				TutorialText.SetActive(false);
			}
		}
		else
		{
			BttnGameOverDialogOk_Sprite.spriteName = "button_neg_background_normal";
			BttnGameOverDialogOk_SPCUIButton.NormalSpriteName = "button_neg_background_normal";
			BttnGameOverDialogOk_SPCUIButton.HighlightSpriteName = "button_neg_background_hightlight";
			BttnGameOverDialogOk_Label.text = "Return to last Hangar visited";
			BttnNoPenalty.gameObject.SetActive(false);
			LblNumberOfGoldLost.text = GameOverUIPage.CURRENT_PENALTY_GOLD.ToString("#,#");
			// Matches the 10-gem price charged in BttnNoPenalty_OnClicked and
			// OnConfirmClearPenalty.
			LblIgnorePenaltyCost.text = 10.ToString();
			PenaltyDialog.SetActive(true);
			NoPenaltyDialog.SetActive(false);
		}
		InputWrapper.SetEnable(255);
		VisitableBeacon.DeleteSectorAndIndexToMesh();
	}
}
