/*
 * Request body for activating a booster: a data contract carrying only the event end date,
 * serialized under the trophyRoyaleEndDate key.
 */
using System;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.TrophyRoyale.Communication
{
    [DataContract]
    public class ActivateTrophyRoyaleBoosterRequest : BaseServerRequest
    {
        public ActivateTrophyRoyaleBoosterRequest(DateTime trophyRoyaleEndDate)
        {
            TrophyRoyaleEndDate = trophyRoyaleEndDate;
        }

        [DataMember(Name = "trophyRoyaleEndDate")]
        public DateTime TrophyRoyaleEndDate { get; set; }
    }
}
