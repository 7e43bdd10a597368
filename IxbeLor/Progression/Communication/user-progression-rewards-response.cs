/*
 * Response model for progression rewards: the "data" object holds an optional dictionary of
 * rewards keyed by int, and each reward has a decimal amount and a RewardType.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Progression.Communication
{
    [DataContract]
    public class UserProgressionRewardsResponse : BaseResponse
    {
        [DataMember(Name = "data")] public CommonData Data { get; set; }

        [DataContract]
        public new class CommonData
        {
            /// <summary>
            /// Rewards is marked CanBeNull, so callers check it before looking up entries.
            /// </summary>
            [DataMember(Name = "rewards"), CanBeNull]
            public Dictionary<int, Reward> Rewards;
        }

        [DataContract]
        public class Reward
        {
            /// <summary>
            /// These are public fields rather than properties, and they are serialized under the
            /// given DataMember names.
            /// </summary>
            [DataMember(Name = "amount")] public decimal Amount;
            [DataMember(Name = "rewardType")] public RewardType RewardType;
        }
    }
}
