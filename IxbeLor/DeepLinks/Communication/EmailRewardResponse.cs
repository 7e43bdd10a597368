/*
 * Describes the JSON reply for a deep-link reward. It adds, on top of the shared base response, a
 * data object that holds a progress status and a list of reward items, each with a type and an
 * amount.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.DeepLinks.Data;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.DeepLinks.Communication
{
    [DataContract]
    public class EmailRewardResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }


        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "status")]
            public RewardProgressStatus Status { get; set; }

            [DataMember(Name = "rewards")]
            public IList<Reward> Rewards { get; set; }
            
            /// <summary>
            /// Each item is one granted reward. The manager shows only the first item in its popup
            /// and checks all items for XP.
            /// </summary>
            [DataContract]
            public class Reward
            {
                [DataMember(Name = "type")]
                public RewardType RewardType { get; set; }
                
                [DataMember(Name = "amount")]
                public decimal Amount { get; set; }
            }
        }
    }
}
