/*
 * Holds an invite link's promo code, user id, campaign and channel, plus optional extra pairs, in
 * get-only properties. GetPayloadData flattens them into the dictionary that is passed to the
 * SDK's link generator.
 */
using System.Collections.Generic;

namespace IxbeLor.Core.AppsFlyer
{
    public class AppsFlyerInviteLinkData
    {
        public string PromoCode { get; }
        public string UserID { get; }
        public string Campaign { get; }
        public string Channel { get; }

        public Dictionary<string, string> AdditionalPayloadData { get; }

        public AppsFlyerInviteLinkData(string promoCode, string userID, string campaign, string channel,
            Dictionary<string, string> additionalPayloadData = null)
        {
            PromoCode = promoCode;
            UserID = userID;
            Campaign = campaign;
            Channel = channel;
            AdditionalPayloadData = additionalPayloadData;
        }

        public Dictionary<string, string> GetPayloadData()
        {
            // Copies the extras so that adding the four fixed keys never changes
            // AdditionalPayloadData. Add throws ArgumentException if the extras already hold one
            // of those keys, such as Channel.
            var data = AdditionalPayloadData != null ? new Dictionary<string, string>(AdditionalPayloadData) : new Dictionary<string, string>();

            data.Add("deep_link_sub1", PromoCode);
            data.Add("deep_link_sub2", UserID);
            data.Add("Campaign", Campaign);
            data.Add("Channel", Channel);

            return data;
        }
    }
}
