/*
 * Defines the data contract naming one bonus gift by its "type" field.
 */
using System.Runtime.Serialization;

namespace IxbeLor.BonusGift.Data
{
    [DataContract]
    public class BonusGiftDto
    {
        [DataMember(Name = "type")]
        public BonusGiftType Type { get; set; }
    }
}
