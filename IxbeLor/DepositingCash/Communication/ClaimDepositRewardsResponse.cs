/*
 * Response contract for a deposit reward claim: optional data holding a list of rewards, each with
 * a reward type and a decimal amount, read under the keys data, rewards, type and amount.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    using System.Collections.Generic;

    [DataContract]
    public class ClaimDepositRewardsResponse : BaseResponse
    {
        /// <summary>
        /// Marked CanBeNull, so check it before reading Rewards.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data{ get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "rewards")]
            public List<DepositReward> Rewards;
        }
    }

    [DataContract]
    public class DepositReward
    {
        [DataMember(Name = "type")]
        public DepositRewardType Type { get; set; }
        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }
    }
}
