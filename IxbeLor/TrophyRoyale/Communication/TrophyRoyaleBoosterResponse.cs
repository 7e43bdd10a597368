/*
 * Data-contract model of the booster response: an optional data block with booster and event ids,
 * duration, multiplier, and start and end times.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.TrophyRoyale.Communication
{
    [DataContract]
    public class TrophyRoyaleBoosterResponse : BaseResponse
    {
        /// <summary>
        /// The attribute marks Data as possibly null, so readers check it before use.
        /// </summary>
        [CanBeNull]
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }
        public class CommonData
        {
            [DataMember(Name = "boosterId")]
            public Guid BoosterId { get; set; }
        
            [DataMember(Name = "trophyRoyaleId")]
            public Guid TrophyRoyaleId { get; set; }
        
            [DataMember(Name = "duration")]
            public int Duration { get; set; }
        
            [DataMember(Name = "multiplier")]
            public int Multiplier { get; set; }
        
            /// <summary>
            /// StartAt and EndAt are nullable, so the payload may leave them unset.
            /// </summary>
            [DataMember(Name = "startAt")]
            public DateTime? StartAt { get; set; }
        
            [DataMember(Name = "endAt")]
            public DateTime? EndAt { get; set; }
        }
    }
}
