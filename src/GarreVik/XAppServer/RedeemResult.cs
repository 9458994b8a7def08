/*
 * Parses a redeem response: the base class reads the common result fields, then the "data" object
 * fills a Redeem, created on first use and reused afterwards.
 */
using UnityEngine;

using XSystem;
using XSystem.SimpleJSON;

namespace GarreVik.XAppServer
{
    public class RedeemResult: BaseWSResult
    {
        public Redeem redeem;

        public RedeemResult(): base()
        {

        }

        public override void ParseFromJSONObject(JSONObject jObj)
        {
            base.ParseFromJSONObject(jObj);
            if(this.redeem == null)
            {
                this.redeem = new Redeem();
            }

            this.redeem.ParseFromJSONObject(jObj["data"].AsObject);
        }
    }
}
