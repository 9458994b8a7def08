/*
 * Moves crew between a ship and the hangar by dragging portrait cells between two tables, and
 * dismisses a selected crew member. Cell objects are pooled in two lists and reused on every open,
 * one cell per ship slot and one per hangar slot. Occupied cells always come first and empty ones
 * follow with their colliders off; every removal shifts later cells up so this order holds.
 * OnClose reconciles the team with cachedOnBoardCrew by removing and creating crews, saves only
 * when that changed something, and empties the cache for the next open.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using BellaRo;


/// <summary>
/// Page for moving crew between the ship and the hangar. Ship edits stay in cachedOnBoardCrew while
/// the page is open and are applied to the team in OnClose; hangar edits go straight to
/// BellaRo.Hangar.Current.
/// </summary>
public class CrewTransferUIPage : UIPage
{
	/// <summary>
	/// OnOpen requires an argument of this type with Team set; with any other argument type the
	/// cast gives null and reading Team throws.
	/// </summary>
	public class CrewTransferUIPageArgument : UIPageArgument
	{
		public BellaRo.Team Team;
	}

	private const int HANGAR_CREW_CAP = 50;

	/// <summary>
	/// Instantiated once per cell the first time a slot index is reached; the instance must carry a
	/// DragDropItemController and a Collider.
	/// </summary>
	public GameObject crewItemPrefab;

	public DragDropTableViewController shipTable;
	public DragDropTableViewController hangarTable;

	public DragDropItemContainer shipContainer;
	public DragDropItemContainer hangerContainer;

	/// <summary>
	/// Selection marker that CrewTouch reparents onto the touched cell's body; hidden whenever
	/// nothing is selected.
	/// </summary>
	public Transform cursor;

	public UILabel ShipName;
	public UILabel HangarLabel;

	public UILabel crewName;
	public UILabel crewTalent;

	public UILabel crewHp;

	public UILabel levelWpn;
	public UILabel levelPlt;
	public UILabel levelTch;
	public UILabel levelEng;

	public UISprite progressWpn;
	public UISprite progressPlt;
	public UISprite progressTch;
	public UISprite progressEng;

	public SPCUIButton dismissButton;

	public NGUIButtonEvent addCrewSlotButton;

	/// <summary>
	/// Pooled ship cells, index-aligned with cachedOnBoardCrew: cell i shows cached crew i while i
	/// is below the cache count, and every later cell shows the empty sprite.
	/// </summary>
	private List<DragDropItemController> shipCrews;
	/// <summary>
	/// Pooled hangar cells, index-aligned with Hangar.Current's crew order in the same way.
	/// </summary>
	private List<DragDropItemController> hangarCrews;

	private BellaRo.Team team;

	/// <summary>
	/// Ship roster being edited, in cell order. ShipDropCheck, the labels, the removal shifts and
	/// SetEnableCellCollider all read its Count rather than team.CrewsOnBoard.
	/// </summary>
	private List<BellaRo.CrewData> cachedOnBoardCrew;

	/// <summary>
	/// Cell whose crew is shown in the detail panel and which the dismiss dialog acts on; null when
	/// nothing is selected.
	/// </summary>
	private DragDropItemController selectedCrew;

	/// <summary>
	/// Handlers are wired once per component lifetime, and the lists created here persist across
	/// opens, so OnOpen and Refresh extend them instead of replacing them.
	/// </summary>
	private void Awake()
	{
		mPageType = MenuPageType.HangarCrewTransfer;

		shipContainer.DropChecker += ShipDropCheck;
		hangerContainer.DropChecker += HangarDropCheck;

		shipTable.OnFillItem += ShipAddCrew;
		hangarTable.OnFillItem += HangarAddCrew;

		shipTable.OnEmptyItem += ShipRemoveCrew;
		hangarTable.OnEmptyItem += HangarRemoveCrew;

		dismissButton.GetComponent<NGUIButtonEvent>().OnClicked += DismissClick;

		addCrewSlotButton.OnClicked += AddCrewSlotClick;

		shipCrews = new List<DragDropItemController>();
		hangarCrews = new List<DragDropItemController>();

		cachedOnBoardCrew = new List<BellaRo.CrewData>();
	}

	public override void OnOpen(UIPageArgument arg)
	{
		base.OnOpen(arg);

		CrewTransferUIPageArgument pageArgument = arg as CrewTransferUIPageArgument;
		team = pageArgument.Team;

		SetShipLabel(team.CrewsOnBoard.Count, team.Ship.CrewSlot);
		SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);

		selectedCrew = null;
		cursor.gameObject.SetActive(false);

		SetCrewDetail(null);

		// The pool grows only when index i equals its size. After a 4-slot ship and then a 6-slot
		// ship, the second open creates items 4 and 5 and reactivates items 0 to 3.
		for (int i = 0; i < team.Ship.CrewSlot; i++)
		{
			if (shipCrews.Count == i)
			{
				GameObject itemObj = Instantiate(crewItemPrefab);
				DragDropItemController item = itemObj.GetComponent<DragDropItemController>();
				item.pressAndHoldDelay = 0.2f;
				item.OnTouch += CrewTouch;
				item.OnStartDrag += IgnoreHangarItem;
				item.OnStopDrag += NoticeHangarItem;

				shipCrews.Add(item);
			}
			else
			{
				shipCrews[i].gameObject.SetActive(true);
			}

			if (i < team.CrewsOnBoard.Count)
			{
				shipCrews[i].sprite.spriteName = BellaRo.Crew.GetCrewPortraitSpriteName(team.CrewsOnBoard[i].characterType, team.CrewsOnBoard[i].colorPalette.ToString());
				shipCrews[i].data = team.CrewsOnBoard[i].Data;
				shipCrews[i].GetComponent<Collider>().enabled = true;

				// Seeds the cache in the same order as the cells. Appending here relies on OnClose
				// having cleared the cache.
				cachedOnBoardCrew.Add(team.CrewsOnBoard[i].Data);
			}
			else
			{
				shipCrews[i].sprite.spriteName = "empty";
				shipCrews[i].GetComponent<Collider>().enabled = false;
			}
		}

		// Same pooling as the ship loop, sized by the hangar's slot count; entries at or past the
		// hangar's crew total become empty cells.
		for (int i = 0; i < BellaRo.Hangar.Current.CrewSlots; i++)
		{
			if (hangarCrews.Count == i)
			{
				GameObject itemObj = Instantiate(crewItemPrefab);
				DragDropItemController item = itemObj.GetComponent<DragDropItemController>();
				item.pressAndHoldDelay = 0.2f;
				item.OnTouch += CrewTouch;
				item.OnStartDrag += IgnoreShipItem;
				item.OnStopDrag += NoticeShipItem;

				hangarCrews.Add(item);
			}
			else
			{
				hangarCrews[i].gameObject.SetActive(true);
			}

			if (i < BellaRo.Hangar.Current.NumberOfTotalCrews)
			{
				BellaRo.CrewData crewData = BellaRo.Hangar.Current.GetCrewDataAt(i);
				hangarCrews[i].sprite.spriteName =
					BellaRo.Crew.GetCrewPortraitSpriteName(
						BellaRo.CrewData.GetCharacterTypeFromCrewStyle(crewData.Style),
						BellaRo.CrewData.GetColorPaletteFromCrewStyle(crewData.Style).ToString());
				hangarCrews[i].data = crewData;
				hangarCrews[i].GetComponent<Collider>().enabled = true;
			}
			else
			{
				hangarCrews[i].sprite.spriteName = "empty";
				hangarCrews[i].GetComponent<Collider>().enabled = false;
			}
		}

		// Hands the pooled lists to the tables, which raise OnFillItem and OnEmptyItem for the
		// drops handled by the Add and Remove coroutines below.
		shipTable.SetItems(shipCrews);
		hangarTable.SetItems(hangarCrews);

		UnlockAllTable();
	}

	public override void OnClose()
	{
		base.OnClose();

		//Determine remaining crews and sold crews
		bool isCrewChanged = false;
		// Holds crews still on the team whose Data no longer appears in the cache, meaning they
		// were dragged to the hangar or dismissed while the page was open.
		List<BellaRo.Crew> onBoardCrew = new List<BellaRo.Crew>();
		for (int i = 0; i < team.CrewsOnBoard.Count; i++)
		{
			if (!cachedOnBoardCrew.Contains(team.CrewsOnBoard[i].Data))
			{
				isCrewChanged = true;
				onBoardCrew.Add(team.CrewsOnBoard[i]);
				continue;
			}
		}

		//Remove Sold Crew
		for (int i = 0; i < onBoardCrew.Count; i++)
		{
			// Removal runs in a separate loop after the scan, so team.CrewsOnBoard is never
			// modified while it is being iterated.
			team.RemoveOnBoardCrew(onBoardCrew[i]);
			Game.Current.RemoveAgent(onBoardCrew[i]);
		}

		//Add New Crew to Hangar without destroy
		for (int i = 0; i < cachedOnBoardCrew.Count; i++)
		{
			// Matching is by CrewData reference, so a cached entry whose exact object is already
			// on board is kept as it is.
			bool founded = false;
			for (int k = 0; k < team.CrewsOnBoard.Count; k++)
			{
				if (team.CrewsOnBoard[k].Data == cachedOnBoardCrew[i])
				{
					founded = true;
					break;
				}
			}
			if (!founded)
			{
				// Only data dragged in from the hangar reaches this point. The new crew is
				// deactivated at once, and a null result still counts as a change.
				BellaRo.Crew newOnBoardCrew = Game.Current.CreateAndAddCrewFromCrewData(cachedOnBoardCrew[i], team);
				if (newOnBoardCrew != null)
				{
					newOnBoardCrew.gameObject.SetActive(false);
				}
				isCrewChanged = true;
			}
		}

		// Deactivating every pooled cell lets the next OnOpen reactivate exactly as many cells as
		// the next ship and hangar have slots.
		for (int i = 0; i < shipCrews.Count; i++)
		{
			shipCrews[i].gameObject.SetActive(false);
		}

		for (int i = 0; i < hangarCrews.Count; i++)
		{
			hangarCrews[i].gameObject.SetActive(false);
		}

		// This must be cleared before the next OnOpen, which appends to it instead of
		// replacing it.
		cachedOnBoardCrew.Clear();

		// Saving happens only when a crew was removed or created above; moves that touched only
		// the hangar do not trigger this save.
		if (isCrewChanged)
		{
			BellaRo.Hangar.Current.SaveTeam(team, team.ReferenceGuid);
			BellaRo.Hangar.Current.Save();

			Battle.Current.IsPlayerTeamHasBeenChanged = true;
		}

		team = null;
	}

	/// <summary>
	/// Rebuilds both tables like OnOpen, but leaves drag locks alone. The ship's table shows
	/// cachedOnBoardCrew, which keeps the moves not yet saved.
	/// </summary>
	public void Refresh()
	{
		// Needs a prior OnOpen without a following OnClose, because team is null after OnClose.
		// The ship count here comes from the cache, not from the team.
		SetShipLabel(cachedOnBoardCrew.Count, team.Ship.CrewSlot);
		SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);

		selectedCrew = null;
		cursor.gameObject.SetActive(false);

		SetCrewDetail(null);

		for (int i = 0; i < team.Ship.CrewSlot; i++)
		{
			if (shipCrews.Count == i)
			{
				GameObject itemObj = Instantiate(crewItemPrefab);
				DragDropItemController item = itemObj.GetComponent<DragDropItemController>();
				item.pressAndHoldDelay = 0.2f;
				item.OnTouch += CrewTouch;
				item.OnStartDrag += IgnoreHangarItem;
				item.OnStopDrag += NoticeHangarItem;

				shipCrews.Add(item);
			}
			else
			{
				shipCrews[i].gameObject.SetActive(true);
			}

			if (i < cachedOnBoardCrew.Count)
			{
				// Cached entries are CrewData, so the portrait is derived from Style instead of
				// from the Crew fields that OnOpen uses.
				shipCrews[i].sprite.spriteName = BellaRo.Crew.GetCrewPortraitSpriteName(BellaRo.CrewData.GetCharacterTypeFromCrewStyle(cachedOnBoardCrew[i].Style),
					BellaRo.CrewData.GetColorPaletteFromCrewStyle(cachedOnBoardCrew[i].Style).ToString());
				shipCrews[i].data = cachedOnBoardCrew[i];
				shipCrews[i].GetComponent<Collider>().enabled = true;
			}
			else
			{
				shipCrews[i].sprite.spriteName = "empty";
				shipCrews[i].GetComponent<Collider>().enabled = false;
			}
		}

		for (int i = 0; i < BellaRo.Hangar.Current.CrewSlots; i++)
		{
			if (hangarCrews.Count == i)
			{
				GameObject itemObj = Instantiate(crewItemPrefab);
				DragDropItemController item = itemObj.GetComponent<DragDropItemController>();
				item.pressAndHoldDelay = 0.2f;
				item.OnTouch += CrewTouch;
				item.OnStartDrag += IgnoreShipItem;
				item.OnStopDrag += NoticeShipItem;

				hangarCrews.Add(item);
			}
			else
			{
				hangarCrews[i].gameObject.SetActive(true);
			}

			if (i < BellaRo.Hangar.Current.NumberOfTotalCrews)
			{
				BellaRo.CrewData crewData = BellaRo.Hangar.Current.GetCrewDataAt(i);
				hangarCrews[i].sprite.spriteName =
					BellaRo.Crew.GetCrewPortraitSpriteName(
						BellaRo.CrewData.GetCharacterTypeFromCrewStyle(crewData.Style),
						BellaRo.CrewData.GetColorPaletteFromCrewStyle(crewData.Style).ToString());
				hangarCrews[i].data = crewData;
				hangarCrews[i].GetComponent<Collider>().enabled = true;
			}
			else
			{
				hangarCrews[i].sprite.spriteName = "empty";
				hangarCrews[i].GetComponent<Collider>().enabled = false;
			}
		}

		shipTable.SetItems(shipCrews);
		hangarTable.SetItems(hangarCrews);
	}

	/// <summary>
	/// Runs when a hangar item starts dragging. It freezes every other cell and switches the ship
	/// table from dragging to accepting drops, so the item can land only on the ship.
	/// </summary>
	public void IgnoreShipItem(DragDropItemController sender)
	{
		SetEnableCellCollider(false, sender);
		shipTable.dragArea.enabled = false;
		shipTable.dropArea.enabled = true;
	}

	/// <summary>
	/// Mirror of IgnoreShipItem for a ship item being dragged, so the hangar table becomes the drop
	/// target.
	/// </summary>
	public void IgnoreHangarItem(DragDropItemController sender)
	{
		SetEnableCellCollider(false, sender);
		hangarTable.dragArea.enabled = false;
		hangarTable.dropArea.enabled = true;
	}

	/// <summary>
	/// Undoes IgnoreShipItem when the drag stops. Cell colliders come back only for occupied cells.
	/// </summary>
	public void NoticeShipItem()
	{
		SetEnableCellCollider(true, null);
		shipTable.dragArea.enabled = true;
		shipTable.dropArea.enabled = false;
	}

	public void NoticeHangarItem()
	{
		SetEnableCellCollider(true, null);
		hangarTable.dragArea.enabled = true;
		hangarTable.dropArea.enabled = false;
	}

	/// <summary>
	/// Cells at or past the occupied count are skipped, so empty slots keep the disabled collider
	/// that OnOpen, Refresh or the removal shifts gave them. The exception is the dragged item
	/// itself.
	/// </summary>
	private void SetEnableCellCollider(bool enable, DragDropItemController exception)
	{
		for (int i = 0; i < shipCrews.Count; i++)
		{
			if (shipCrews[i] != exception && i < cachedOnBoardCrew.Count) // Crew that never called Spawn should not be able to access
			{
				shipCrews[i].Collider.enabled = enable;
			}
		}

		for (int i = 0; i < hangarCrews.Count; i++)
		{
			if (hangarCrews[i] != exception && i < BellaRo.Hangar.Current.NumberOfTotalCrews) // Crew that never called Spawn should not be able to access
			{
				hangarCrews[i].Collider.enabled = enable;
			}
		}
	}

	/// <summary>
	/// Turns off every ship cell collider and the hangar scroll view. A later NoticeShipItem or
	/// NoticeHangarItem turns the occupied ship cells back on.
	/// </summary>
	public void Tutorial_ForceMoveToShip()
	{
		for (int i = 0; i < shipCrews.Count; i++)
		{
			shipCrews[i].Collider.enabled = false;
		}

		hangarTable.scrollView.enabled = false;
	}

	public Transform Tutorial_GetHangarCrew()
	{
		return hangarCrews[0].body;
	}

	public Transform Tutorial_GetShipPanel()
	{
		// Requires at least three ship cells in the pool.
		return shipCrews[2].body;
	}

	private void CrewTouch(DragDropItemController item)
	{
		// Empty cells hold null data and are ignored. Touching the already selected cell, or a
		// cell with FlyLock set, does nothing.
		BellaRo.CrewData itemData = (BellaRo.CrewData)item.data;
		if (itemData != null)
		{
			if (selectedCrew != item && item.FlyLock == false)
			{
				selectedCrew = item;

				cursor.gameObject.SetActive(true);
				cursor.parent = item.body;
				// Offsets the cursor by half the cell size, e.g. a 100x120 cell gives (50, -60, 0)
				// relative to its body.
				cursor.localPosition = new Vector3(item.size.x / 2.0f, -item.size.y / 2.0f, 0);

				SetCrewDetail((BellaRo.CrewData)item.data);

				// Tells the NGUI widgets under the cursor that their parent changed after the
				// reparenting above.
				NGUITools.MarkParentAsChanged(cursor.gameObject);

				SystemAudio.Instance.UISelect();
			}
		}
	}

	private void SetShipLabel(int itemCount, int cargoSize)
	{
		// Over capacity, the count turns red through NGUI color tags: 7 crew in 6 slots reads
		// "Name ([ff0000]7[-]/6)".
		if (itemCount > cargoSize)
		{
			ShipName.text = team.Ship.ShipName + " ([ff0000]" + itemCount + "[-]/" + cargoSize + ")";
		}
		else
		{
			ShipName.text = team.Ship.ShipName + " (" + itemCount + "/" + cargoSize + ")";
		}
	}

	private void SetHangarLabel(int itemCount, int cargoSize)
	{
		if (itemCount > cargoSize)
		{
			HangarLabel.text = "Hangar ([ff0000]" + itemCount + "[-]/" + cargoSize + ")";
		}
		else
		{
			HangarLabel.text = "Hangar (" + itemCount + "/" + cargoSize + ")";
		}
	}

	private void SetCrewDetail([CanBeNull] BellaRo.CrewData data)
	{
		// Null data resets every field to placeholders and disables the dismiss button.
		if (data == null)
		{
			crewName.text = "No crew selected";
			crewTalent.text = "-";

			crewHp.text = "HP :  -";

			levelWpn.text = "0";
			levelPlt.text = "0";
			levelTch.text = "0";
			levelEng.text = "0";

			progressWpn.fillAmount = 0;
			progressPlt.fillAmount = 0;
			progressTch.fillAmount = 0;
			progressEng.fillAmount = 0;

			dismissButton.Disable();
		}
		else
		{
			crewName.text = data.CrewName;
			crewTalent.text = data.ShortBriefText;

			crewHp.text = "HP :  " + data.BaseHealth;

			levelWpn.text = data.WeaponSkillLevel.ToString();
			levelPlt.text = data.PilotSkillLevel.ToString();
			levelTch.text = data.ScienceSkillLevel.ToString();
			levelEng.text = data.EngineeringSkillLevel.ToString();

			SkillFillAmountCal(progressWpn, data.WeaponSkillLevel, data.WeaponSkillExperience);
			SkillFillAmountCal(progressPlt, data.PilotSkillLevel, data.PilotSkillExperience);
			SkillFillAmountCal(progressTch, data.ScienceSkillLevel, data.ScienceSkillExperience);
			SkillFillAmountCal(progressEng, data.EngineeringSkillLevel, data.EngineeringSkillExperience);

			dismissButton.Enable();
		}

	}

	private void SkillFillAmountCal(UISprite sprite, byte level, int exp)
	{
		if (level >= 10) // Max Lv 10
		{
			sprite.fillAmount = 1;
		}
		else
		{
			// The fill shows progress within the current level. With thresholds of 300 for this
			// level and 500 for the next, 400 exp gives (400-300)/200 = 0.5; exp below the start
			// clamps to 0.
			float expReqBegin = BellaRo.CrewData.CalculateRequiredExperienceForLevel(level);
			float expReqEnd = BellaRo.CrewData.CalculateRequiredExperienceForLevel(level + 1);
			float expOffset = expReqEnd - expReqBegin;
			float _exp = Mathf.Max(0, exp - expReqBegin);

			sprite.fillAmount = _exp / expOffset;
		}
	}

	private void DismissClick(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();

		// Nothing is removed here; OnConfirmDismissCrew does the work only on a yes answer.
		ConfirmDialogUI.Instance.Show("Are you sure want to dismiss?\nDismissed crew will be gone forever.", ConfirmDialogUI.ConfirmTemplate.Regular, OnConfirmDismissCrew, ConfirmDialogUI.ButtonOptions.YesNo);
	}

	private void AddCrewSlotClick(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();

		Debug.Log("[CrewTransferUIPage] Open Cash store");

		CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument();
		arg.OpenTab = CashStoreUIPage.TabType.Slot;
		arg.previousPage = this;
		arg.previousPageType = MenuPageType.HangarCrewTransfer;
		InGameMenuController.Current.Next(MenuPageType.CashStore, arg);

		Game.Current.CurrentPlayerProfile.SetGeneralFlag(PlayerProfile.GENERAL_FLAG_CLICKED_ADD_CREW_SLOT);
	}

	private bool ShipDropCheck()
	{
		// The ship is full when the cache reaches the slot count: 6 slots accept a drop at 5
		// cached crew but not at 6.
		return cachedOnBoardCrew.Count < team.Ship.CrewSlot;
	}

	private bool HangarDropCheck()
	{
		return BellaRo.Hangar.Current.NumberOfTotalCrews < BellaRo.Hangar.Current.CrewSlots;
	}

	private IEnumerator ShipAddCrew(DragDropItemController item)
	{
		// Fills the first empty ship cell, whose index is the cache count before the add;
		// ShipDropCheck keeps that index below the slot count.
		BellaRo.CrewData itemData = (BellaRo.CrewData)item.data;
		if (itemData != null)
		{
			int addedIndex = cachedOnBoardCrew.Count;

			// The flown item is the dragged source. Clearing its flying flag after landing
			// releases any Remove coroutine that is waiting on that same item.
			yield return StartCoroutine(item.FlyTo(shipTable.GetSocketPosition(addedIndex)));

			item.flying = false;
			SystemAudio.Instance.UIOk();

			cachedOnBoardCrew.Add(itemData);

			DragDropItemController addedItem = shipCrews[addedIndex];
			addedItem.sprite.spriteName = BellaRo.Crew.GetCrewPortraitSpriteName(BellaRo.CrewData.GetCharacterTypeFromCrewStyle(itemData.Style),
				BellaRo.CrewData.GetColorPaletteFromCrewStyle(itemData.Style).ToString());
			addedItem.data = itemData;
			addedItem.GetComponent<Collider>().enabled = true;

			// Selects the new cell so the detail panel shows the crew just moved.
			CrewTouch(addedItem);

			SetShipLabel(cachedOnBoardCrew.Count, team.Ship.CrewSlot);
			SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);
		}
	}

	private IEnumerator HangarAddCrew(DragDropItemController item)
	{
		BellaRo.CrewData itemData = (BellaRo.CrewData)item.data;
		if (itemData != null)
		{
			// Same as ShipAddCrew, with the hangar's crew total as the target index and
			// Hangar.Current updated directly.
			int addedIndex = BellaRo.Hangar.Current.NumberOfTotalCrews;

			yield return StartCoroutine(item.FlyTo(hangarTable.GetSocketPosition(addedIndex)));

			item.flying = false;
			SystemAudio.Instance.UIOk();

			BellaRo.Hangar.Current.AddCrewData(itemData);

			DragDropItemController addedItem = hangarCrews[addedIndex];
			addedItem.sprite.spriteName = BellaRo.Crew.GetCrewPortraitSpriteName(BellaRo.CrewData.GetCharacterTypeFromCrewStyle(itemData.Style),
				BellaRo.CrewData.GetColorPaletteFromCrewStyle(itemData.Style).ToString());
			addedItem.data = itemData;
			addedItem.GetComponent<Collider>().enabled = true;

			CrewTouch(addedItem);

			SetShipLabel(cachedOnBoardCrew.Count, team.Ship.CrewSlot);
			SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);
		}
	}

	private IEnumerator ShipRemoveCrew(DragDropItemController item)
	{
		// Waits until the item has finished flying, then puts its body back in the ship table at
		// its original position before shifting data.
		while (item.flying)
		{
			yield return null;
		}

		item.body.parent = shipTable.body;
		item.body.localPosition = item.originLocal;

		BellaRo.CrewData itemData = (BellaRo.CrewData)item.data;
		// Remove takes out the first matching entry. Because cell order matches cache order,
		// removedIndex points at the same position.
		cachedOnBoardCrew.Remove(itemData);

		int removedIndex = shipCrews.IndexOf(item);

		int shipCount = cachedOnBoardCrew.Count;
		// With 3 crew and cell 1 emptied, the cache drops to 2: cell 2 is copied into cell 1, and
		// cell 2 becomes the empty slot. Shifted cells keep their enabled colliders.
		for (int i = removedIndex; i < shipCount; i++)
		{
			DragDropItemController cell = shipCrews[i];
			DragDropItemController nextCell = shipCrews[i + 1];

			cell.sprite.spriteName = nextCell.sprite.spriteName;
			cell.data = nextCell.data;
		}

		shipCrews[shipCount].sprite.spriteName = "empty";
		shipCrews[shipCount].GetComponent<Collider>().enabled = false;
		shipCrews[shipCount].data = null;

		//Refresh cell collider
		NGUITools.MarkParentAsChanged(item.gameObject);

		SetShipLabel(cachedOnBoardCrew.Count, team.Ship.CrewSlot);
		SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);
	}

	private IEnumerator HangarRemoveCrew(DragDropItemController item)
	{
		while (item.flying)
		{
			yield return null;
		}

		item.body.parent = hangarTable.body;
		item.body.localPosition = item.originLocal;

		BellaRo.CrewData itemData = (BellaRo.CrewData)item.data;
		BellaRo.Hangar.Current.RemoveCrewData(itemData);

		int removedIndex = hangarCrews.IndexOf(item);

		// Despite its name, shipCount holds the hangar total after RemoveCrewData; the shift works
		// as in ShipRemoveCrew.
		int shipCount = BellaRo.Hangar.Current.NumberOfTotalCrews;
		for (int i = removedIndex; i < shipCount; i++)
		{
			DragDropItemController cell = hangarCrews[i];
			DragDropItemController nextCell = hangarCrews[i + 1];

			cell.sprite.spriteName = nextCell.sprite.spriteName;
			cell.data = nextCell.data;
		}

		hangarCrews[shipCount].sprite.spriteName = "empty";
		hangarCrews[shipCount].GetComponent<Collider>().enabled = false;
		hangarCrews[shipCount].data = null;

		//Refresh cell collider
		NGUITools.MarkParentAsChanged(item.gameObject);

		SetShipLabel(cachedOnBoardCrew.Count, team.Ship.CrewSlot);
		SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);
	}

	private void OnConfirmDismissCrew(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (!result.Answer) return;

		// Acts on whichever table holds selectedCrew, using the same shift as the Remove
		// coroutines, then clears the selection and saves game data.
		if (shipCrews.Contains(selectedCrew))
		{
			BellaRo.CrewData crewData = (BellaRo.CrewData)selectedCrew.data;

			// The ship crew leaves only the cache here; OnClose later removes the matching Crew
			// from the team.
			cachedOnBoardCrew.Remove(crewData);
			Game.Current.SellCrew(Game.Current.Team.Ship, crewData);

			SystemAudio.Instance.Sell();

			int removedIndex = shipCrews.IndexOf(selectedCrew);

			int shipCount = cachedOnBoardCrew.Count;
			for (int i = removedIndex; i < shipCount; i++)
			{
				DragDropItemController cell = shipCrews[i];
				DragDropItemController nextCell = shipCrews[i + 1];

				cell.sprite.spriteName = nextCell.sprite.spriteName;
				cell.data = nextCell.data;
			}

			shipCrews[shipCount].sprite.spriteName = "empty";
			shipCrews[shipCount].GetComponent<Collider>().enabled = false;
			shipCrews[shipCount].data = null;
		}
		else if (hangarCrews.Contains(selectedCrew))
		{
			BellaRo.CrewData crewData = (BellaRo.CrewData)selectedCrew.data;

			// Hangar crew are removed from Hangar.Current immediately, and their RedemptionPrice
			// is credited.
			BellaRo.Hangar.Current.RemoveCrewData(crewData);
			Game.Current.CurrentPlayerProfile.EarnGold(crewData.RedemptionPrice);

			SystemAudio.Instance.Sell();

			int removedIndex = hangarCrews.IndexOf(selectedCrew);

			int shipCount = BellaRo.Hangar.Current.NumberOfTotalCrews;
			for (int i = removedIndex; i < shipCount; i++)
			{
				DragDropItemController cell = hangarCrews[i];
				DragDropItemController nextCell = hangarCrews[i + 1];

				cell.sprite.spriteName = nextCell.sprite.spriteName;
				cell.data = nextCell.data;
			}

			hangarCrews[shipCount].sprite.spriteName = "empty";
			hangarCrews[shipCount].GetComponent<Collider>().enabled = false;
			hangarCrews[shipCount].data = null;
		}

		selectedCrew = null;
		cursor.gameObject.SetActive(false);
		SetCrewDetail(null);

		SetShipLabel(cachedOnBoardCrew.Count, team.Ship.CrewSlot);
		SetHangarLabel(BellaRo.Hangar.Current.NumberOfTotalCrews, BellaRo.Hangar.Current.CrewSlots);

		Game.Current.SaveData();
	}

	/// <summary>
	/// OnOpen unlocks both tables; Refresh does not, so locks set here survive a Refresh.
	/// </summary>
	public void LockAllTable()
	{
		shipTable.LockAllDragItem();
		hangarTable.LockAllDragItem();
	}

	public void UnlockAllTable()
	{
		shipTable.UnlockAllDragItem();
		hangarTable.UnlockAllDragItem();
	}
}
