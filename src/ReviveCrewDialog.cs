/*
 * Shows a modal choice between reviving lost crew members for 2000 gold and letting them go, with
 * a thumbnail for each crew member. show saves the current input mask, limits input to the overlay
 * layer, rebuilds the thumbnails from a hidden template and picks which buttons appear from the
 * player's gold; Hide restores the saved mask and deactivates the dialog. Each button reports its
 * ReviveCrewDialogResult through the callback given to show, after a confirm dialog where one is
 * needed.
 */
using BellaRo;
using System;
using System.Collections;
using UnityEngine;

public class ReviveCrewDialog : BellaRoBaseMonoBehavior
{
    public enum ReviveCrewDialogResult
    {
        Revive = 0,
        RIP = 1, 
        GetMoreGold = 2
    }

    public NGUIButtonEvent BttnRIP;
    public NGUIButtonEvent BttnRevive;
    public UICamera mUICamera;
    public GameObject FirstCrewThumbnail;
    GameObject[] mCrewThumbnails;

    private int mNumberOfTotalCrews;
    private Action<ReviveCrewDialogResult> mCallback;
    /// <summary>
    /// Input mask in force when show ran, put back by Hide.
    /// </summary>
    private byte savedInputMask;

    void Awake()
    {
        mNumberOfTotalCrews = 0;
        BttnRIP.OnClicked += BttnRIP_OnClicked;
        BttnRevive.OnClicked += BttnRevive_OnClicked;
        mUICamera = gameObject.GetComponentInChildren<UICamera>();

    }

    public void SetVisible(bool isVisible)
    {
        if(isVisible)
        {
            mUICamera.cachedCamera.enabled = true;
        }
        else
        {
            mUICamera.cachedCamera.enabled = false;
        }
    }

    public void show(CrewData[] crewDatas, Action<ReviveCrewDialogResult> callback)
    {
        mCallback = callback;
        savedInputMask = InputWrapper.InputMask;
        InputWrapper.SetEnableOnly((byte)InputMask.ReservedForOverlay);

        mNumberOfTotalCrews = crewDatas.Length;
        // Thumbnails from an earlier show are destroyed before new ones are made, so repeated
        // calls do not pile them up.
        if (mCrewThumbnails != null)
        {
            foreach (GameObject oldThumbnail in mCrewThumbnails)
            {
                if (oldThumbnail != null)
                    Destroy(oldThumbnail);
            }
        }
        mCrewThumbnails = new GameObject[mNumberOfTotalCrews];

        // Below 2000 gold only the RIP button shows, centred; otherwise Revive sits at x 150 and
        // RIP at x -150.
        if (Game.Current.CurrentPlayerProfile.Gold < 2000)
        {
            this.BttnRevive.gameObject.SetActive(false);
            this.BttnRIP.gameObject.SetActive(true);

            this.BttnRIP.transform.localPosition = new Vector3(0.0f, 0.0f);
        }
        else
        {
            this.BttnRevive.gameObject.SetActive(true);
            this.BttnRIP.gameObject.SetActive(true);

            this.BttnRevive.transform.localPosition = new Vector3(150.0f, 0.0f);
            this.BttnRIP.transform.localPosition = new Vector3(-150.0f, 0.0f);
        }

        if (mNumberOfTotalCrews >= 1)
        {
            for (int i = 0; i <= mNumberOfTotalCrews - 1; i++)
            {
                // Each thumbnail is a clone of the template under the same parent, with its
                // portrait sprite chosen from the character type and colour palette in the crew
                // style.
                GameObject _crewThumbnail = (GameObject)Instantiate(FirstCrewThumbnail);
                _crewThumbnail.SetActive(true);
                _crewThumbnail.transform.parent = FirstCrewThumbnail.transform.parent;
                _crewThumbnail.transform.localScale = Vector3.one;
                CharacterType characterType = CrewData.GetCharacterTypeFromCrewStyle(crewDatas[i].Style);
                string portraitSpriteName = Crew.GetCrewPortraitSpriteName(characterType, CrewData.GetColorPaletteFromCrewStyle(crewDatas[i].Style).ToString());
                _crewThumbnail.GetComponent<ReviveCrewThumbnail>().Set( portraitSpriteName, crewDatas[i].CrewName);
                mCrewThumbnails[i] = _crewThumbnail;
            }
            // The template is hidden after cloning but stays the source for later calls, which is
            // why each clone is activated explicitly.
            FirstCrewThumbnail.SetActive(false);
        }
        else
        {
            Debug.LogError("Invalid operation!");
        }

        // Spaces thumbnails 160 apart centred on x 0: for three crews f is -2, 0 and 2, giving x
        // -160, 0 and 160; for two crews x is -80 and 80.
        for(int i = 0; i < mNumberOfTotalCrews; i++)
        {
            int f = -(mNumberOfTotalCrews - 1) + 2 * i;
            mCrewThumbnails[i].transform.localPosition = new Vector3(80 * f, 0.0f);
        }
    }

    public void Hide()
    {
        InputWrapper.SetEnableOnly(savedInputMask);
        gameObject.SetActive(false);
    }

    void BttnRevive_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();

        // Runs after the payment dialog closes; gold is checked again here, and if it has fallen
        // below 2000 the player is offered more gold, which reports GetMoreGold without hiding
        // this dialog.
        var confirmPaymentDialogResult = new Action<ConfirmDialogUI.ConfirmDialogResult>((r) =>
        {
            if (r.Answer)
            {
                if (Game.Current.CurrentPlayerProfile.Gold >= 2000)
                {
                    this.mCallback(ReviveCrewDialogResult.Revive);
                    SystemAudio.Instance.RepairNow();
                    this.Hide();
                }
                else
                {
                    ConfirmDialogUI.Instance.Show(string.Format("Not enough Gold. \nDo you wat to get more gold?"),
                                                    ConfirmDialogUI.ConfirmTemplate.Warning, (r2) =>
                    {
                        if (r2.Answer)
                        {
                            this.mCallback(ReviveCrewDialogResult.GetMoreGold);
                        }                                                
                    }, ConfirmDialogUI.ButtonOptions.YesNo);
                }
            }
        });

        ConfirmDialogUI.Instance.ShowConfirmPayment("REVIVE?", "Revive crew", 2000, Settings.PRICE_UNIT_GOLD, confirmPaymentDialogResult);
    }

    IEnumerator ShowBankSettingUIWhenPlayerHasNotEnoughGem()
    {
        yield return null;
    }

    void BttnRIP_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();
        // A player who cannot afford a revive has only the RIP button, so RIP is reported at once;
        // with enough gold the loss is confirmed first.
        if (Game.Current.CurrentPlayerProfile.Gold < 2000)
        {
            this.mCallback(ReviveCrewDialogResult.RIP);
            this.Hide();
        }
        else
        {
            ConfirmDialogUI.Instance.Show("The crew member will be gone forever.\nAre you sure?", ConfirmDialogUI.ConfirmTemplate.Warning,
            (r2) =>
            {
                if (r2.Answer)
                {
                    mCallback(ReviveCrewDialogResult.RIP);
                    Hide();
                }
            }, ConfirmDialogUI.ButtonOptions.YesNo);
        }

    }
}
