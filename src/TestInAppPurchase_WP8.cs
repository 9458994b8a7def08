/*
 * Each mouse click starts an in-app purchase for a fixed product ID and shows a message with the
 * current timer. The purchase callback shows complete or failed. DeferLateUpdate keeps adding to
 * the timer and shows it on screen.
 */
using UnityEngine;
using BellaRo;

public class TestInAppPurchase_WP8 : BellaRoBaseMonoBehavior {

    float mTimer;

    public override void FrameUpdate (float deltaTime)
    {
        base.FrameUpdate (deltaTime);
    
        if(InputWrapper.GetMouseButtonDown(0))
        {
            WP8StaticInterop.BuyInAppPurchase("111111", IAPBuy50GoldsCallback);

            OnScreenDebugUI.Current.ShowMessage("Buy inapp[{0}]", mTimer);
        }
    }

    public override void DeferLateUpdate (float deltaTime)
    {
        base.DeferLateUpdate (deltaTime);
        mTimer += deltaTime;

        // The rounded seconds wrap at 100: mTimer 123.6 rounds to 124 and shows 24.
        int timer = Mathf.RoundToInt(mTimer) % 100;
        OnScreenDebugUI.Current.ShowStaticMessage(timer.ToString());
    }

    void IAPBuy50GoldsCallback(byte transactionState, IAPTransaction transaction)
    {
        // Only a transaction state of 1 counts as complete; every other value is shown as failed.
        OnScreenDebugUI.Current.ShowMessage( (transactionState == 1)?
            "IAP Complete":
            "IAP Failed");
    }
}
