/*
 * Defines the data contract for the list of bonus gifts under "data"; it is marked as possibly
 * null, so callers check before use.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.BonusGift.Data;
using IxbeLor.Core.Communication;

namespace IxbeLor.BonusGift.Communication
{
    [DataContract]
    public class BonusGiftsResponse : BaseResponse
    {
        [CanBeNull]
        [DataMember(Name = "data")]
        public List<BonusGiftDto> Data { get; set; } = new();
    }
}
