/*
 * Holds a user's battle pass progress and derives collection state from the reward statuses.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.VIP.Communication;

namespace IxbeLor.VIP.Data
{
	public class VipBattlePassUserProgressData
	{
		public string PassId { get; set; }

		public int GameNumber { get; set; }

		public int KeysAmount { get; set; }

		public int CurrentKeysAmount { get; set; }

		public bool IsActivated { get; set; }

		public VipBattlePassReward GrandPrize { get; set; }
		
		public IList<VipBattlePassProgress> PassProgress { get; set; } = new List<VipBattlePassProgress>();

		/// <summary>
		/// True only when every free and VIP cell and the grand prize are Revealed. An empty list
		/// leaves only the grand prize to check.
		/// </summary>
		public bool AllCollected =>
			PassProgress.All(p => p.FreeReward.Status is VipBattlePassStatus.Revealed && p.VipReward.Status is VipBattlePassStatus.Revealed)
			&& GrandPrize.Status is VipBattlePassStatus.Revealed;

		/// <summary>
		/// Counts Completed rewards. Example: two cells, one with both rewards Completed, plus a
		/// Completed grand prize gives 3.
		/// </summary>
		public int PendingRewardsCount =>
			PassProgress.Sum(p => (p.FreeReward.Status is VipBattlePassStatus.Completed ? 1 : 0) + (p.VipReward.Status is VipBattlePassStatus.Completed ? 1 : 0))
			+ (GrandPrize.Status is VipBattlePassStatus.Completed ? 1 : 0);

		public bool HasPendingRewards => PendingRewardsCount > 0;
	}
}
