/*
 * Shows one attribute row with a name label, a value label and a fill bar. A new ratio starts a
 * half-second tween of the bar from its current fill to the new one.
 */
using UnityEngine;
using System.Collections;

public class AttributeDisplayEntryController : MonoBehaviour {

    public UILabel LblName;
    public UISprite SpriteBar;
    public UILabel LblValue;

    private float mCurrentBarFillAmount;
    private float mTargetBarFillAmount;
    private bool updateBarFillAmountLock;

    public void SetAttributeName(string name) {
        LblName.text = name;
    }

    public void SetAttributeValue(int value) {
        LblValue.text = value.ToString();
    }

    public void SetBarRatio(float ratio) {
        // Ratios outside 0–1 are clamped, so 1.4 fills the bar fully and -0.2 empties it.
        ratio = Mathf.Clamp01(ratio);

        // The start point is read from the sprite's fill at call time, so an interrupted tween
        // continues from wherever the bar is.
        mCurrentBarFillAmount = SpriteBar.fillAmount;
        mTargetBarFillAmount = ratio;

        // Cancels any running tween so two coroutines never write the fill at once.
        StopAllCoroutines();
        StartCoroutine(UpdateBarFillAmount(0.5f));
    }

    private IEnumerator UpdateBarFillAmount(float time) {
        float timer = 0f;
        while (timer < time) {
            float r = timer / time;
            SpriteBar.fillAmount = Mathf.Lerp(mCurrentBarFillAmount, mTargetBarFillAmount, r);

            timer += Time.deltaTime;
            yield return null;
        }
        // Sets the exact target at the end, because the loop stops before r reaches 1.
        SpriteBar.fillAmount = mTargetBarFillAmount;
    }
}
