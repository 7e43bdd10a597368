/*
 * Immutable summary of a user's invite-friends state, with every property set once in the
 * constructor.
 */
using IxbeLor.Tournaments.Data;

namespace IxbeLor.InviteFriends.Data
{
    public class InviteFriendsData
    {
        public string PromoCode { get; }
        public int RewardedInvitesLeft { get; }
        public RewardType RewardType { get; }
        public decimal RewardAmount { get; }
        public decimal ReferrerPendingAmount { get; }
        public decimal ReferralPendingAmount { get; }
        public int ReferralPendingCount { get; }
        public string ReferrerPromoCode { get; }

        /// <summary>
        /// The argument order differs from the property order. referrerPromoCode comes before the
        /// pending amounts, and referrerPendingAmount comes before referralPendingAmount, so
        /// callers must match positions carefully.
        /// </summary>
        public InviteFriendsData(string promoCode, int rewardedInvitesLeft, RewardType rewardType, 
            decimal rewardAmount, string referrerPromoCode, decimal referrerPendingAmount, decimal referralPendingAmount, int referralPendingCount)
        {
            RewardType = rewardType;
            PromoCode = promoCode;
            RewardedInvitesLeft = rewardedInvitesLeft;
            RewardAmount = rewardAmount;
            ReferrerPromoCode = referrerPromoCode;
            ReferralPendingAmount = referralPendingAmount;
            ReferrerPendingAmount = referrerPendingAmount;
            ReferralPendingCount = referralPendingCount;
        }
    }
}
