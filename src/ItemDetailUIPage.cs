/*
 * Shows one item's details: name in its rarity colour, description, thumbnail and up to eleven
 * attribute rows. When opened to buy or sell, it also shows a price tag, a warning and an action
 * button. OnOpen stores the argument's item, purpose, buyer ship and seller shop in fields that
 * the later handlers read, and OnClose drops the ship and shop. The button leads through one or
 * more confirmation dialogs; a completed purchase or sale then makes the menu go back. Coming back
 * from the Bank page runs the price and affordability checks again.
 */
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;

public class ItemDetailUIPage : UIPage
{
    /// <summary>
    /// Opening data for the page; ShipBuyer and ShopSeller are read only when OpeningPurpose is Buy
    /// or Sell.
    /// </summary>
    public class ItemDetailUIPageArgument : UIPageArgument
    {
        public Item Item;
        public Purpose OpeningPurpose;
        public Ship ShipBuyer;
        public BeaconShop ShopSeller;
    }

    public enum Purpose
    {
        View,
        Buy,
        Sell
    }

    public const int MAX_ATTRIBUTES = 11;// How many attributes we can support at the moment?

    public UILabel LblItemName;
    public UILabel LblItemDescription;

    public UILabel LblFirstAttributeName;
    // Name of the first attribute, each item might have many (up to 11) attributes
    public UILabel LblFirstAttributeValue;
    // Value of the first attribute, each item might have many (up to 11) attributes
    public GameObject PriceTag;
    public UILabel LabelPrice;

    public UILabel LblBuySellButton;

    public UILabel LblWraningMessage;

    public NGUIButtonEvent BttnBuyItem
    {
        get { return mBttnBuy; }
    }

    public GameObject BttnBuyGameObject;

    NGUIButtonEvent mBttnBuy;

    //! more attributes. 
    UILabel[] LblAttributeNames;
    /// <summary>
    /// Both arrays are filled in Awake: slot 0 holds the labels from the scene, and slots 1 to 10
    /// hold clones of them.
    /// </summary>
    UILabel[] LblAttributeValues;

    public UISprite DisplayItemSprite;

    public ParticleSystem particle;

    Purpose mOpeningPurpose;

    Item mItem;

    Ship mShipBuyer;

    BeaconShop mShopSeller;

    /// <summary>
    /// Bounds passed to Utility.ResizeUISpriteToFitSize for the item thumbnail, set to 165 by 185
    /// in Awake.
    /// </summary>
    float mMaxHeight;
    float mMaxWidth;

    void Awake()
    {
        mPageType = MenuPageType.ItemDetail;
        this.PlayBackTransition = false; //!< We want to save this for animating back 

        LblAttributeNames = new UILabel[MAX_ATTRIBUTES];
        LblAttributeValues = new UILabel[MAX_ATTRIBUTES];

        LblAttributeNames[0] = this.LblFirstAttributeName;
        LblAttributeValues[0] = this.LblFirstAttributeValue;


        Vector3 LblAttributeNamesPos = new Vector3(0, -125, 0);
        Vector3 LblAttributeValuesPos = new Vector3(350, -125, 0);
        // Clones the first name and value labels under the same parents in two columns: odd
        // indexes move 400 right and each pair moves 45 down. Index 5 therefore puts its name at
        // (400, -215) and its value at (750, -215).
        for (var i = 1; i < MAX_ATTRIBUTES; ++ i)
        {
            var pos = LblAttributeNamesPos;
            pos.x += (i % 2) * 400;
            pos.y += (i / 2) * -45;
            var LblAttributeName = (GameObject)Instantiate(LblFirstAttributeName.gameObject, Vector3.zero, Quaternion.identity);
            LblAttributeName.transform.parent = LblFirstAttributeName.transform.parent;
            LblAttributeName.transform.localPosition = pos;
            LblAttributeName.GetComponent<UILabel>().fontSize = 31;
            LblAttributeName.transform.localScale =  new Vector3(1.0f, 1.0f, 1.0f);

            pos = LblAttributeValuesPos;
            pos.x += (i % 2) * 400;
            pos.y += (i / 2) * -45;
            var LblAttributeValue = (GameObject)Instantiate(LblFirstAttributeValue.gameObject, Vector3.zero, Quaternion.identity);
            LblAttributeValue.transform.parent = LblFirstAttributeValue.transform.parent;
            LblAttributeValue.transform.localPosition = pos;
            LblAttributeValue.GetComponent<UILabel>().fontSize = 31;
            LblAttributeValue.transform.localScale =  new Vector3(1.0f, 1.0f, 1.0f);

            LblAttributeNames[i] = LblAttributeName.GetComponent<UILabel>();
            LblAttributeValues[i] = LblAttributeValue.GetComponent<UILabel>();
        }


        mBttnBuy = this.BttnBuyGameObject.GetComponent<NGUIButtonEvent>();
        mBttnBuy.OnClicked += mBttnBuy_OnClicked;

        //! By default, turn off the warning message
        LblWraningMessage.gameObject.SetActive(false);

        mMaxWidth = 165;
        mMaxHeight = 185;

    }



    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);
        // The argument must be an ItemDetailUIPageArgument; any other type leaves detailArg null
        // and the next line throws.
        var detailArg = arg as ItemDetailUIPageArgument;

        mOpeningPurpose = detailArg.OpeningPurpose;

        mItem = detailArg.Item;

        DisplayItemSprite.spriteName = mItem.GetThumbnailSpriteName();
        Utility.ResizeUISpriteToFitSize(DisplayItemSprite, mMaxWidth, mMaxHeight);

        ReloadAttibutesDisplay();

        //! Analytic
        GoogleAnalyticManager.current.TrackEvent("ItemDetail", "View", mItem.Name, 1f);

        //! Prepare for buy
        if (mOpeningPurpose != Purpose.View)
        {
            mShipBuyer = detailArg.ShipBuyer;
            mShopSeller = detailArg.ShopSeller;
            // Any purpose other than Buy here is Sell, so the button reads SELL.
            LblBuySellButton.text = mOpeningPurpose == Purpose.Buy ? "PURCHASE" : "SELL";

        }


        // Runs only after the purpose and buyer are set, because its checks read both.
        ManageButtonBuyAndPriceTag();
    }

    /// <summary>
    /// Shows or hides the button, price tag and warning for the current purpose and item. It sets
    /// the button's enabled state from the player's Gold or Gem balance.
    /// </summary>
    void ManageButtonBuyAndPriceTag()
    {
        //! Manage Button
        if (mOpeningPurpose == Purpose.View)
        {
            BttnBuyGameObject.SetActive(false);
            PriceTag.SetActive(false);
            LblWraningMessage.gameObject.SetActive(false);
        }
        else
        {
            BttnBuyGameObject.SetActive(true);
            PriceTag.SetActive(true);

            //! Is the price right?
            if (mItem.Currency == 1)
            {
                // A Gold item with no Price but a redemption price shows that price divided by
                // 0.2, so 50 shows as 250; the "#,#" format groups thousands, as in 1,234.
                if (mItem.Price == 0 && mItem.RedemptionPrice > 0)
                {
                    LabelPrice.text = (mItem.RedemptionPrice / 0.2f).ToString("#,#");
                }
                else if (mItem.Price > 0)
                {
                    LabelPrice.text = mItem.Price.ToString("#,#");
                }
                else 
                {
                    // Written directly because the "#,#" format turns zero into an empty string.
                    LabelPrice.text = "0";
                }
            }
            else if (mItem.Currency == 2)
            {
                LabelPrice.text = mItem.GetPriceInGemUnit().ToString("#,#");
            }

            if (this.PriceTag != null)
            {
                if (mItem.Currency == 1)
                {
                    this.PriceTag.GetComponentInChildren<UISprite>().spriteName = "currency_gold";
                }
                else if (mItem.Currency == 2)
                {
                    this.PriceTag.GetComponentInChildren<UISprite>().spriteName = "currency_gem";
                }
            }


            //! Check waring message
            if (mItem.Currency == 1 &&
                Game.Current.CurrentPlayerProfile.Gold < mItem.Price && mOpeningPurpose != Purpose.Sell)
            {
                // Compares the Gold balance against Price; this check is skipped when selling.
                LblWraningMessage.text = "Not enough Gold";
                LblWraningMessage.gameObject.SetActive(true);
                mBttnBuy.enabled = false;
                mBttnBuy.GetComponent<SPCUIButton>().Disable();
            }
            else if (mItem.Currency == 2 &&
                     Game.Current.CurrentPlayerProfile.Gem < mItem.GetPriceInGemUnit())
            {
                // Unlike the Gold and cargo checks, this Gem check has no Sell exclusion.
                LblWraningMessage.text = string.Format("Not enough {0}", "Catmium");
                LblWraningMessage.gameObject.SetActive(true);
                mBttnBuy.enabled = false;
                mBttnBuy.GetComponent<SPCUIButton>().Disable();
            }
            else if (mShipBuyer.Cargo.GetNumberOfTotalItems() >= mShipBuyer.Cargo.GetSize() &&
                     mOpeningPurpose != Purpose.Sell)
            {
                // mShipBuyer is dereferenced in this condition before the purpose is tested, so a
                // Buy or Sell argument needs a ShipBuyer. Cargo counts as full when its item count
                // reaches its size; this case shows the warning without changing the button's
                // enabled state.
                LblWraningMessage.text = "Your Cargo is full.";
                LblWraningMessage.gameObject.SetActive(true);
            }
            else
            {
                LblWraningMessage.gameObject.SetActive(false);
                mBttnBuy.enabled = true;
                mBttnBuy.GetComponent<SPCUIButton>().Enable();
            }
        }
    }

    public override void OnClose()
    {
        base.OnClose();
        // Clears the references taken in OnOpen; mItem stays set until the next open.
        mShipBuyer = null;
        mShopSeller = null;
    }

    void ReloadAttibutesDisplay()
    {
        //! Load Data Display
        this.LblItemName.text = mItem.Name;
        // The cast requires the item to be a ModuleItem; its rarity colour tints the name here and
        // the particles below.
        this.LblItemName.color = ((ModuleItem) mItem).RarityColor;
        this.LblItemDescription.text = mItem.LongBriefText;

        var totalAttributes = mItem.GetTotalAttributes();

        string attibuteName = string.Empty;
        string attributeValue = string.Empty;

        // - Show Rainbow
        if (((ModuleItem) mItem).Data.Rarity > 2)
        {
            // Rarity above 2 shows the particles in the rarity colour but keeps the particle's
            // existing alpha.
            particle.gameObject.SetActive(true);
            Color particleColor = ((ModuleItem)mItem).RarityColor;
            particleColor.a = particle.startColor.a;
            particle.startColor = particleColor;
        }
        else
        {
            this.particle.gameObject.SetActive(false);
        }

        // An attribute index maps straight to a label index, so an item may report at most
        // MAX_ATTRIBUTES attributes; entries for which GetAttributeInfo returns false are skipped.
        for (var attrIndex = 0; attrIndex < totalAttributes; ++attrIndex)
        {
            if (!mItem.GetAttributeInfo(attrIndex, out attibuteName, out attributeValue))
            {
                continue;
            }

            this.LblAttributeNames[attrIndex].gameObject.SetActive(true);
            this.LblAttributeNames[attrIndex].text = attibuteName;

            this.LblAttributeValues[attrIndex].gameObject.SetActive(true);
            this.LblAttributeValues[attrIndex].text = attributeValue;
        }

        // Hides the labels from totalAttributes up to MAX_ATTRIBUTES - 1, so rows from an earlier
        // item do not linger; an item with 3 attributes hides rows 3 to 10.
        for (var i = totalAttributes; i < ItemDetailUIPage.MAX_ATTRIBUTES; ++i)
        {
            this.LblAttributeNames[i].gameObject.SetActive(false);
            this.LblAttributeValues[i].gameObject.SetActive(false);

        }

    }

    public override void OnNavigateBackTo(UIPageNavigateBackArgument arg)
    {
        base.OnNavigateBackTo(arg);

        if (arg == null) //!< This not sending from overlay pages or sub menu controllers. Ignore.
            return;

        // Only a return from the Bank page runs the checks again, so a Gold or Gem balance changed
        // there updates the warning and the button.
        if (arg.BackFromPageType == MenuPageType.Bank)
        {
            ManageButtonBuyAndPriceTag();
        }
    }

    /// <summary>
    /// Reports whether the team's ship has a module, or a ModuleItem in its cargo, with the same
    /// name as the item; the match is by name only.
    /// </summary>
    bool IsItemAlreadOwnByTeam(ModuleItem item, Team team)
    {
        for (var i = 0; i < team.Ship.Modules.Count; ++i)
        {
            if (team.Ship.Modules[i].ItemName == item.Name)
            {
                return true;
            }
        }

        for (var i = 0; i < team.Ship.Cargo.GetNumberOfTotalItems(); ++i)
        {
            var cargoItem = team.Ship.Cargo.GetItemAt(i);
            if (cargoItem is BellaRo.ModuleItem && cargoItem.Name == item.Name)
            {
                return true;
            }
        }

        return false;
    }

    void mBttnBuy_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();

        var item = mItem as ModuleItem;

        // Buy adds a yes/no dialog when the team already owns the item, and a Yes there leads to
        // the same payment confirmation through OnBuyItem. Sell confirms the redemption price
        // instead of Price.
        if (mOpeningPurpose == Purpose.Buy)
        {
            //! Have we just bought the same Module item?
            if (Game.Current.Team.IsItemAlreadOwn(item))
            {
                ConfirmDialogUI.Instance.Show("You already own this item,\nbuy another one?", ConfirmDialogUI.ConfirmTemplate.Regular, OnBuyItem, ConfirmDialogUI.ButtonOptions.YesNo);
            }
            else
            {
                ConfirmDialogUI.Instance.ShowConfirmPayment ("PURCHASE?", item.Name, item.Price, 1, OnConfirmBuyingSelling);  
            }
        }
        else if (mOpeningPurpose == Purpose.Sell)
        {
            ConfirmDialogUI.Instance.ShowConfirmPayment("SELL?", item.Name, item.RedemptionPrice, 1, OnConfirmBuyingSelling);  
        }
    }

    void OnBuyItem(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if(result.Answer)
        {
            ConfirmDialogUI.Instance.ShowConfirmPayment ("PURCHASE?", mItem.Name, mItem.Price, 1, OnConfirmBuyingSelling);  
        }
    }

    /// <summary>
    /// Runs after the payment confirmation. For a purchase, the ship's cargo is checked first: with
    /// no free slot, the player is offered the hangar. The hangar's space is checked only when the
    /// ship still has room. Only when both have space does the game buy the item and the menu go
    /// back.
    /// </summary>
    void OnConfirmBuyingSelling(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {

            if (mOpeningPurpose == Purpose.Buy)
            {
                //! Before buying, any confirmation message first? 
                var totalAvailableSlots = Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots();
                var totalAvailableHangarSlots = Hangar.Current.Cargo.GetNumberOfAvailableSlots();

                if (totalAvailableSlots <= 0)
                {
                    //! Suggest Ship Cargo is full, forward to Hangar

                    ConfirmDialogUI.Instance.Show("Your cargo is full. New item will be sent to Hangar. \nWould you like to continue?", "OK", false, "CANCEL",
                        false, ConfirmDialogUI.ConfirmTemplate.Warning, null, SendItemModuleToHangar);
                }
                else if (totalAvailableHangarSlots <= 0)
                {
                    //! Suggest Ugrading Hangar cargo slots

                    ConfirmDialogUI.Instance.Show("Your Hangar's cargo is full.\nUnlock more cargo slots?", "UNLOCK MORE", false, "CANCEL", false, ConfirmDialogUI.ConfirmTemplate.Error, null, OnNotEnoughSlot);
                }
                else
                {
                    //! Move item and process with buying: take the currency and transfer the items
                    Game.Current.BuyItemFromBeaconShop(mShipBuyer, mShopSeller, mItem);
                    SystemAudio.Instance.Buy();

                    
                    //! After succeed, go back immediately.
                    InGameMenuController.Current.Back(true);
                }

            }
            else if (mOpeningPurpose == Purpose.Sell)
            {
                //! Transfer the item back to the shop
                Game.Current.SellItem(mShipBuyer, mItem);
                SystemAudio.Instance.Sell();

                InGameMenuController.Current.Back(true);

            }
        }


    }

    /// <summary>
    /// Runs when the player accepts sending the item to the hangar. The shop must issue the item
    /// first; only then is the item added to the hangar cargo and its Price paid in Gold. If
    /// IssueItem returns false, this method does nothing more and the page stays open.
    /// </summary>
    void SendItemModuleToHangar(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {
            //! Issue
            if (mShopSeller.IssueItem(mItem))
            {

                //! Add to Hangar
                Hangar.Current.Cargo.AddItem(mItem);
                Game.Current.CurrentPlayerProfile.PayGold(mItem.Price);
                SystemAudio.Instance.Buy();
             
                
                //! After succeed, go back immediately.
                InGameMenuController.Current.Back(true);
            }
        }
    }

    /// <summary>
    /// A Yes opens the Cash Store on its Slot tab; a No leaves the page as it is.
    /// </summary>
    void OnNotEnoughSlot(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {
            //! Go to Cash Store on the slot tab
            var arg = new CashStoreUIPage.CashStoreUIPageArgument();
            arg.OpenTab = CashStoreUIPage.TabType.Slot;
            InGameMenuController.Current.Next(UIPage.MenuPageType.CashStore, arg);
        }
    }

}
