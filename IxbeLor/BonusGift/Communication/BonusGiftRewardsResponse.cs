/*
 * Defines the data contract for the reply to a bonus-gift claim: an optional "data" object
 * carrying a list of rewards, each with a reward type and an amount.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.BonusGift.Communication
{
    [DataContract]
    public class BonusGiftRewardsResponse : BaseResponse
    {
        /// <summary>
        /// Marked as possibly null, so readers should check it before reaching Rewards.
        /// </summary>
        [CanBeNull]
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "rewards")]
            public List<Reward> Rewards { get; set; } = new();

            [DataContract]
            public class Reward
            {
                [DataMember(Name = "type")]
                public RewardType Type { get; set; }

                /// <summary>
                /// The amount is decimal, which avoids binary rounding of money values.
                /// </summary>
                [DataMember(Name = "amount")]
                public decimal Amount { get; set; }
            }
        }
    }
}
