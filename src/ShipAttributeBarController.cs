/*
 * Shows one ship attribute as two overlaid filled sprites, a max bar and a current bar, with a
 * "current/max" text label. Set maps values onto a two-part scale where min lands at half fill.
 * SetActual fills the max bar fully and the current bar in proportion. Both start a coroutine that
 * animates the bars from their present fill toward the targets over 0.3 seconds.
 */
using System;
using System.Collections;
using UnityEngine;

public class ShipAttributeBarController : MonoBehaviour
{
    /// <summary>
    /// Current value bar, aka fill
    /// </summary>
    public UISprite SpriteAttributeCurrentValueBar;    
    public UISprite SpriteAttributeMaxValueBar;
    public UILabel LabelAttributeName;
    public UILabel LabelAttributeValue;  

    void Awake()
    {
        SpriteAttributeCurrentValueBar.fillAmount = 0;
        SpriteAttributeMaxValueBar.fillAmount = 0;
        LabelAttributeValue.text = "-";
    }

    public void SetAttributeName(string name)
    {
        LabelAttributeName.text = name;
    }

    /// <summary>
    /// Set fill amount to bar
    /// </summary>
    public void Set(float min, float max, float attributeMaxValue, float attributeCurrentValue)
    {
        // Example with min 10 and max 20: a max value of 15 maps to 0.5 + (5/10)*0.5 = 0.75, and a
        // current value of 5 maps to (5/10)*0.5 = 0.25.
        var fillAmountMax = EvaluateRatio(min, max, attributeMaxValue, 0.5f);
        var fillAmountCurrent = EvaluateRatio(min, max, attributeCurrentValue, 0.5f);
        StartCoroutine(__SetFillAmount__(fillAmountMax, fillAmountCurrent));
        LabelAttributeValue.text = String.Format("{0}/{1}", attributeCurrentValue, attributeMaxValue);

    }
    public void SetActual(float current, float max)
    {
        // Example: current 30 of max 40 gives a current fill of 0.75 under a full max bar.
        StartCoroutine(__SetFillAmount__(1, current / max));
        LabelAttributeValue.text = String.Format("{0}/{1}", current, max);
    }
    private float EvaluateRatio(float min, float max, float v, float minRatio = 0.5f)
    {
        // Below min the value scales linearly into 0..minRatio. From min upward it scales into
        // minRatio..1, reaching 1 at max; values above max give more than 1.
        if (v < min)
        {
            return (v/min)*minRatio;
        }
        else
        {
            return minRatio + ((v - min)/(max - min))*(1-minRatio);
        }
    }

    private IEnumerator __SetFillAmount__(float targetFillAmountMax, float targetFillAmountCurrent)
    {
		float timer = 0.0f;
		float time = 0.3f;
        // Start values are read when the coroutine begins, so a call made mid-animation starts
        // from the partly filled state; StartCoroutine does not stop a coroutine already running.
        var fillAmountMax = SpriteAttributeMaxValueBar.fillAmount;
        var fillAmountCurrent = SpriteAttributeCurrentValueBar.fillAmount;

		while (timer < time) {
			timer += Time.deltaTime;
            SpriteAttributeCurrentValueBar.fillAmount = Mathf.Lerp(fillAmountCurrent, targetFillAmountCurrent,
                        timer / time);
            SpriteAttributeMaxValueBar.fillAmount = Mathf.Lerp(fillAmountMax, targetFillAmountMax, timer/time);
			yield return null;
		}

        // Leaves both bars exactly on their targets once the timer passes 0.3 seconds.
        SpriteAttributeCurrentValueBar.fillAmount = targetFillAmountCurrent;
        SpriteAttributeMaxValueBar.fillAmount = targetFillAmountMax;
    }

}
