/*
 * Shows a numeric badge made of a label over a background texture, switching both parts on or off
 * either at once or with a fade. When animated, Show and Hide start a coroutine that waits one
 * frame, then steps the alpha of both parts by the frame time until it is clamped at the end
 * value, so a full fade takes about one second.
 */
using System.Collections;
using UnityEngine;

public class JALRATOBadgeWidget : MonoBehaviour
{
    public UILabel LblBadgeNumber;
    public UITexture BadgeBackground;

    public void SetBadgeNumber(int number)
    {
        LblBadgeNumber.text = number.ToString();
    }

    public void Show(bool animated)
    {
        if(this.gameObject != null)
        {
            this.gameObject.SetActive(true);
            this.LblBadgeNumber.gameObject.SetActive(true);
            this.BadgeBackground.gameObject.SetActive(true);
            // Cancels any fade still running, such as a hide coroutine that would otherwise
            // deactivate the parts again after this show.
            StopAllCoroutines();

            if(animated)
            {
                StartCoroutine(_ShowWithAnimation());
            }
            else
            {
                LblBadgeNumber.alpha = 1.0f;
                BadgeBackground.alpha = 1.0f;
            }
        }
    }

    public void Hide(bool animated)
    {
        if(animated)
        {
            StartCoroutine(_HideWithAnimation());
        }
        else
        {
            LblBadgeNumber.gameObject.SetActive(false);
            BadgeBackground.gameObject.SetActive(false);
        }
    }

    private IEnumerator _ShowWithAnimation()
    {
        yield return null;

        float alphaValue = 0f;
        while(alphaValue < 1f)
        {
            alphaValue += Time.deltaTime;
            if(alphaValue > 1.0f)
            {
                alphaValue = 1.0f;
            }
            LblBadgeNumber.alpha = alphaValue;
            BadgeBackground.alpha = alphaValue;

            if(alphaValue == 1.0f)
            {
                break;
            }
            yield return null;
        }
    }

    private IEnumerator _HideWithAnimation()
    {
        yield return null;

        float alphaValue = 1.0f;
        while(alphaValue > 0f)
        {
            alphaValue -= Time.deltaTime;
            if(alphaValue < 0f)
            {
                alphaValue = 0f;
            }
            LblBadgeNumber.alpha = alphaValue;
            BadgeBackground.alpha = alphaValue;

            if(alphaValue <= 0f)
            {
                break;
            }
            yield return null;
        }

        // The parts are deactivated only after alpha reaches zero, so they stay visible for the
        // whole fade.
        LblBadgeNumber.gameObject.SetActive(false);
        BadgeBackground.gameObject.SetActive(false);
    }
}
