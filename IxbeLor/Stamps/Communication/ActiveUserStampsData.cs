/*
 * A plain holder for the state of one active stamp card: its id and time window, the card size,
 * the stamps collected so far, its rewards and its status.
 */
using System;
using System.Collections.Generic;
using static IxbeLor.Tournaments.Data.Reward;

namespace IxbeLor.Stamps.Communication
{
    public class ActiveUserStampsData
    {
        public string StampId { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public int CountOfStamps { get; set; }
        public int CollectedStamps { get; set; }
        public List<InnerReward> Rewards { get; set; }
        public StampMetagameStatus Status { get; set; }
    }
}
