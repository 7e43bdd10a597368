/*
 * One leaderboard entry: the player's common data, rank, tied rank, session status and score.
 */
using System.Runtime.Serialization;
using IxbeLor.User.Communication;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class TournamentUser 
    {
        [DataMember(Name = "user")]
        public UserCommonData User { get; set; }
        
        /// <summary>
        /// Rank and tied rank arrive separately; this type does not derive either from the other.
        /// </summary>
        [DataMember(Name = "rank")]
        public int Rank { get; set; }
        
        [DataMember(Name = "tiedRank")]
        public int TiedRank { get; set; }
        
        [DataMember(Name = "gameSessionStatus")]
        public GameSessionStatus GameSessionStatus { get; set; }

        [DataMember(Name = "score")]
        public int Score { get; set; }
    }
}
