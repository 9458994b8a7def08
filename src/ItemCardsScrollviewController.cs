/*
 * Shows a list of items as cards on a panel and reuses card objects through a pool instead of
 * destroying them. SetDisplayItems sends the current cards back to the pool, takes one card per
 * item and then lays them out. Remove takes out one card, keeps the selection tally in step and
 * lays out the rest again. Cards go either in one row at 1.5 scale or in a grid of at least six
 * columns, and the panel is shifted sideways when few cards are shown. Detail clicks from every
 * card are forwarded through OnViewDetial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemCardsScrollviewController : MonoBehaviour
{
    public GameObject ItemCardPrefab;

    /// <summary>
    /// Cached transform of this object; every card is parented here, so the card positions set
    /// below are local to the panel.
    /// </summary>
    Transform mCacheScrollviewPanelTransform;

    List<ItemCardController> mItemCardsPool; //! These are inactive item cards.  
    /// <summary>
    /// Active cards in display order; a card's index here decides its place in
    /// RepositionDisplayingCard.
    /// </summary>
    List<ItemCardController> mDisplayItemCards;

    public ItemCardController SelectedItemCard { get; private set; }

    public Action<ItemCardsScrollviewController> OnSelectionChanged;
    public Action<ItemCardController> OnViewDetial;

    public bool IsMultipleSelection;
    public bool SingleRow;

    public int TotalSelectionCount { get; private set; }
    public List<ItemCardController> SelectionItemCards { get; private set; }

    void Awake()
    {
        mCacheScrollviewPanelTransform = transform;

        // Capacity for the lists below and the number of cards created up front; the lists still
        // grow past it.
        int maxCardNumber = 8;

        mDisplayItemCards = new List<ItemCardController>(maxCardNumber);
        mItemCardsPool = new List<ItemCardController>(maxCardNumber);

        for (int i = 0; i < maxCardNumber; ++i)
        {
            var displayGO = (GameObject)Instantiate(ItemCardPrefab, Vector3.zero, Quaternion.identity);
            displayGO.name = "item_" + i;
            // - Cache
            displayGO.transform.parent = mCacheScrollviewPanelTransform;
            // - Prepare each item card
            var preview = displayGO.GetComponent<ItemCardController>();
            preview.SetSelection(false);
            // Cards made here and cards made in AcquireItemCard route their detail click through
            // HandleCardOnViewDetailClicked to OnViewDetial.
            preview.OnViewDetailClicked += HandleCardOnViewDetailClicked;
            displayGO.SetActive(false);

        }

        SelectedItemCard = null;
        SelectionItemCards = new List<ItemCardController>(maxCardNumber);
        TotalSelectionCount = 0;
    }

    private void HandleCardOnViewDetailClicked(ItemCardController card)
    {
        if (OnViewDetial != null)
            OnViewDetial(card);
    }

    /// <summary>
    /// When the pool is empty, a new card is instantiated under the panel, hooked to the detail
    /// handler and added to the pool, so the take from index 0 below always finds a card.
    /// </summary>
    public ItemCardController AcquireItemCard() {
        if (mItemCardsPool.Count == 0)
        {
            var displayGO = (GameObject)Instantiate(ItemCardPrefab, Vector3.zero, Quaternion.identity);
            displayGO.name = "item";
            // - Cache
            displayGO.transform.parent = mCacheScrollviewPanelTransform;
            // - Prepare each item card
            var preview = displayGO.GetComponent<ItemCardController>();
            preview.OnViewDetailClicked += HandleCardOnViewDetailClicked;
            mItemCardsPool.Add(preview);
        }

        var card = mItemCardsPool[0];
        mItemCardsPool.RemoveAt(0);
        card.gameObject.SetActive(true);
        return card;
    }

    /// <summary>
    /// Deactivates the card and appends it to the pool; callers also drop it from
    /// mDisplayItemCards, as Clear and Remove do, and a card released twice would sit in the pool
    /// twice.
    /// </summary>
    public void ReleaseItemCard(ItemCardController card)
    {
        card.gameObject.SetActive(false);
        mItemCardsPool.Add(card);

    }

    //! CALL THIS TO CLEAR THE ITEM BAR.
    public void Clear()
    {
        for (int i = 0; i < mDisplayItemCards.Count; ++i)
        {
            var card = mDisplayItemCards[i];
            ReleaseItemCard(card);
        }

        // Emptied only after the loop because the loop reads it; the selection state is reset
        // along with it.
        mDisplayItemCards.Clear();
        SelectedItemCard = null;
        TotalSelectionCount = 0;
        SelectionItemCards.Clear();

    }

    //! Call this to remove a particular item
    public void Remove(BellaRo.Item item)
    {
        // Finds the first displayed card whose Item matches with ==; when none matches, the method
        // returns without touching the selection or the layout.
        int removeIndex = -1;
        for (int i = 0; i < mDisplayItemCards.Count; ++i)
        {
            if (mDisplayItemCards[i].Item == item)
            {
                removeIndex = i;
                break;
            }
        }
        if (removeIndex < 0)
        {
            return;
        }

        var card = mDisplayItemCards[removeIndex];
        // Keeps TotalSelectionCount in step with SelectionItemCards when a selected card goes
        // away.
        if (SelectionItemCards.Contains(card))
        {
            SelectionItemCards.Remove(card);
            TotalSelectionCount--;
        }

        mDisplayItemCards.Remove(card);


        ReleaseItemCard(card);

        // Later cards move down one index, so the layout is computed again to close the gap.
        RepositionDisplayingCard();


    }

    public void SetDisplayItems(List<BellaRo.Item> items)
    {
        // Every previous card goes back to the pool first, so a null list leaves the view empty.
        Clear();

        //! Redisplay
        if (items == null)
        {
            return;
        }

        for (int i = 0; i < items.Count; ++i)
        {
            var card = AcquireItemCard();
            card.SetItem(items[i]); //!< Assign card with an item
            mDisplayItemCards.Add(card);

        }

        RepositionDisplayingCard();
    }

    public ItemCardController GetItemCardAtIndex(int index)
    {
        if (index < mDisplayItemCards.Count)
        {
            return mDisplayItemCards[index];
        }

        return null;
    }

    public void RepositionDisplayingCard()
    {
        Vector3 pos = Vector3.zero;

        var count = mDisplayItemCards.Count; 

        // Single row: cards step 300 units right from x = -630 at y = 200 and are scaled 1.5, so
        // index 3 sits at x = 270.
        if (SingleRow)
        {
            for (var index = 0; index < mDisplayItemCards.Count; ++index)
            {
                pos.x = -630 + index * 300;
                pos.y = 200;
                pos.z = 0;
                var card = mDisplayItemCards[index];
                card.transform.localPosition = pos;
                card.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            }

            // - Center the components
            pos = mCacheScrollviewPanelTransform.transform.localPosition;
            // Only x of the panel changes: 40 for up to four cards, otherwise 0; y and z are kept.
            if (count <= 4)
                pos.x = 40;
            else
                pos.x = 0;
            mCacheScrollviewPanelTransform.transform.localPosition = pos;
        }
        else
        {
            // Grid: the column count is half the card count rounded up, but never below 6. With 14
            // cards that gives 7 columns, so index 9 goes to column 2, row 1, at x = -220, y = -5.
            var colCount = Mathf.CeilToInt(mDisplayItemCards.Count / 2f);
            //! Ensure at least 6 col big
            colCount = Mathf.Max(6, colCount);
            for (var index = 0; index < mDisplayItemCards.Count; ++index)
            {
                pos.x = -620 + index % colCount * 200;
                pos.y = 205 - index / colCount * 210;
                pos.z = 0;
                var card = mDisplayItemCards[index];
                card.transform.localPosition = pos;
                card.transform.localScale = Vector3.one;
            }

            // - Center the components
            pos = mCacheScrollviewPanelTransform.localPosition;
            // Fewer than 12 cards shifts the panel to x = 35; 12 or more sets it to 0.
            if (count < 12)
                pos.x = 35;
            else
                pos.x = 0;
            mCacheScrollviewPanelTransform.localPosition = pos;
        }


    }



}
