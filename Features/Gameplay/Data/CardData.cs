/*
 * One card as exchanged with the server: its type, its value and whether it is open, serialized in
 * that order.
 */
using System.Runtime.Serialization;

namespace Features.Gameplay.Data
{
    [DataContract]
	public class CardData
	{
        [DataMember(Name = "type", Order = 0)]
		public CardType Type;
        /// <summary>
        /// Value has only a getter, so only the constructor sets it.
        /// </summary>
        [DataMember(Name = "value", Order = 1)]
		public CardValue Value { get; }
        [DataMember(Name = "isOpen", Order = 2)]
		public bool IsOpened;

		public CardData(CardType type, CardValue value, bool isOpened = false)
		{
			Type = type;
			Value = value;
			IsOpened = isOpened;
		}
	}
}
