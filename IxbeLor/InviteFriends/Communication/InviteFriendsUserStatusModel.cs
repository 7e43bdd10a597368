/*
 * Data-contract model of the invite-friends status payload. Each JSON key named in a DataMember
 * maps onto a property: the user's promo code, the remaining rewarded invites, the reward
 * settings, a referrer promo code and two lists of pending rewards.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.InviteFriends.Communication
{
    [DataContract]
    public class InviteFriendsUserStatusModel
    {
        [DataMember(Name = "promoCode")]
        public string PromoCode { get; set; }
        
        [DataMember(Name = "rewardedInvitesLeft")]
        public int RewardedInvitesLeft { get; set; }
        
        [DataMember(Name = "inviteSettings")]
        public Settings InviteSettings { get; set; }
        
        [DataMember(Name = "referrerPromoCode")]
        public string ReferrerPromoCode { get; set; }
        
        /// <summary>
        /// The referral and referrer pending lists share one shape: each entry groups several typed
        /// reward amounts.
        /// </summary>
        [DataMember(Name = "referralPendingRewards")]
        public List<InviteReward> ReferralPendingRewards { get; set; }
        
        [DataMember(Name = "referrerPendingRewards")]
        public List<InviteReward> ReferrerPendingRewards { get; set; }

        [DataContract]
        public class Settings
        {
            [DataMember(Name = "inviteRewards")]
            public List<Reward> InviteRewards { get; set; }
        }
        
        [DataContract]
        public class Reward
        {
            /// <summary>
            /// Type uses RewardType from tournament data. Amount is a decimal so currency values
            /// stay exact.
            /// </summary>
            [DataMember(Name = "type")]
            public RewardType Type { get; set; }
            
            [DataMember(Name = "amount")]
            public decimal Amount { get; set; }
        }
        
        [DataContract]
        public class InviteReward
        {
            [DataMember(Name = "rewards")]
            public List<Reward> Rewards { get; set; }
        }
    }
}
