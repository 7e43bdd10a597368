/*
 * Defines the shape of the level-up bonus server reply, read through data-contract names. The
 * manager reads one bonus cycle from Data: its levels, its end time, one reward per node and the
 * player's progress through those nodes.
 */
using IxbeLor.Core.Communication;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.LevelUpBonus.Communication
{
	[DataContract]
	public class LevelUpBonusResponse : BaseResponse
	{
		/// <summary>
		/// When this is null, the manager treats it as no active bonus and raises an empty,
		/// completed status.
		/// </summary>
		[DataMember(Name = "data")]
		public LevelUpBonusData Data { get; set; }
		
		[DataContract]
		public class LevelUpBonusData
		{
			[DataMember(Name = "levelUpId")]
			public string LevelUpId { get; set; }

			[DataMember(Name = "startAt")]
			public DateTime StartAt { get; set; }

			[DataMember(Name = "endAt")]
			public DateTime EndAt { get; set; }

			[DataMember(Name = "startLevel")]
			public int StartLevel { get; set; }

			[DataMember(Name = "currentLevel")]
			public int CurrentLevel { get; set; }

			/// <summary>
			/// There is one entry per node. The popup flow rejects data with fewer than two
			/// entries.
			/// </summary>
			[DataMember(Name = "rewards")]
			public List<LevelUpRewardModel> Rewards { get; set; }

			/// <summary>
			/// This list is index-aligned with Rewards and may be shorter than it. When the two
			/// lists have equal counts, the manager logs the metagame as completed.
			/// </summary>
			[DataMember(Name = "userProgress")]
			public List<LevelUpDataModel> UserProgress { get; set; }
		}

		[DataContract]
		public class LevelUpRewardModel
		{
			[DataMember(Name = "level")]
			public int Level { get; set; }

			[DataMember(Name = "reward")]
			public Reward Reward { get; set; }
		}

		[DataContract]
		public class LevelUpDataModel
		{
			/// <summary>
			/// This is the level that closes this node. The previous entry's NextLevel, or
			/// StartLevel for the first entry, opens it.
			/// </summary>
			[DataMember(Name = "nextLevel")]
			public int NextLevel { get; set; }

			[DataMember(Name = "status")]
			public LevelUpMetagameStatus Status { get; set; }

			[DataMember(Name = "collectedAt")]
			public DateTime? CollectedAt { get; set; }
		}

		[DataContract]
		public class Reward
		{
			[DataMember(Name = "type")]
			public RewardType RewardType { get; set; }

			[DataMember(Name = "amount")]
			public decimal Amount { get; set; }
		}
	}
}
