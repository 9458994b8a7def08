/*
 * Item card widget. SetItem fills the name, thumbnail, optional icon, price and currency sprite
 * from an Item, SetSelection toggles an overlay, and the detail button reports the card through
 * OnViewDetailClicked. The thumbnail is fitted into a box taken from its initial size in Awake.
 */
using System;
using UnityEngine;
using BellaRo.Utilities;
using BellaRo;

public class ItemCardController : MonoBehaviour
{
    public event System.Action<ItemCardController> OnViewDetailClicked;

    public NGUIButtonEvent    BttnViewDetail;
    public UILabel            LblItemNameLine1;
    public UISprite           ItemThumbnail;
    public UISprite           ItemIcon;
    public UISprite           SelectionOverlay;
    public UILabel            LblPriceTag;

    // Set policy from outside
    public bool  IsSelectable = true;
    /// <summary>
    /// Read only once, in Awake, so changing it afterwards neither shows nor hides the detail
    /// button.
    /// </summary>
    public bool  CanViewItemDetail = true;
    public UISprite CurrencySprite;

    public bool IsSelected { get; private set; }

    public Item Item { get; private set; }

    /// <summary>
    /// The box the thumbnail is fitted into, which starts as the thumbnail's designed size.
    /// </summary>
    private float mMaxHeight;
    private float mMaxWidth;

    private void Awake()
    {
        if (BttnViewDetail != null)
        {
            if (CanViewItemDetail == false)
            {
                BttnViewDetail.gameObject.SetActive(false);
            }
            else
            {
                BttnViewDetail.gameObject.SetActive(true);
                BttnViewDetail.OnClicked += BttnViewDetail_OnClicked;
            }
        }

        this.IsSelected = false;
        this.LblItemNameLine1.text = String.Empty;
        if (this.LblPriceTag != null)
        {
            this.LblPriceTag.text = "0";
        }
        this.mMaxWidth = this.ItemThumbnail.width;
        this.mMaxHeight = this.ItemThumbnail.height;
    }

    public void SetItem(Item item)
    {
        this.Item = item;
        this.LblItemNameLine1.text = item.Name;

        // Atlas choice: adventure-book items use their own atlas, node resources use the main-menu
        // atlas, and every other item uses the module atlas.
        if (item is AdventureBookAchieveItem)
        {
            this.ItemThumbnail.atlas = JALRATOMaterialBox.Current.AdventureBookAtlas;
        }
        else if (item is GameResourceItem)
        {
            // Dirty Code .. !
            GameResourceItem grItem = item as GameResourceItem;
            if (grItem.ResourceType == (int)GameResource.ResourceType.Node)
            {
                this.ItemThumbnail.atlas = JALRATOMaterialBox.Current.MainMenuAtlas;
            }
            else
            {
                this.ItemThumbnail.atlas = JALRATOMaterialBox.Current.ModuleItemAtlas;
            }
        }
        else
        {
            this.ItemThumbnail.atlas = JALRATOMaterialBox.Current.ModuleItemAtlas;
        }

        // This replaces the fit box for this card and is never reset, so later SetItem calls on
        // the same card keep the 170×100 box.
        if (item.Name.IndexOf("Catmium") != -1)
        {
            this.mMaxWidth = 170;
            this.mMaxHeight = 100;
        }

        this.ItemThumbnail.spriteName = item.GetThumbnailSpriteName();
        Utility.ResizeUISpriteToFitSize(this.ItemThumbnail, mMaxWidth, mMaxHeight);
        if (item is ModuleItem)
        {
            ModuleItem mi = item as ModuleItem;
            // Weapons discard the fit above and use their pixel-perfect size scaled to 60% and
            // floored. For example, 200×115 becomes 120×69.
            if (mi.GetModuleType() == Settings.ROOM_WEAPON)
            {
                // Lets resize weapon only
                this.ItemThumbnail.MakePixelPerfect();
                this.ItemThumbnail.width = Mathf.FloorToInt(0.6f * this.ItemThumbnail.width);
                this.ItemThumbnail.height = Mathf.FloorToInt(0.6f * this.ItemThumbnail.height);
            }
        }

        if (this.ItemIcon != null)
        {
            this.ItemIcon.spriteName = item.GetIconSpriteName();
            this.ItemIcon.Update();
        }

        if (this.LblPriceTag != null)
        {
            // The "#,#" format groups thousands, so 12500 becomes "12,500" while 0 becomes an
            // empty string. Any other currency leaves the label as it was.
            if (Item.Currency == Settings.PRICE_UNIT_GOLD)
            {
                this.LblPriceTag.text = Item.Price.ToString("#,#");
            }
            else if (Item.Currency == Settings.PRICE_UNIT_GEM)
            {
                this.LblPriceTag.text = Item.GetPriceInGemUnit().ToString("#,#");
            }
        }

        if (this.CurrencySprite != null)
        {
            if (Item.Currency == Settings.PRICE_UNIT_GOLD)
            {
                this.CurrencySprite.spriteName = "mainmenu_gold";
            }
            else if (Item.Currency == Settings.PRICE_UNIT_GEM)
            {
                this.CurrencySprite.spriteName = "mainmenu_gem";
            }
        }
    }

    public void SetSelection(bool isSelect)
    {
        this.IsSelected = isSelect;
        this.SelectionOverlay.gameObject.SetActive(this.IsSelected);
    }

    private void BttnViewDetail_OnClicked(NGUIButtonEvent sender)
    {
        SystemAudio.Instance.UIOk();

        if (this.OnViewDetailClicked != null)
        {
            this.OnViewDetailClicked(this);
        }
    }
}
