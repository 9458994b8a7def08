/*
 * Table cell for store items. UpdateContent tests the data against three item kinds in turn,
 * GemOfferItem, HangarEnhanceItem and ModuleItem, and sets the shared sprites, labels, currency
 * icon, button color and particle effect for the first kind that matches. Only module items
 * flagged as special set isSpecialItem, which makes Update show a restock countdown from the
 * beacon given through SetBeacon. Null data hides the cell; data of none of the three kinds leaves
 * the earlier display as it was.
 */
using System;
using BellaRo.Entity.Offer;
using BellaRo.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoreTableViewCellController : JALRATOTableViewCellController {

	public UISprite panel;
	public UISprite item;
	public UILabel name;
	public UILabel timer;

	public UISprite currency;
	public UILabel price;
	public NGUIButtonEvent button;
	public UILabel action;
	public UISprite btn_background;
	public ParticleSystem particle;

	private bool isSpecialItem;
	/// <summary>
	/// Currency icon size captured in Awake; each layout scales from this base, so reusing a cell
	/// does not stack the 1.4x enlargement used for hangar items.
	/// </summary>
	private Vector2 currencySpriteSize;

	private BellaRo.BeaconShop beacon;
	private TimeSpan timeLeft;

	// Use this for initialization
	protected override void Awake() {
		base.Awake();
		currencySpriteSize = new Vector2(currency.width, currency.height);
	}

	public void DisableBuyButton() {
		button.enabled = false;
		button.GetComponent<Collider>().enabled = false;
	}

	public void EnableBuyButton() {
		button.enabled = true;
		button.GetComponent<Collider>().enabled = true;
	}

	public override void UpdateContent(object data, bool isSelected) {
		base.UpdateContent(data, isSelected);
		if (data != null) {
			gameObject.SetActive(true);
			BellaRo.GemOfferItem gameOfferItem = data as BellaRo.GemOfferItem;
			if (gameOfferItem != null) {
				item.spriteName = gameOfferItem.SpriteName;
				name.text = gameOfferItem.Name;
				name.color = Color.white;
				timer.gameObject.SetActive(false);
				btn_background.color = InGameMenuController.Current.ButtonBlue();
				currency.spriteName = "mainmenu_gold";
				currency.width = Mathf.FloorToInt(currencySpriteSize.x);
				currency.height = Mathf.FloorToInt(currencySpriteSize.y);
				price.text = gameOfferItem.FormattedPrice;
				// Gem offers place the price at x 120 with width 210 and shrink-to-fit. Hangar
				// items use x 140 and width 82, and the module branch does not touch price,
				// currency size or anchors.
				price.transform.localPosition = new Vector3(120, price.transform.localPosition.y, price.transform.localPosition.z);
				price.width = 210;
				price.overflowMethod = UILabel.Overflow.ShrinkContent;
				price.fontSize = 38;

				action.text = "BUY";

				Utility.ResizeUISpriteToFitSize(item, 230, 200);
				particle.gameObject.SetActive(false);
			} else {
				
				BellaRo.HangarEnhanceItem hangarEnhanceItem = data as BellaRo.HangarEnhanceItem;
				if (hangarEnhanceItem != null) {
					item.spriteName = hangarEnhanceItem.GetThumbnailSpriteName();
					name.text = hangarEnhanceItem.Name;
					name.color = Color.white;

					currency.spriteName = "currency_gem";
					// The gem icon is drawn at 1.4 times the captured base size, e.g. a 40x40 base
					// becomes 56x56, and its left and right anchors get absolute offsets of -70
					// and 20.
					currency.width = Mathf.FloorToInt(1.4f* currencySpriteSize.x);
					currency.height = Mathf.FloorToInt(1.4f * currencySpriteSize.y);
					currency.leftAnchor.Set(0, -70);
					currency.rightAnchor.Set(0, 20);

					timer.gameObject.SetActive(false);
					btn_background.color = InGameMenuController.Current.ButtonBlue();

					price.text = string.Format(" {0}", hangarEnhanceItem.Price.ToString());
					price.transform.localPosition = new Vector3(140, price.transform.localPosition.y, price.transform.localPosition.z);
					price.width = 82;
					action.text = "BUY";
					item.MakePixelPerfect();
					particle.gameObject.SetActive(false);
				} else {

					BellaRo.ModuleItem moduleItem = data as BellaRo.ModuleItem;
					if (moduleItem != null) {
						// isSpecialItem drives Update's countdown; it is set from each module item
						// but not by the gem or hangar branches.
						isSpecialItem = false;
						isSpecialItem = moduleItem.IsSpecialItem;

						item.spriteName = moduleItem.GetThumbnailSpriteName();
						name.text = moduleItem.Name;
						name.color = moduleItem.RarityColor;

						currency.spriteName = "currency_gold";
						// Special-type modules are fitted straight into 110x126. Other modules
						// start at native pixel size and shrink to 90%, then are capped per axis;
						// e.g. a 140x100 native sprite gives 126x90, which is fitted into
						// min(126,110) by min(90,126), that is 110x90.
						if (moduleItem.GetModuleType() == BellaRo.ModuleType.SpecialItem) {
							Utility.ResizeUISpriteToFitSize(item, 110f, 126f);
						} else {
							item.MakePixelPerfect();
							var w = Mathf.Floor(0.9f * item.width);
							var h = Mathf.Floor(0.9f * item.height);
							Utility.ResizeUISpriteToFitSize(item, Mathf.Min(w, 110f), Mathf.Min(h, 126f));
						}

						if(isSpecialItem) {
							
							Debug.Log("Special Item " + moduleItem.Name);
							panel.spriteName  = "store_item_iotd";
							timer.gameObject.SetActive(true);
							btn_background.color = InGameMenuController.Current.ButtonYellow();

						} else {
							panel.spriteName	 = "store_item";
							timer.gameObject.SetActive (false);
							btn_background.color = InGameMenuController.Current.ButtonBlue();
						}


						// Rarity above 2 turns on the particle, tinted with the rarity color but
						// keeping the particle's existing alpha.
						if (moduleItem.Data.Rarity > 2) {
							particle.gameObject.SetActive(true);
							var color = moduleItem.RarityColor;
							color.a = particle.startColor.a;
							particle.startColor = color;
						} else {
							particle.gameObject.SetActive(false);
						}

					}
                }
				
			}
		} else {
			gameObject.SetActive(false);
		}
	}

	public void SetBeacon(BellaRo.BeaconShop b) {
		beacon = b;
	}

	// Update is called once per frame
	void Update() {
		// Runs every frame for special items and restores the special panel sprite if it reads
		// store_item.
		if (this.gameObject.activeSelf == true && isSpecialItem == true) {

			if (panel.spriteName == "store_item") {
				panel.spriteName = "store_item_iotd";
			}
			// SetBeacon must have been called before a special item is shown, since beacon is
			// dereferenced here.
			timeLeft = beacon.GetTimeLeftBeforeItemOfTheDayRestock();
			// The countdown shows only while the last restock falls on the same day of the month
			// as now; otherwise the timer is blanked. Once time reaches zero on that day, the last
			// text stays.
			if(beacon.LastRestockTimeItemOfTheDay.Day == DateTime.Now.Day) {
				if(timeLeft.TotalSeconds > 0) {
					timer.text = Mathf.Abs(timeLeft.Hours).ToString("00") + "h " + Mathf.Abs(timeLeft.Minutes).ToString("00") + "m " + Mathf.Abs(timeLeft.Seconds).ToString("00") + "s";
				}
			} else {
				timer.text = string.Empty;
			}
		}
	}


	/// <summary>
	/// Runs the same OnClick path as a real tap.
	/// </summary>
	public void SimulateClickEvent(bool ignoreInputLayer) {
		OnClick();
	}
}
