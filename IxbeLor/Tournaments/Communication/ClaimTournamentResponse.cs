/*
 * Reply to a tournament claim, extending the shared base response with an optional data block that
 * carries the granted rewards and a list of user wallets, each bound to its JSON key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class ClaimTournamentResponse : BaseResponse
    {

        /// <summary>
        /// May be null; the collect-prize popup skips its wallet comparison and analytics when it
        /// is.
        /// </summary>
        [DataMember(Name = "data")] 
        [CanBeNull]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "rewards")]
            public List<Reward.InnerReward> Rewards { get; set; } 
            
            [DataMember(Name = "userWallet")]
            public List<UserWalletDto> Wallets { get; set; } 
        }
    }
}
