/*
 * Shows a panel listing reward items in a table view, fading and sliding it in and out and running
 * a callback once it has closed. Awake registers the first instance as Current, starts it inactive
 * and gives the table its data callbacks; callers fill the list with AddRewardItem, then call Show
 * or ShowWithDarkBackground. Show saves the input mask and limits input to the overlay layer; the
 * Ok button starts _Hide, which restores the mask, runs the callback and deactivates the panel.
 */
using BellaRo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardPanelUI : BellaRoBaseMonoBehavior
{
    public static RewardPanelUI Current;

    private List<Item> mRewardItems;
    private byte mSavedInputMask;

    [Header("General")]
    public UILabel LblWarningMessage;

    public NGUIButtonEvent BttnOk;
    public UIAnchor MainAnchor;

    [Header("Items dropped")]
    public RewardTableViewController TableViewController;

    public GameObject DarkBackground;

    private UIPanel[] mChildrenPanels;

    private float mAlpha;
    private Action mFinishRewardCallback;

    void Awake()
    {
        // A second instance is destroyed, so Current stays the first one.
        if(RewardPanelUI.Current != null)
        {
            Debug.LogWarning("Duplicate RewardPanel UI GameObject. Remove this one.");
            GameObject.Destroy(gameObject);
            return;
        }

        mRewardItems = new List<Item>(5);

        BttnOk.OnClicked += BttnOk_OnClicked;


        mChildrenPanels = gameObject.GetComponentsInChildren<UIPanel>();

        Current = this;
        gameObject.SetActive(false);


        TableViewController.TableViewGetItemDataAt = RewardTableViewGetItemDataAt;
        TableViewController.TableViewGetNumberOfItems = RewardTableViewGetNumberOfItems;
    }


    #region TableView
    /// <summary>
    /// Maps a cell to a list index by filling each of sender.Rows rows with ceil(count / Rows)
    /// items: with 5 items and 2 rows each row holds 3, so row 1 col 1 gives index 4 and row 1 col
    /// 2 gives 5, past the end, which returns null.
    /// </summary>
    Item RewardTableViewGetItemDataAt(JALRATOTableViewController sender, int row, int col)
    {
        int idx = -1;
        int rowItemCount = Mathf.CeilToInt((float)mRewardItems.Count / (float)sender.Rows);
        if(col >= 0 && col < rowItemCount)
        {
            idx = row * rowItemCount + col;
        }

        if(idx >= 0 && idx < mRewardItems.Count)
        {
            return mRewardItems[idx];
        }
        return null;
    }

    int RewardTableViewGetNumberOfItems(JALRATOTableViewController sender)
    {
        return mRewardItems.Count;
    }
    #endregion

    void BttnOk_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        Hide();
    }

    public void AddRewardItem(Item item)
    {
        // Items already in the list, by List.Contains equality, are not added twice.
        if(!mRewardItems.Contains(item))
            mRewardItems.Add(item);
    }

    public void ClearRewardItems()
    {
        mRewardItems.Clear();
    }

    public void ShowWarningMessage(string message)
    {
        if(!LblWarningMessage.gameObject.activeSelf)
        {
            LblWarningMessage.gameObject.SetActive(true);
        }

        LblWarningMessage.text = message;
    }

    public void HideWarningMessage()
    {
        if(LblWarningMessage.gameObject.activeSelf)
        {
            LblWarningMessage.gameObject.SetActive(false);
        }
    }

    public void Show(Action callback)
    {
        if(SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UIReward();
        }

        mSavedInputMask = InputWrapper.InputMask;
        InputWrapper.SetEnableOnly((byte)InputMask.ReservedForOverlay);
        BttnOk.InputLayer = (int)InputMask.ReservedForOverlay;
        gameObject.SetActive(true);

        TableViewController.ReloadAllCellControllers();
        StartCoroutine(_Show());
        // The dark background is off for a plain Show; ShowWithDarkBackground turns it on after
        // this returns.
        DarkBackground.SetActive(false);

        mFinishRewardCallback = callback;
    }

    public void ShowWithDarkBackground(Action callback)
    {
        Show(callback);
        DarkBackground.SetActive(true);
    }



    void Hide()
    {
        StartCoroutine(_Hide());
    }


    IEnumerator _Show()
    {
        mAlpha = 0.0f;
        float a = 0.0f;

        while (mAlpha < 1.0f)
        {
            // a grows 1.5 per second, so the fade takes about two thirds of a second while the
            // anchor offset moves from 0.05 to 0.
            a += 1.5f * Time.deltaTime;
            mAlpha = Mathf.Lerp(0.0f, 1f, a);
            for(int i = 0; i < mChildrenPanels.Length; i++)
            {
                mChildrenPanels[i].alpha = mAlpha;
            }

            float y = Mathf.Lerp( 0.05f, 0.0f, a);
            MainAnchor.relativeOffset.y = y;
            yield return null;
        }
    }

    IEnumerator _Hide()
    {
        mAlpha = 1.0f;
        float a = 0.0f;

        while (mAlpha > 0.0f)
        {
            a += 1.5f * Time.deltaTime;
            mAlpha = Mathf.Lerp(1.0f, 0f, a);
            for (int i = 0; i < mChildrenPanels.Length; i++)
            {
                mChildrenPanels[i].alpha = mAlpha;
            }
            float y = Mathf.Lerp(0.0f, -0.05f, a);
            MainAnchor.relativeOffset.y = y;
            yield return null;

        }
        // The input mask is restored before the callback runs, and the callback is cleared so it
        // runs once per Show.
        InputWrapper.SetEnableOnly(mSavedInputMask);
        if(mFinishRewardCallback != null)
        {
            mFinishRewardCallback();
            mFinishRewardCallback = null;
        }
        gameObject.SetActive(false);
        yield return null;
    }
}
