/*
 * Shows a technical info dialog with a version label and two buttons, one opening an external web
 * page and one opening a prefilled support email. It closes when the back button is pressed or a
 * tap lands outside the dialog's collider. Closing raises OnClosed before the object is
 * deactivated.
 */
using System;
using UnityEngine;
using BellaRo;

public class TechnicalInfoDialog : BellaRoBaseMonoBehavior
{
    public NGUIButtonEvent BttnJoinBetaGroup;
    public NGUIButtonEvent BttnContactSupport;
    public UILabel LabelVersionText;
    public Camera DialogUICamera;
    public event Action OnClosed;

    void Awake()
    {
        BttnContactSupport.OnClicked += BttnContactSupport_OnClicked;

        BttnJoinBetaGroup.OnClicked += BttnJoinBetaGroup_OnClicked;
    }

    void OnEnable()
    {
        // Rebuilt on every enable, from fixed strings.
        this.LabelVersionText.text = string.Format("Version {0} [{1}]", "1.6.0", "KEPLER");
    }


    void BttnJoinBetaGroup_OnClicked(NGUIButtonEvent obj)
    {
        WP8StaticInterop.GoogleAnalyticSendEvent("Social", "JoinBetaGroupClicked", string.Empty, 1);
        SystemAudio.Instance.UIOk();
        Application.OpenURL("http://www.facebook.com/examplefanpage");
        // Marks the page as followed and saves the preferences right away.
        PlayerPrefsWrapper.HasFollowedFanPage = true;
        PlayerPrefsWrapper.Save();
    }

    void BttnContactSupport_OnClicked(NGUIButtonEvent obj)
    {        
        SystemAudio.Instance.UIOk();
        // An empty last username is sent as "anonymous" in the email body.
        var username = PlayerPrefsWrapper.LastPlayedUsername == string.Empty ? "anonymous" : PlayerPrefsWrapper.LastPlayedUsername;
        var url = string.Format("mailto:support@studio.example?subject=Panthera%20Frontier%20version%20{0}%20feedback%20&body=From%20AccountID:%20{1}%0A", "1.6.0", username);
        Application.OpenURL(url);
    }

    public override void FrameUpdate(float deltaTime)
    {
        base.FrameUpdate(deltaTime);

        // A tap counts as inside when any raycast hit within 1000 units of the dialog camera has a
        // collider tagged DialogCollider; any other tap closes the dialog.
        if (InputWrapper.IsWP8BackButtonPress(4))
        {
            this.Close();
        }
        else if (InputWrapper.GetMouseButtonDown(0, 4))
        {
            var mousePos = InputWrapper.MousePosition;
            var ray = this.DialogUICamera.ScreenPointToRay(mousePos);
            var hits = Physics.RaycastAll(ray, 1000f);
            var isTouchedInBox = false;
            for (var i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.tag == "DialogCollider")
                {
                    isTouchedInBox = true;
                    break;
                }
            }

            if (!isTouchedInBox)
            {
                this.Close();
            }
        }
    }

    private void Close()
    {
        // Listeners run while the dialog is still active.
        if (this.OnClosed != null)
        {
            this.OnClosed();
        }
        this.gameObject.SetActive(false);
    }
}
