/*
 * Data contract for the reply to a quest reward claim. Beside the base response fields, its "data"
 * object carries a "claimedQuests" list, and each entry in that list holds one "questNumber".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Quests.Communication
{
    [DataContract]
    public class QuestsClaimRewardResponse : BaseResponse
    {
        [DataMember(Name = "data")] public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "claimedQuests")] public List<ClaimedMetaGame> ClaimedMetaGames { get; set; }
            
            [DataContract]
            public class ClaimedMetaGame
            {
                [DataMember(Name = "questNumber")] public int QuestNumber { get; set; }
            }
        }
    }
}
