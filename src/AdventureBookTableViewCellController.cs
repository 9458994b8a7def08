/*
 * Drives one row of an adventure-book list. UpdateContent receives a location, treasure,
 * bounty-hunter or daily-task object, fills the thumbnail, title, caption, progress, reward
 * widgets and claim button from it, and keeps the object in mCurrentContent. A click on the claim
 * button reads the reward from that stored object, checks preconditions and reports the claim to
 * the backup manager. OnReportClaim then marks the object claimed and, through ReportGaveReward,
 * asks the manager to grant the reward, after which OnRewardGet shows it in the reward panel.
 * Update and InteralFrameUpdate rewrite the button or caption every frame for the two timed daily
 * tasks.
 */
using UnityEngine;
using System;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.AdventureBook.DailyTasks;
using BellaRo;
using BellaRo.Utilities;

public class AdventureBookTableViewCellController : JALRATOTableViewCellController
{
	/// <summary>
	/// Target box, in pixels, passed to Utility.ResizeUISpriteToFitSize for the main thumbnail of
	/// every content type.
	/// </summary>
	private const int SPRITE_THUMBNAIL_WIDTH = 72;
	private const int SPRITE_THUMBNAIL_HEIGHT = 72;

	/// <summary>
	/// Public widget fields are assigned outside this code. Awake dereferences
	/// SpriteRewardGemOrGoldThumbnail, BttnClaim and GroupRewardAsModuleOrShip, so those must be
	/// set before the cell wakes.
	/// </summary>
	public UISprite SpriteThumbnail;
	public UILabel LblTitle;
	public UILabel LblCaption;
	public UILabel LblProgress;

	/// <summary>
	/// Shown for gem and gold rewards. UpdateRewardDisplay turns this group and
	/// GroupRewardAsModuleOrShip on and off together, so at most one is active after a handled
	/// reward type.
	/// </summary>
	public GameObject GroupRewardAsGemOrGold;
	public UISprite SpriteRewardGemOrGoldThumbnail;
	public UILabel LblNumberOfRewardGoldOrGem;

	/// <summary>
	/// Shown for module and blueprint rewards. Awake also subscribes to its NGUIButtonEvent, so a
	/// click on the group opens the reward's detail page.
	/// </summary>
	public GameObject GroupRewardAsModuleOrShip;
	public GameObject BttnRewardModuleOrShip;
	public UISprite SpriteModuleOrShipThumbnail;
	public UILabel LblModuleOrShipName;

	/// <summary>
	/// One button serves every content type. Its label and enabled state switch between CLAIM,
	/// CLAIMED, Failed, ON GOING, WATCH, ALL CLAIMED and a cooldown countdown, and only CLAIM and
	/// WATCH leave it enabled.
	/// </summary>
	public SPCUIButton BttnClaim;

	/// <summary>
	/// Object from the last UpdateContent call with non-null data. The click handlers and server
	/// callbacks branch on its runtime type. A null call hides the cell but leaves this field
	/// unchanged.
	/// </summary>
	private System.Object mCurrentContent;

	/// <summary>
	/// True only while a support-developer task is cooling down. While it is set, Update owns the
	/// button label. UpdateClaimButtonDisplay clears it, and Update clears it when the wait ends.
	/// </summary>
	private bool isSupportDevTask = false;
	/// <summary>
	/// Moment the support-developer video becomes watchable again. mTimeSpanUntil holds the
	/// remainder to it, recomputed each frame from DateTime.Now.
	/// </summary>
	private DateTime mTimeUntilCanWatchAgain;
	private TimeSpan mTimeSpanUntil;

	/// <summary>
	/// Design-time size of the gem/gold icon, captured in Awake before any content changes it. The
	/// gem enlargement is then always computed from the original size and never compounds across
	/// refreshes of a reused cell.
	/// </summary>
	private Vector2 SpriteRewardGemOrGoldThumbnailSize;

	protected override void Awake()
	{
		base.Awake();
		SpriteRewardGemOrGoldThumbnailSize = new Vector2(SpriteRewardGemOrGoldThumbnail.width, SpriteRewardGemOrGoldThumbnail.height);

		// Both handlers are subscribed once, for the life of the cell. Because a cell is refilled
		// with new content, they read mCurrentContent at click time instead of capturing any data.
		BttnClaim.GetNGUIButtonEvent().OnClicked += AdventureBookTableViewCellController_OnClicked;
		GroupRewardAsModuleOrShip.GetComponent<NGUIButtonEvent>().OnClicked += AdventureBookTableViewCellController_ModuleOrShipOnClicked;
	}

	/// <summary>
	/// Does work only during a support-developer cooldown. At zero or fewer seconds left, it
	/// restores an enabled WATCH button and stops counting. Otherwise it shows
	/// hours.minutes:seconds, so 1 h 5 min 9 s left gives "Next in 01.05:09".
	/// </summary>
	void Update()
	{
		if (isSupportDevTask)
		{
			mTimeSpanUntil = mTimeUntilCanWatchAgain.Subtract(DateTime.Now);
			if (mTimeSpanUntil.TotalSeconds <= 0)
			{
				isSupportDevTask = false;
				BttnClaim.LabelText.text = "WATCH";
				BttnClaim.Enable();
			}
			else
			{
				BttnClaim.LabelText.text = "Next in " + mTimeSpanUntil.Hours.ToString("00") + "." + mTimeSpanUntil.Minutes.ToString("00") + ":" + mTimeSpanUntil.Seconds.ToString("00");
			}
		}
	}

	/// <summary>
	/// Entry point from the list. Null data hides the row and returns before mCurrentContent is
	/// touched. Otherwise the row is shown and filled by the first matching type check, in the
	/// order location, treasure, bounty hunter, daily task. Data of any other type leaves the
	/// widgets as they were but is still stored.
	/// </summary>
	public override void UpdateContent(System.Object data, bool isSelected)
	{
		base.UpdateContent(data, isSelected);

		if (data == null)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		if (data is AncientLocation)
		{
			UpdateContentWithLocation(data as AncientLocation, isSelected);
		}
		else if (data is Treasure)
		{
			UpdateContentWithTreasure(data as Treasure, isSelected);
		}
		else if (data is BountyHunter)
		{
			UpdateContentWithBountyHunter(data as BountyHunter, isSelected);
		}
		else if (data is BaseDailyTask)
		{
			UpdateContentWithDailyMission(data as BaseDailyTask, isSelected);
		}
		// Stored after the fill, so the click handlers and InteralFrameUpdate act on the same
		// object the widgets now describe.
		mCurrentContent = data;
	}

	/// <summary>
	/// Chooses which reward group is visible and fills it. A null reward and REWARD_TYPE_NOTHING
	/// hide both groups. Gem and gold show the amount group, while module, module-2 and blueprint
	/// show the item group. Any other type leaves the groups as the previous content set them.
	/// </summary>
	private void UpdateRewardDisplay(AdventureBookReward reward)
	{
		if (reward == null)
		{
			GroupRewardAsGemOrGold.SetActive(false);
			GroupRewardAsModuleOrShip.SetActive(false);
		}
		else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM || reward.RewardType == AdventureBookReward.REWARD_TYPE_GOLD)
		{
			GroupRewardAsGemOrGold.SetActive(true);
			GroupRewardAsModuleOrShip.SetActive(false);

			if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM)
			{
				SpriteRewardGemOrGoldThumbnail.spriteName = "currency_gem";
				// The gem icon is enlarged by half from the Awake size and floored, so a 40x40
				// original becomes 60x60. Gold resets to the original size, so a cell reused from
				// a gem reward shrinks back.
				SpriteRewardGemOrGoldThumbnail.width = Mathf.FloorToInt(1.5f * SpriteRewardGemOrGoldThumbnailSize.x);
				SpriteRewardGemOrGoldThumbnail.height = Mathf.FloorToInt(1.5f * SpriteRewardGemOrGoldThumbnailSize.y);
			}
			else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GOLD)
			{
				SpriteRewardGemOrGoldThumbnail.spriteName = "currency_gold";
				SpriteRewardGemOrGoldThumbnail.width = Mathf.FloorToInt(SpriteRewardGemOrGoldThumbnailSize.x);
				SpriteRewardGemOrGoldThumbnail.height = Mathf.FloorToInt(SpriteRewardGemOrGoldThumbnailSize.y);
			}
			

			// Zero and negative amounts print "0". The "#,#" custom pattern yields an empty string
			// for zero, and otherwise groups thousands with the current culture's separator, for
			// example 12500 as "12,500".
			if (reward.Amount <= 0)
			{
				LblNumberOfRewardGoldOrGem.text = "0";
			}
			else
			{
				LblNumberOfRewardGoldOrGem.text = reward.Amount.ToString("#,#");
			}

		}
		else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE || reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE_2)
		{
			GroupRewardAsGemOrGold.SetActive(false);
			GroupRewardAsModuleOrShip.SetActive(true);
			// Modules show the raw reward name as their label. The thumbnail comes from a lookup
			// in the reward module database, which is loaded on first use.
			LblModuleOrShipName.text = reward.ModuleOrShipName;

			ModuleItem module = GetModuleItemFromName(reward.ModuleOrShipName);

			SpriteModuleOrShipThumbnail.spriteName = module.GetThumbnailSpriteName();
		}
		else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_BLUEPRINT)
		{
			GroupRewardAsGemOrGold.SetActive(false);
			GroupRewardAsModuleOrShip.SetActive(true);

			// Blueprints are built from the reward name and show the created item's own Name, not
			// the raw reward string.
			BluePrintItem item = BluePrintItem.CreateFromBluePrintName(reward.ModuleOrShipName);
			SpriteModuleOrShipThumbnail.spriteName = item.GetThumbnailSpriteName();
			LblModuleOrShipName.text = item.Name;
		}
		else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_NOTHING)
		{
			GroupRewardAsGemOrGold.SetActive(false);
			GroupRewardAsModuleOrShip.SetActive(false);
		}
	}

	/// <summary>
	/// Button logic for normally claimable content. Completion is checked before failure: a
	/// completed item shows an enabled CLAIM or a disabled green CLAIMED, a failed one a disabled
	/// red Failed, and anything else a disabled ON GOING. The bracketed hex and [-] markers are
	/// NGUI color tags.
	/// </summary>
	private void UpdateClaimButtonDisplay(bool isComplete, bool isClaimed, bool isFailed)
	{
		// Cleared first, so a cooldown left by earlier content in a reused cell stops Update from
		// overwriting the new label.
		isSupportDevTask = false;

		if (isComplete)
		{
			if (!isClaimed)
			{
				BttnClaim.LabelText.text = "CLAIM";
				BttnClaim.Enable();
			}
			else
			{
				BttnClaim.LabelText.text = "[009900]CLAIMED[-]";
				BttnClaim.Disable();
			}
		}
		else if (isFailed)
		{
			BttnClaim.LabelText.text = "[990000]Failed[-]";
			BttnClaim.Disable();
		}
		else
		{
			BttnClaim.LabelText.text = "ON GOING";
			BttnClaim.Disable();
		}
	}

	/// <summary>
	/// Button logic for the support-developer task. If a video can be watched, it shows an enabled
	/// WATCH. Otherwise, a completed task shows ALL CLAIMED and an uncompleted one starts the
	/// cooldown display.
	/// </summary>
	private void UpdateSupportDevButtonDisplay(bool canWatch, bool isComplete, DateTime timeUntilNext)
	{
		if (canWatch)
		{
			BttnClaim.LabelText.text = "WATCH";
			BttnClaim.Enable();
		}
		else
		{
			if (isComplete)
			{
				BttnClaim.LabelText.text = "[009900]ALL CLAIMED[-]";
				BttnClaim.Disable();
			}
			else
			{
				// Setting the flag hands the label to Update until the target time passes.
				isSupportDevTask = true;
				mTimeUntilCanWatchAgain = timeUntilNext;
				// Seeds the label with the TimeSpan's default text. On the next frame Update
				// replaces it with the "Next in" format.
				BttnClaim.LabelText.text = mTimeUntilCanWatchAgain.Subtract(DateTime.Now).ToString();
				BttnClaim.Disable();
			}
		}
	}

	/// <summary>
	/// MakePixelPerfect first sets the sprite to its atlas size, and the utility then sizes it
	/// against the 72x72 box. Every resize therefore starts from the native size, not from what
	/// earlier content left.
	/// </summary>
	private void ForceUpdateSpriteThumbnailSize()
	{
		SpriteThumbnail.MakePixelPerfect();
		Utility.ResizeUISpriteToFitSize(SpriteThumbnail, SPRITE_THUMBNAIL_WIDTH, SPRITE_THUMBNAIL_HEIGHT);
	}

	/// <summary>
	/// Location row. The title is the upper-cased name plus a newline only when a sector exists,
	/// which puts the upper-cased sector caption on the line below. Progress is discovered over
	/// total planets, so 3 of 10 shows "3/10". This row always passes false for the failed state.
	/// </summary>
	private void UpdateContentWithLocation(AncientLocation location, bool isSelected)
	{
		SpriteThumbnail.spriteName = location.ThumbnailSpriteName;
		ForceUpdateSpriteThumbnailSize();

		LblTitle.text = location.Name.ToUpper() + ((!String.IsNullOrEmpty(location.Sector)) ? "\n" : String.Empty);
		LblCaption.text = location.Sector.ToUpper();
		LblProgress.text = string.Format("{0}/{1}", location.NumberOfDiscoveredPlanet, location.NumberOfTotalPlanet);
		UpdateRewardDisplay(location.Reward);

		UpdateClaimButtonDisplay(location.IsCompleted(), location.WasClaimed(), false);
	}

	/// <summary>
	/// Same layout as a location row, with collected over total pieces as progress and no failed
	/// state.
	/// </summary>
	private void UpdateContentWithTreasure(Treasure treasure, bool isSelected)
	{
		SpriteThumbnail.spriteName = treasure.ThumbnailSpriteName;
		ForceUpdateSpriteThumbnailSize();

		LblTitle.text = treasure.Name.ToUpper() + ((!String.IsNullOrEmpty(treasure.Sector)) ? "\n" : String.Empty);
		LblCaption.text = treasure.Sector.ToUpper();
		LblProgress.text = string.Format("{0}/{1}", treasure.NumberOfCollectedPeices, treasure.NumberOfTotalPeices);
		UpdateRewardDisplay(treasure.Reward);

		UpdateClaimButtonDisplay(treasure.IsCompleted(), treasure.WasClaimed(), false);
	}

	/// <summary>
	/// Same layout as a location row, with captures over required captures as progress and no
	/// failed state.
	/// </summary>
	private void UpdateContentWithBountyHunter(BountyHunter bountyHunter, bool isSelected)
	{
		SpriteThumbnail.spriteName = bountyHunter.ThumbnailSpriteName;
		ForceUpdateSpriteThumbnailSize();

		LblTitle.text = bountyHunter.Name.ToUpper() + ((!String.IsNullOrEmpty(bountyHunter.Sector)) ? "\n" : String.Empty);
		LblCaption.text = bountyHunter.Sector.ToUpper();
		LblProgress.text = string.Format("{0}/{1}", bountyHunter.NumberOfCaptures, bountyHunter.NumberOfRequiredCaptures);
		UpdateRewardDisplay(bountyHunter.Reward);

		UpdateClaimButtonDisplay(bountyHunter.IsCompleted(), bountyHunter.WasClaimed(), false);
	}

	/// <summary>
	/// Daily tasks are dispatched on TaskType, and each branch casts to its concrete task class to
	/// read the counters. The arena, shop, gold, missile, escape and enemy-targeting branches pass
	/// IsTaskFail to the button. Destroy-ship, traveler, distress and visit-other pass false, and
	/// support-developer uses its own button logic.
	/// </summary>
	private void UpdateContentWithDailyMission(BaseDailyTask task, bool isSelected)
	{
		// The four ship-destroying types share one thumbnail and the DestroyShipsDailyTask
		// counters. They differ only in title and caption text.
		if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyAnyShip 
			|| task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyPirateShip
			|| task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyRebelShip
			|| task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyWolfShip)
		{
			string titleString = string.Empty;
			string captionString = string.Empty;
			if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyAnyShip)
			{
				titleString = "Beat them up";
				captionString = "Destroy enemy spaceships";

			}
			else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyPirateShip)
			{
				titleString = "Hunt the pirates";
				captionString = "Destroy pirate spaceships";
			}
			else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyRebelShip)
			{
				titleString = "Fight the rebels";
				captionString = "Destroy rebel spaceships";
			}
			else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyWolfShip)
			{
				titleString = "Dominate the wolves";
				captionString = "Destroy wolf spaceships";
			}

			SpriteThumbnail.spriteName = "adv_dailytask_destroyship";
			// Daily titles end in a newline so the caption sits on the line below, as the sector
			// caption does for the other content types.
			LblTitle.text = titleString.ToUpper() + "\n";
			LblCaption.text = captionString;
			DestroyShipsDailyTask castedTask = task as DestroyShipsDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfShipsHaveBeenDestroyed, castedTask.NumberOfShipsMustBeDestroyed);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), false);
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.TheTraveler)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_travel";
			LblTitle.text = "Discover space\n".ToUpper();
			LblCaption.text = "Visit nodes";
			TheTravelerDailyTask castedTask = task as TheTravelerDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfPlanetsHaveBeenVisited, castedTask.NumberOfPlanetsMustBeVisited);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), false);
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DistressSignal)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_distress";
			LblTitle.text = "Take a look\n".ToUpper();
			LblCaption.text = "Check out the distress signal";
			DistressSignalDailyTask castedTask = task as DistressSignalDailyTask;
			// The distress signal has no counter, so progress is 1/1 once completed and 0/1
			// before. The caption set here is replaced every frame by the countdown in
			// InteralFrameUpdate.
			LblProgress.text = string.Format("{0}/1", castedTask.IsCompleted() ? 1 : 0);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), false);
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.VisitOther)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_remoteuser";
			LblTitle.text = "Make contact\n".ToUpper();
			LblCaption.text = "Visit other player's spaceships";
			VisitOtherUserDailyTask castedTask = task as VisitOtherUserDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfUserHaveBeenVisited, castedTask.NumberOfUsersMustBeVisited);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), false);
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.ArenaVisit)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_arenavisit";
			LblTitle.text = "Become a gladiator\n".ToUpper();
			LblCaption.text = "Enter the space arena";
			ArenaVisitDailyTask castedTask = task as ArenaVisitDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfArenaHaveBeenVisited, castedTask.NumberOfArenaMustBeVisited);

			// From here on, branches forward IsTaskFail. An expired but uncompleted task shows
			// Failed instead of ON GOING, and completion still wins if both are true.
			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.Shopaholic)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_shopvisit";
			LblTitle.text = "Go shopping\n".ToUpper();
			LblCaption.text = "Travel to store nodes";
			ShopaholicDailyTask castedTask = task as ShopaholicDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfShopHasBeenEntered, castedTask.NumberOfShopMustBeEntered);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.GoldCollector)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_earngold";
			LblTitle.text = "Get rich\n".ToUpper();
			LblCaption.text = "Earn some gold";
			GoldCollectorDailyTask castedTask = task as GoldCollectorDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfGoldHasBeenCollected, castedTask.NumberOfGoldMustBeCollected);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.ArenaWin)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_arenawin";
			LblTitle.text = "Rule the arena\n".ToUpper();
			LblCaption.text = "Win battle in the space arena";
			ArenaWinDailyTask castedTask = task as ArenaWinDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfArenaHaveBeenWon, castedTask.NumberOfArenaMustBeWon);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.MissileFire)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_missilefire";
			LblTitle.text = "Nuke them all\n".ToUpper();
			LblCaption.text = "Use missile";
			MissileFireDailyTask castedTask = task as MissileFireDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.EscapeBattle)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_escape";
			LblTitle.text = "Retreat\n".ToUpper();
			LblCaption.text = "Escape from battle";
			EscapeBattleDailyTask castedTask = task as EscapeBattleDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyEnemyWeapon)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_enemyweapon";
			LblTitle.text = "Disarm your enemy\n".ToUpper();
			LblCaption.text = "Disable enemy's weapon module";
			DestroyEnemyWeaponDailyTask castedTask = task as DestroyEnemyWeaponDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyEnemyShield)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_enemyshield";
			LblTitle.text = "Break through\n".ToUpper();
			LblCaption.text = "Disable enemy's shield module";
			DestroyEnemyShieldModuleDailyTask castedTask = task as DestroyEnemyShieldModuleDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_enemybridge";
			LblTitle.text = "Lock on target\n".ToUpper();
			LblCaption.text = "Disable enemy's bridge module";
			DestroyEnemyBridgeDailyTask castedTask = task as DestroyEnemyBridgeDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.AttackEnemy)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_attackenemy";
			LblTitle.text = "Open Fire\n".ToUpper();
			LblCaption.text = "Launch attack on enemy spaceship";
			AttackEnemyDailyTask castedTask = task as AttackEnemyDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.KillEnemyCrew)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_enemycrew";
			LblTitle.text = "Knock down\n".ToUpper();
			LblCaption.text = "Knock down enemy crew";
			KillEnemyCrewDailyTask castedTask = task as KillEnemyCrewDailyTask;
			LblProgress.text = string.Format("{0}/{1}", castedTask.NumberOfActionDone, castedTask.NumberOfActionRequired);

			UpdateClaimButtonDisplay(task.IsCompleted(), task.WasClaimed(), task.IsTaskFail());
		}
		else if (task.TaskType == AdventureBookDailyTaskTypeEnum.SupportDeveloper)
		{
			SpriteThumbnail.spriteName = "adv_dailytask_supportdev";
			LblTitle.text = "Support Developer\n".ToUpper();
			LblCaption.text = "Support dev by watch video ads";
			SupportDeveloperDailyTask castedTask = task as SupportDeveloperDailyTask;
			// Like the distress signal, this task has no counter, so progress is derived from
			// completion alone.
			if (castedTask.IsCompleted())
			{
				LblProgress.text = "1/1";
			}
			else
			{
				LblProgress.text = "0/1";
			}
			
			// Uses UpdateSupportDevButtonDisplay instead of UpdateClaimButtonDisplay, so this row
			// offers WATCH and a cooldown instead of CLAIM.
			UpdateSupportDevButtonDisplay(castedTask.CanWatch(), castedTask.IsCompleted(), castedTask.TimeUntilCanWatchAgain());

		}
		// Runs after the branch, so every daily type, and any type matching no branch, is resized
		// to the box and has its reward shown.
		ForceUpdateSpriteThumbnailSize();
		UpdateRewardDisplay(task.Reward);
	}

	/// <summary>
	/// Per-frame hook from the base cell controller. For a distress-signal task, it overrides the
	/// caption with the remaining time. Under half a second left shows dashes. Otherwise the span's
	/// components are formatted as HH:MM:SS, so 2 h 3 min 4 s gives "02:03:04".
	/// </summary>
	protected override void InteralFrameUpdate()
	{
		base.InteralFrameUpdate();
		
		if(mCurrentContent is DistressSignalDailyTask)
		{

			TimeSpan timeLeft =  (mCurrentContent as DistressSignalDailyTask).GetTimeLeft();

			if(timeLeft.TotalSeconds < 0.5)
			{
				LblCaption.text = "--.--.--";
				return;
			}

			string timeString = string.Format("{0:00}:{1:00}:{2:00}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);

			LblCaption.text = timeString;
		}
	}

	/// <summary>
	/// Turns the claimed reward into an Item for the reward panel. Gem and gold become a
	/// GameResourceItem with the amount. A module is resolved through
	/// ModuleItemDB.CachedAllModuleItemsDB rather than the reward module database used for display.
	/// A blueprint is built from its name, and every other type, including module-2 and nothing,
	/// returns null.
	/// </summary>
	private Item CreateItemFromAdventureBookReward(AdventureBookReward reward)
	{
		if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM)
		{
			byte resourceType = GameResourceItem.TYPE_MAIN_GEM;
			int amount = reward.Amount;
			GameResourceItem item = new GameResourceItem(resourceType, amount);
			return item;
		}
		if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GOLD)
		{
			byte resourceType = GameResourceItem.TYPE_MAIN_GOLD;
			int amount = reward.Amount;
			GameResourceItem item = new GameResourceItem(resourceType, amount);
			return item;
		}
		if (reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE)
		{
			ModuleItem moduleItem = ModuleItemDB.CachedAllModuleItemsDB.QueryByName(reward.ModuleOrShipName);
			return moduleItem;
		}
		if (reward.RewardType == AdventureBookReward.REWARD_TYPE_BLUEPRINT)
		{
			BluePrintItem item = BluePrintItem.CreateFromBluePrintName(reward.ModuleOrShipName);
			return item;
		}

		return null;
	}

	/// <summary>
	/// Reward captured at click time. It is kept across the asynchronous report and grant
	/// callbacks, so OnRewardGet shows the same reward that was claimed.
	/// </summary>
	private AdventureBookReward _reward;

	/// <summary>
	/// Gem flag and amount sent with the claim report. Both are reset on each click and set only
	/// for gem rewards.
	/// </summary>
	private bool isRewardGem = false;
	private int rewardGemAmount = 0;

	/// <summary>
	/// First step of claiming. It clears the reward panel, captures the reward and its gem data,
	/// and plays the select sound. It stops with an error dialog if the manager is missing or a
	/// module reward would not fit in cargo. Otherwise it shows the activity indicator and reports
	/// the claim for the content's mission type, with OnReportClaim as the callback.
	/// </summary>
	private void AdventureBookTableViewCellController_OnClicked(NGUIButtonEvent obj)
	{
		RewardPanelUI.Current.ClearRewardItems();

		_reward = GetRewardFromCurrentContent();

		isRewardGem = false;
		rewardGemAmount = 0;
		if (_reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM)
		{
			isRewardGem = true;
			rewardGemAmount = _reward.Amount;
		}

		SystemAudio.Instance.UISelect();

		if (AdventureBookManager.Instance == null)
		{
			Debug.Log("Can't claim due to AdventureBookManager.Instance is null");
			ConfirmDialogUI.Instance.Show("Something went wrong. Please try again later.", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
			return;
		}

		if (_reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE)
		{
			Ship ship = Game.Current.Team.Ship;
			int numOfItems = ship.Cargo.GetNumberOfTotalItems();
			// The cargo check applies only to REWARD_TYPE_MODULE. For example, 20 items in a
			// 20-slot cargo blocks the claim before anything is reported.
			if (numOfItems >= ship.Cargo.GetSize())
			{
				Debug.Log("AdventureBookTableCellViewController - Cannot claim module item as reward. Due to Cargo was full already!!");
				ConfirmDialogUI.Instance.Show("Your cargo is full. Please discard your item and try again.", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
				return;
			}
		}

		if (mCurrentContent is BaseDailyTask)
		{
			Debug.Log("Daily task claim");
			// The indicator stays up until OnReportClaim takes its failure branch or OnRewardGet
			// runs.
			ActivityIndicatorUI.Current.Show();
			string dailyTaskKey = string.Empty;
			// Daily tasks are reported under MissionType.Daily with the local dailyTaskKey.
			// Location, treasure and bounty pass their own Key.
			AdventureBookBackupManager.Instance.ReportClaim(AdventureBookBackupManager.MissionType.Daily, dailyTaskKey, AdventureBookBackupManager.MissionProgress.Claimed, isRewardGem, rewardGemAmount, OnReportClaim);
		}
		else if (mCurrentContent is AncientLocation)
		{
			AncientLocation location = mCurrentContent as AncientLocation;
			ActivityIndicatorUI.Current.Show();
			AdventureBookBackupManager.Instance.ReportClaim(AdventureBookBackupManager.MissionType.Ancient, location.Key, AdventureBookBackupManager.MissionProgress.Claimed, isRewardGem, rewardGemAmount, OnReportClaim);
		}
		else if (mCurrentContent is Treasure)
		{
			Treasure treasure = mCurrentContent as Treasure;
			ActivityIndicatorUI.Current.Show();
			AdventureBookBackupManager.Instance.ReportClaim(AdventureBookBackupManager.MissionType.Treasure, treasure.Key, AdventureBookBackupManager.MissionProgress.Claimed, isRewardGem, rewardGemAmount, OnReportClaim);
		}
		else if (mCurrentContent is BountyHunter)
		{
			BountyHunter bounty = mCurrentContent as BountyHunter;
			ActivityIndicatorUI.Current.Show();
			AdventureBookBackupManager.Instance.ReportClaim(AdventureBookBackupManager.MissionType.Bounty, bounty.Key, AdventureBookBackupManager.MissionProgress.Claimed, isRewardGem, rewardGemAmount, OnReportClaim);
		}
	}

	/// <summary>
	/// Third step. When a reward was captured, it asks the manager to grant _reward with
	/// OnRewardGet as the callback, but only if the flag is true. A false flag shows error x10201
	/// and grants nothing.
	/// </summary>
	private void ReportGaveReward(bool _checkCurrentContent)
	{
		if (_reward != null)
		{

			if (_checkCurrentContent)
			{

				// The grant result arrives asynchronously in OnRewardGet, which reads _reward
				// again, so _reward must not change in between.
				AdventureBookManager.Instance.GiveReward(_reward, OnRewardGet);

				Debug.Log("Give Reward Reported");

			}
			else
			{
				Debug.Log("Can't claim due to mCurrentContent is null");
				ConfirmDialogUI.Instance.Show("Cannot Claim reward due to technical error [x10201].", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
				return;
			}
			
		}
	}

	/// <summary>
	/// Second step, called with the server's answer to ReportClaim. On success it re-checks the
	/// manager (error x10202). For the content type, it then decrements the matching new-claim
	/// notification counter by one, marks the object claimed, requests the grant, and sends
	/// analytics labelled with the title text. On failure it hides the indicator, shows a
	/// connection error and marks nothing claimed.
	/// </summary>
	private void OnReportClaim(bool result, string message)
	{
		if (result)
		{
			if (AdventureBookManager.Instance == null)
			{
				Debug.Log("Can't claim due to AdventureBookManager.Instance is null");
				ConfirmDialogUI.Instance.Show("Cannot Claim reward due to technical error [x10202].", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
				return;
			}

			if (mCurrentContent is BaseDailyTask)
			{
				BaseDailyTask mission = mCurrentContent as BaseDailyTask;

				// Notification Update.
				AdventureBookManager.Instance.UpdateNotificationNumberByKey("notf_dailytask_new_claim", 1, AdventureBookManager.NotificationUpdateType.Decrement);

				// Mark that this mission has been claimed.
				mission.Claim();
				// For daily tasks the grant is not requested directly. The manager's daily-task
				// claim step receives ReportGaveReward as its callback.
				AdventureBookManager.Instance.DailyTask_DidClaimReward(ReportGaveReward);

				UpdateContent(mCurrentContent, false);

				Debug.Log("On Report Claim Daily Task");

				//Analytics
				JALRATOAdjustHelper.TRACK_EVENT_DAILY_REWARD_CLAIMED(null);

				//Analytics 
				GoogleAnalyticManager.current.TrackEvent("AdventureBook", "Claim", this.LblTitle.text, 1f);
			}
			else if (mCurrentContent is AncientLocation)
			{
				AncientLocation location = mCurrentContent as AncientLocation;

				// Notification Update.
				AdventureBookManager.Instance.UpdateNotificationNumberByKey("notf_location_new_claim", 1, AdventureBookManager.NotificationUpdateType.Decrement);

				location.Claim();
				// The argument repeats the type check that selected this branch, so it is true
				// here and the grant goes ahead.
				ReportGaveReward((mCurrentContent is AncientLocation));

				//Analytics
				JALRATOAdjustHelper.TRACK_EVENT_LOCATION_REWARD_CLAIMED(null);

				//Analytics 
				GoogleAnalyticManager.current.TrackEvent("AdventureBook", "Claim", this.LblTitle.text, 1f);
			}
			else if (mCurrentContent is Treasure)
			{
				Treasure treasure = mCurrentContent as Treasure;

				// Notification Update.
				AdventureBookManager.Instance.UpdateNotificationNumberByKey("notf_treasure_new_claim", 1, AdventureBookManager.NotificationUpdateType.Decrement);

				treasure.Claim();
				ReportGaveReward((mCurrentContent is Treasure));

				//Analytics
				JALRATOAdjustHelper.TRACK_EVENT_TREASURE_REWARD_CLAIMED(null);

				//Analytics 
				GoogleAnalyticManager.current.TrackEvent("AdventureBook", "Claim", this.LblTitle.text, 1f);
			}
			else if (mCurrentContent is BountyHunter)
			{
				BountyHunter bounty = mCurrentContent as BountyHunter;

				// Notification Update.
				AdventureBookManager.Instance.UpdateNotificationNumberByKey("notf_bounty_new_claim", 1, AdventureBookManager.NotificationUpdateType.Decrement);

				bounty.Claim();
				ReportGaveReward((mCurrentContent is BountyHunter));
				
				//Analytics
				JALRATOAdjustHelper.TRACK_EVENT_BOUNTY_REWARD_CLAIMED(null);

				//Analytics 
				GoogleAnalyticManager.current.TrackEvent("AdventureBook", "Claim", this.LblTitle.text, 1f);
			}
			// Redraws the row from the now-claimed object for every content type. The button
			// becomes a disabled CLAIMED, which blocks a second claim from this row.
			UpdateContent(mCurrentContent, false);
		}
		else
		{
			ActivityIndicatorUI.Current.Hide();
			Debug.Log("Claim failed. due to can't report claim to parse.");
			ConfirmDialogUI.Instance.Show("Can't connect to the server, please try again later.", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
		}
	}

	/// <summary>
	/// Fourth step. It hides the indicator in both outcomes. On success it builds the display item
	/// from _reward and shows it in the reward panel over a dark background. On failure it logs the
	/// message and shows a connection error.
	/// </summary>
	private void OnRewardGet(bool result, string message)
	{
		if (result)
		{
			ActivityIndicatorUI.Current.Hide();

			Item rewardItemToBeShow = CreateItemFromAdventureBookReward(_reward);

			RewardPanelUI.Current.AddRewardItem(rewardItemToBeShow);
			RewardPanelUI.Current.ShowWithDarkBackground(null);
		}
		else
		{
			ActivityIndicatorUI.Current.Hide();
			Debug.Log("Reward failed. " + message);
			ConfirmDialogUI.Instance.Show("Can't connect to the server, please try again later.", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
		}
	}

	/// <summary>
	/// Returns the Reward of the current content for the four handled types, or null for any other
	/// object.
	/// </summary>
	private AdventureBookReward GetRewardFromCurrentContent()
	{
		AdventureBookReward reward = null;
		if (mCurrentContent is BaseDailyTask)
		{
			reward = (mCurrentContent as BaseDailyTask).Reward;
		}
		else if (mCurrentContent is AncientLocation)
		{
			reward = (mCurrentContent as AncientLocation).Reward;
		}
		else if (mCurrentContent is Treasure)
		{
			reward = (mCurrentContent as Treasure).Reward;
		}
		else if (mCurrentContent is BountyHunter)
		{
			reward = (mCurrentContent as BountyHunter).Reward;
		}

		return reward;
	}

	/// <summary>
	/// Opens a detail page for the current reward. A module found in the reward module database
	/// opens the item detail page in view mode. A blueprint opens the ship store in blueprint-view
	/// mode. Other reward types, a null reward or a failed lookup only log.
	/// </summary>
	private void AdventureBookTableViewCellController_ModuleOrShipOnClicked(NGUIButtonEvent obj)
	{
		AdventureBookReward reward = null;
		if (mCurrentContent is AncientLocation)
		{
			reward = (mCurrentContent as AncientLocation).Reward;
		}
		else if (mCurrentContent is Treasure)
		{
			reward = (mCurrentContent as Treasure).Reward;
		}
		else if (mCurrentContent is BountyHunter)
		{
			reward = (mCurrentContent as BountyHunter).Reward;
		}
		else if (mCurrentContent is BaseDailyTask)
		{
			reward = (mCurrentContent as BaseDailyTask).Reward;
		}

		if (reward != null)
		{
			if (reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE)
			{
				Debug.Log("AdventureBookUIPage - Trying to show info of " + reward.ModuleOrShipName);
				SystemAudio.Instance.UISelect();
				ModuleItem module = GetModuleItemFromName(reward.ModuleOrShipName);
				if (module != null)
				{
					ItemDetailUIPage.ItemDetailUIPageArgument arg = new ItemDetailUIPage.ItemDetailUIPageArgument();
					arg.Item = module;
					arg.OpeningPurpose = ItemDetailUIPage.Purpose.View;
					InGameMenuController.Current.Next(UIPage.MenuPageType.ItemDetail, arg);
				}
				else
				{
					Debug.LogError("AdventureBookUIPage - Cannot Query module by name: " + reward.ModuleOrShipName);
				}
				
			}

			if (reward.RewardType == AdventureBookReward.REWARD_TYPE_BLUEPRINT)
			{
				Debug.Log("AdventureBookUIPage - Trying to show info of " + reward.ModuleOrShipName);
				SystemAudio.Instance.UISelect();
				BluePrintItem item = BluePrintItem.CreateFromBluePrintName(reward.ModuleOrShipName);
				if (item != null)
				{
					ShipStoreUIPage.ShipStoreUIPageArgument arg = new ShipStoreUIPage.ShipStoreUIPageArgument();
					arg.OpeningPurpose = ShipStoreUIPage.Purpose.ViewBlueprint;
					arg.BluePrint = item;
					InGameMenuController.Current.Next(UIPage.MenuPageType.ShipStore, arg);
				}
				else
				{
					Debug.LogError("AdventureBookUIPage - Cannot Query blueprint by name: " + reward.ModuleOrShipName);
				}
			}
		}
	}

	/// <summary>
	/// Loads the reward module database lazily on the first request, then looks the module up by
	/// its name. The result can be null, as the module click handler checks.
	/// </summary>
	private ModuleItem GetModuleItemFromName(String moduleItemName)
	{
		if (!RewardModuleItemDatabase.GetInstance().IsLoaded)
		{
			RewardModuleItemDatabase.GetInstance().Load();
		}

		ModuleItem module = RewardModuleItemDatabase.GetInstance().GetModuleItem(moduleItemName);

		return module;
	}

	/// <summary>
	/// Returns the live title label, which UpdateContent rewrites on every refill of the cell.
	/// </summary>
	public UILabel GetTitleLabel()
	{
		return LblTitle;
	}

	/// <summary>
	/// Returns the live main thumbnail sprite. Its name and size are reset on every UpdateContent.
	/// </summary>
	public UISprite GetSpriteThumbnail()
	{
		return SpriteThumbnail;
	}
}
