/*
 * Serialized play-again streak data: a game count, a progress count, a status, a list of inner
 * rewards and a streak id, each bound to its JSON key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class PlayAgainData
    {
        [DataMember(Name = "countGames")]
        public int CountGames { get; set; }
        
        [DataMember(Name = "progressCountGames")]
        public int ProgressCountGames { get; set; }
        
        [DataMember(Name = "status")]
        public StreakMetagameStatus Status { get; set; }
        
        [DataMember(Name = "rewards")]
        public List<Reward.InnerReward> Rewards { get; set; }
        
        [DataMember(Name = "streakId")]
        public string StreakId { get; set; }
    }
}
