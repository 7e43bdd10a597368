/*
 * Data contracts for tournament replay details and per-rank rewards. ReplayDto holds replay entry
 * fees and entry counts and derives whether a replay is available and in progress, while Reward
 * groups typed amounts under one rank.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeLor.Tournaments.Data
{
    [DataContract]
    public class ReplayDto
    {
        [DataMember(Name = "entryFees")]
        public ICollection<UserWallet.Data.UserWalletDto> EntryFees { get; set; }

        [DataMember(Name = "entries")]
        public int Entries { get; set; }
        
        [DataMember(Name = "remainingEntries")]
        public int RemainingEntries { get; set; }
        
        [DataMember(Name = "isReplayUnlocked")]
        public bool IsReplayUnlocked { get; set; }
        
        /// <summary>
        /// Available needs at least one remaining entry; in progress also needs the unlock flag,
        /// e.g. 2 remaining and unlocked gives true, 0 remaining gives false whatever the flag.
        /// </summary>
        public bool IsReplayAvailable => RemainingEntries > 0;
        public bool IsReplayInProgress => IsReplayAvailable && IsReplayUnlocked;
    }

    [DataContract]
    public class Reward
    {
        [DataMember(Name = "rewards")]
        public List<InnerReward> InnerRewards { get; set; }

        [DataMember(Name = "rank")]
        public int Rank { get; set; }

        [DataContract]
        public class InnerReward
        {
            [DataMember(Name = "rewardType")]
            public RewardType RewardType { get; set; }

            [DataMember(Name = "amount")]
            public decimal Amount { get; set; }
        }
    }
}
