/*
 * Request body for collecting a battle pass prize, serialized as a data contract with the fields
 * "prizeType" and "number".
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.VIP.Communication
{
	[DataContract]
	public class VipBattlePassCollectRequest : BaseServerRequest
	{
		[DataMember(Name = "prizeType")]
		public BattlePassRewardType PrizeType { get; set; }
		
		/// <summary>
		/// Null when the grand prize is collected.
		/// </summary>
		[DataMember(Name =  "number")]
		public int? Number { get; set; }

		public VipBattlePassCollectRequest(BattlePassRewardType prizeType, int? number) 
		{
			PrizeType = prizeType;
			Number = number;
		}
	}
}
