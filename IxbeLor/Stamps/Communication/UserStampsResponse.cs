/*
 * The response shape for a user's progress on one stamp. The nullable data object holds the stamp
 * id and a UserProgress with the card size, collected count, rewards and status. Each value is
 * read from the JSON name given in its DataMember attribute.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using static IxbeLor.Tournaments.Data.Reward;

namespace IxbeLor.Stamps.Communication
{
    public class UserStampsResponse : BaseResponse
    {
        [DataMember(Name = "data"), CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "stampId")]
            public string StampId { get; set; }
            
            [DataMember(Name = "userProgress")]
            public UserProgress UserProgress { get; set; }
        }
        
        [DataContract]
        public class UserProgress
        {
            [DataMember(Name = "countOfStamps")]
            public int CountOfStamps { get; set; }
            
            /// <summary>
            /// This key is matched as written, with a capital C, unlike its camelCase neighbours.
            /// </summary>
            [DataMember(Name = "CollectedStamps")]
            public int CollectedStamps { get; set; }
            
            [DataMember(Name = "rewards")]
            public List<InnerReward> Rewards{ get; set; }
            
            [DataMember(Name = "status")]
            public StampMetagameStatus Status { get; set; }
        }
    }
}
