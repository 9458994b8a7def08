/*
 * Holds one redeem record read from JSON. ParseFromJsonString turns text into an object for
 * ParseFromJSONObject, which copies the id, code, item kind and nested item; ToJSON throws.
 */
using UnityEngine;
using System;

using XSystem;
using XSystem.SimpleJSON;

namespace GarreVik.XAppServer
{
    public class Redeem : IJsonSerializable
    {
        public enum RedeemItemKind
        {
            Gem,
        }

        public string id;

        public string code;

        public RedeemItemKind itemKind;

        public JSONObject item;

        public Redeem()
        {

        }

        public void ParseFromJSONObject(JSONObject jObj)
        {
            this.id = jObj["id"].Value;
            this.code = jObj["code"].Value;

            var itemKindString = jObj["itemKind"].Value;
            // Only "gem" is matched; any other text leaves itemKind unchanged, Gem by default.
            if (itemKindString == "gem")
            {
                this.itemKind = RedeemItemKind.Gem;
            }

            this.item = jObj["item"].AsObject;
        }

        public void ParseFromJsonString(string json)
        {
            JSONObject jObj = JSON.Parse(json).AsObject;
            this.ParseFromJSONObject(jObj);
        }
        public JSONObject ToJSON()
        {
            throw new NotImplementedException();
        }
    }
}
