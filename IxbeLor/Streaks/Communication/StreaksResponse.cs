/*
 * Data contract for the active streaks reply, mapping the JSON names data, streakId, startAt and
 * endAt onto typed properties.
 */
using System;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Streaks.Communication
{
    [DataContract]
    public class StreaksResponse : BaseResponse
    {
        /// <summary>
        /// May be null; StreaksManager.GetActiveStreaksData reads a null Data as no active streak.
        /// </summary>
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "streakId")]
            public Guid StreakId { get; set; }
            
            [DataMember(Name = "startAt")]
            public DateTime StartAt { get; set; }
            
            [DataMember(Name = "endAt")]
            public DateTime EndAt { get; set; }
        }
    }
}
