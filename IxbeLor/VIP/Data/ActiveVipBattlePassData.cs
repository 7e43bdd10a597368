/*
 * Holds the active VIP battle pass id, its start and end dates, and its price.
 */
using System;

namespace IxbeLor.VIP.Data
{
	public class ActiveVipBattlePassData
	{
		public string PassId { get; set; }
	
		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }
	
		public decimal Price { get; set; }
	}
}
