/*
 * Runs one redeem request on start and logs the outcome. Start yields on XCore.S with
 * TestRedeemGem, which waits for RedeemAPI.RedeemGem to return a result through its callback, then
 * logs either the full error message or the redeemed code.
 */
using UnityEngine;
using System.Collections;

using XSystem;

namespace BellaRo.XAppServer.Tests
{
    public class TestRedeem : MonoBehaviour
    {
        IEnumerator Start()
        {
            yield return XCore.S(TestRedeemGem());
        }

        IEnumerator TestRedeemGem()
        {
            IWSResult result = null;

            var redeemCode = "REDEEM_CODE";

            yield return GarreVik.XAppServer.RedeemAPI.RedeemGem(redeemCode, (r) =>
            {
                result = r;
            });

            if (!result.Success())
            {
                Debug.LogErrorFormat("[TestRedeem::TestRedeemGem] {0}", result.Error().FullErrorMessage());
                yield break;
            }

            Debug.LogFormat("[TestRedeem::TestRedeemGem] redeem with code: {0} success!", redeemCode);
        }
    }
}
