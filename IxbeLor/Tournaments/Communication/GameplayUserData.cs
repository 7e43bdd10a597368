/*
 * Data contract for one player's game state: score, time left, pause time left, session duration
 * and a paused flag, each bound to its own JSON key.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeLor.Tournaments.Communication {

    [DataContract]
    public class GameplayUserData {
        
        [DataMember(Name = "score")]
        public int Score { get; set; }

        [DataMember(Name = "timeLeft")]
        public long TimeLeft { get; set; }

        [DataMember(Name = "pauseTimeLeft")]
        public long PauseTimeLeft { get; set; }

        [DataMember(Name = "gameSessionDuration")]
        public long Duration { get; set; }

        [DataMember(Name = "isOnPause")]
        public bool IsOnPause { get; set; }
    }
}
