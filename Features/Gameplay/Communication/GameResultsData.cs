/*
 * Extends the board contract with a tournament id and a score, ordered before and after the
 * inherited board members.
 */
using System.Runtime.Serialization;

namespace Features.Gameplay.Communication
{
    [DataContract]
    public class GameResultsData : BoardApiData
    {
        [DataMember(Name = "tournamentId", Order = 0)]
        public string TournamentId { get; set; }
        
        [DataMember(Name = "score", Order = 5)]
        public int Score { get; set; }
    }
}
