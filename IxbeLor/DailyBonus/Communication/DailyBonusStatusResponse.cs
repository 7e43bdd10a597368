/*
 * Maps the server's daily bonus or daily ad status: whether a bonus can be claimed now, when the
 * next one comes, and which bonuses it holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.DailyBonus.Communication
{
    [DataContract]
    public class DailyBonusStatusResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public BonusStatusData Data { get; set; }
    }

    [DataContract]
    public class BonusStatusData
    {
        [DataMember(Name = "isAvailable")]
        public bool IsAvailable { get; set; }

        [DataMember(Name = "nextIn")]
        public DateTime NextIn { get; set; }

        [DataMember(Name = "bonuses")]
        public List<Bonus> Bonuses { get; set; }
    }
}
