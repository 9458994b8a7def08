/*
 * A closable info dialog. The close button, the WP8 back button, or a tap that hits no collider
 * tagged "DialogCollider" each call Close. Close raises OnClosed and then deactivates the object.
 * Taps are tested by casting a ray from DialogUICamera, inside the per-frame FrameUpdate hook.
 */
using UnityEngine;
using System;


public class UpdatePatchInfoDialog : BellaRoBaseMonoBehavior
{
    public event Action OnClosed;

    public NGUIButtonEvent BttnClose;

    public string iOSBUildVersionName;
    public string AndroidBUildVersionName;

    public Camera DialogUICamera;

    // Use this for initialization
    void Awake()
    {
        BttnClose.OnClicked += (e) =>
        {
            // The close button plays the OK sound before closing.
            SystemAudio.Instance.UIOk();

            Close();
        };
    }

    public override void FrameUpdate(float deltaTime)
    {
        base.FrameUpdate(deltaTime);

        // back button
        if ( InputWrapper.IsWP8BackButtonPress((int)BellaRo.eInputMaskBit.MODAL_GUI) )
        {
            // The back button closes without playing a sound.
            Close();
        }
        // any respond if touch outside box dialog
        else if ( InputWrapper.GetMouseButtonDown(0, ( int )BellaRo.eInputMaskBit.MODAL_GUI) )
        {
            Vector3 ScreenPoint = InputWrapper.MousePosition;
            Ray RayCastFromCamera = DialogUICamera.ScreenPointToRay(ScreenPoint);
    
            // RaycastAll returns every collider within 1000 units along the ray, so a dialog
            // collider behind another collider still counts.
            RaycastHit[] Hits = Physics.RaycastAll(RayCastFromCamera, 1000);
            bool IsTouchedToDialog = false;

            for (int i = 0; i < Hits.Length; ++i)
            {
                if( "DialogCollider" == Hits[i].collider.tag )
                {
                    IsTouchedToDialog = true;
                    break ;
                }
            }
    
            // Only a tap whose hits include no "DialogCollider" tag counts as outside the dialog.
            if( false == IsTouchedToDialog )
            {
                SystemAudio.Instance.UIOk();

                Close();
            }
        }
    }

    // close this container
    void Close()
    {
        // Listeners are notified before the object is deactivated.
        if (OnClosed != null)
        {
            OnClosed();
        }

        // close dialog
        gameObject.SetActive(false);
    }

}
