/*
 * The response shape for the active stamp request. Its data object may be null; it carries the
 * stamp id with start and end times, each read from the camelCase JSON name in its DataMember
 * attribute.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using static IxbeLor.Tournaments.Data.Reward;

namespace IxbeLor.Stamps.Communication
{
    public class StampsResponse : BaseResponse
    {
        [DataMember(Name = "data"), CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "stampId")]
            public string StampId { get; set; }
            
            [DataMember(Name = "startAt")]
            public DateTime StartAt { get; set; }
            
            [DataMember(Name = "endAt")]
            public DateTime EndAt { get; set; }
        }
    }
}
