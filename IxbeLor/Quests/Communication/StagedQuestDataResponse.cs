/*
 * Onboarding quest payload. It inherits every quest definition field from
 * QuestsResponse.CommonData and adds the user's per-stage progress under "questUserProgress", so
 * one request returns both.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Quests.Communication
{
    [DataContract]
    public class StagedQuestDataResponse : BaseResponse
    {
        [DataMember(Name = "data")] public CommonData Data { get; set; }

        [DataContract]
        public class CommonData : QuestsResponse.CommonData
        {
            [DataMember(Name = "questUserProgress")]
            public List<QuestsUserProgressionResponse.QuestProgress> QuestUserProgress { get; set; }
        }
    }
}
