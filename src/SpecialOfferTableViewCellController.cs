/*
 * Table cell for a special offer. UpdateContent fills it from a SpecialOfferItem and picks one of
 * three layouts: bought (greyed, with the buy button off), forever offer (no time limit group, BUY
 * label) or timed offer (price plus countdown). The data is kept in cacheData so Update can work
 * out each frame the time left until StartPlayDate plus the offer length, and format it by how
 * much remains. When time runs out, Update reports the IAP id to SpecialOfferManager as no longer
 * valid. Null data hides the cell.
 */
using System;
using BellaRo.Entity.Offer;
using UnityEngine;

public class SpecialOfferTableViewCellController : JALRATOTableViewCellController {

	public UITexture OfferPic;
	public UILabel TimerLabel;
	public NGUIButtonEvent Button;
	public UILabel PriceLabel;
	public UISprite ButtonBuyBackground;
	public Transform OfferTimeLimitGroup;
	public Transform OfferNoTimeLimitGroup;
	public UILabel NoTimeLimitGroupPriceLabel;

	private DateTime offerEndIn;
	private TimeSpan timeLeft;
	private bool alreadyBought;
	/// <summary>
	/// Last non-null data passed to UpdateContent; Update reads it each frame, and null data leaves
	/// it unchanged.
	/// </summary>
	private object cacheData;

	private string iapKey;
	/// <summary>
	/// Button background color captured in Awake; unbought offers get it back after the grey used
	/// for bought ones.
	/// </summary>
	private Color buyBackgroundColor;

	// Use this for initialization
	protected override void Awake() {
		base.Awake();
		buyBackgroundColor = ButtonBuyBackground.color;
	}

	public void DisableBuyButton() {
		Button.enabled = false;
		// The event component and the collider on the button object are switched together, so the
		// button neither handles clicks nor catches touches.
		Button.GetComponent<Collider>().enabled = false;
	}

	public void EnableBuyButton() {
		Button.enabled = true;
		Button.GetComponent<Collider>().enabled = true;
	}

	public override void UpdateContent(object data, bool isSelected) {
		base.UpdateContent(data, isSelected);
		if (data != null) {
			cacheData = data;
			gameObject.SetActive(true);
			BellaRo.SpecialOfferItem offerItem = data as BellaRo.SpecialOfferItem;

			if (offerItem != null) {
				OfferPic.mainTexture = Resources.Load<Texture>("SpecialOffer/" + offerItem.SpriteName);
				iapKey = offerItem.IAPProductId;
				alreadyBought = offerItem.AlreadyBought;
				if (this.alreadyBought) {
					PriceLabel.text = "[CCCCCC]BOUGHT[-]";
					Debug.LogFormat("[SpecialOfferTableViewCellController] #1 set priceLabel: {0}", PriceLabel.text);
					ButtonBuyBackground.color = new Color(0.658f, 0.658f, 0.658f);
					this.DisableBuyButton();
					TimerLabel.text = "-";
					OfferNoTimeLimitGroup.gameObject.SetActive(false);
					OfferTimeLimitGroup.gameObject.SetActive(false);
				} else {
					ButtonBuyBackground.color = buyBackgroundColor;
					this.EnableBuyButton();
					if (offerItem.OfferType == SpecialOffer.OfferType.ForeverOffer) {
						OfferNoTimeLimitGroup.gameObject.SetActive(true);
						OfferTimeLimitGroup.gameObject.SetActive(false);

						// The price label is written when a formatted price exists or when the
						// label is still empty, so an empty FormattedPrice does not blank a price
						// already shown.
						if (!String.IsNullOrEmpty(offerItem.FormattedPrice) || String.IsNullOrEmpty(NoTimeLimitGroupPriceLabel.text)) {
							NoTimeLimitGroupPriceLabel.text = offerItem.FormattedPrice;
						}


						PriceLabel.text = "BUY";
						Debug.LogFormat("[SpecialOfferTableViewCellController] #2 set priceLabel: {0}", PriceLabel.text);

					} else {
						OfferNoTimeLimitGroup.gameObject.SetActive(false);
						OfferTimeLimitGroup.gameObject.SetActive(true);

						Debug.LogFormat("[SpecialOfferTableViewCellController] change formatted price of offer item: {0}", offerItem.IAPProductId);

						if (!String.IsNullOrEmpty(offerItem.FormattedPrice) || String.IsNullOrEmpty(NoTimeLimitGroupPriceLabel.text)) {
							NoTimeLimitGroupPriceLabel.text = offerItem.FormattedPrice;
							Debug.LogFormat("[SpecialOfferTableViewCellController] change formatted price to {0}", offerItem.FormattedPrice);
						}

						PriceLabel.text = offerItem.FormattedPrice;
						Debug.LogFormat("[SpecialOfferTableViewCellController] #3 set priceLabel: {0}", PriceLabel.text);
						// End time is the profile's StartPlayDate plus OfferLenghtInMin minutes;
						// for example, an offer of 1440 minutes ends one day after StartPlayDate.
						offerEndIn = Game.Current.CurrentPlayerProfile.StartPlayDate.AddMinutes(offerItem.OfferLenghtInMin);
						timeLeft = offerEndIn.Subtract(DateTime.Now);
						// Absolute values keep each d/h/m/s part positive even after the end time
						// has passed; Update reformats the text on later frames while time
						// remains.
						TimerLabel.text = Mathf.Abs(timeLeft.Days).ToString("00") + "d" + Mathf.Abs(timeLeft.Hours).ToString("00") + "h" + Mathf.Abs(timeLeft.Minutes).ToString("00") + "m" + Mathf.Abs(timeLeft.Seconds).ToString("00") + "s";
					}
				}
			} else {
				Debug.LogFormat("[SpecialOfferTableViewCellController] offer is null");
			}

		} else {
			gameObject.SetActive(false);
		}
	}

	private void Update() {
		var offer = cacheData as BellaRo.SpecialOfferItem;
		if (offer == null) {
			return;
		}

		if (offer.OfferType == SpecialOffer.OfferType.ForeverOffer) {
			return;
		}

		// Bought offers and inactive cells skip the countdown.
		if (this.gameObject.activeSelf == true && this.alreadyBought == false) {
			timeLeft = offerEndIn.Subtract(DateTime.Now);
			if (timeLeft.TotalSeconds > 0) {

				// More than 3 whole days shows days, e.g. 4 days 5 hours shows "4 days". One to
				// three days also shows days, in a different color. Under a day with at least one
				// hour shows "05h 12m", and under an hour shows minutes and seconds.
				if (timeLeft.Days > 3) {
					TimerLabel.text = Mathf.Abs(timeLeft.Days).ToString("0") + " days";
					TimerLabel.color = new Color(0, 255, 255);
				}
				else if ((timeLeft.Days <= 3) && timeLeft.Days > 0) {
					TimerLabel.text = Mathf.Abs(timeLeft.Days).ToString("0") + " days";
					TimerLabel.color = new Color(255, 175, 0);
				}
				else if (timeLeft.Hours > 0) {
					TimerLabel.text = Mathf.Abs(timeLeft.Hours).ToString("00") + "h " + Mathf.Abs(timeLeft.Minutes).ToString("00") + "m";
					TimerLabel.color = new Color(255, 0, 0);
				}
				else {
					TimerLabel.text = Mathf.Abs(timeLeft.Minutes).ToString("00") + "m " + Mathf.Abs(timeLeft.Seconds).ToString("00") + "s";
					TimerLabel.color = new Color(255, 0, 0);
				}
			} else {
				// Called every frame once time has run out, for as long as the cell stays active
				// with this data and unbought.
				SpecialOfferManager.Current.SetOfferToNonValid(iapKey);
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
