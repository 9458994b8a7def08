/*
 * Holds one redeem code record as a mutable struct: two timestamps, title, code text, content and
 * two flags.
 */
using System;

namespace BellaRo
{
    public struct RedeemCodeModel
    {
        public DateTime CreatedOn;
        public DateTime UpdatedOn;
        public string Title;
        public string RedeemCode;
        public string Content;
        public bool IsActive;
        public bool HasRedeem;
    }
}
