/*
 * Request body carrying a play-again flag and a streak id; both are stored unchecked from the
 * constructor and bound to JSON keys.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication {

    [DataContract]
    public class SubmitTournamentRequest : BaseServerRequest {

        public SubmitTournamentRequest(bool isPlayAgain,string streakId) {
            IsPlayAgain = isPlayAgain;
            StreakId = streakId;
        }

        [DataMember(Name = "isPlayAgain")]
        public bool IsPlayAgain { get; set; }
        [DataMember(Name = "streakId")]
        public string StreakId { get; set; }
   
    }
}
