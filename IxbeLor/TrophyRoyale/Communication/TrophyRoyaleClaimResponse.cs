/*
 * Data-contract model of the claim response, whose optional data block lists the granted rewards
 * and the wallet entries sent with them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using static IxbeLor.Tournaments.Data.Reward;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.TrophyRoyale.Communication
{
    [DataContract]
    public class TrophyRoyaleClaimResponse : BaseResponse
    {
        [CanBeNull]
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// InnerReward resolves through the static import of the tournament Reward type.
            /// </summary>
            [DataMember(Name = "rewards")]
            public List<InnerReward> Rewards { get; set; }
            
            [DataMember(Name = "userWallet")]
            public List<UserWalletDto> UserWallet { get; set; }
        }
    }
}
