/*
 * Models the reply to resuming a paused tournament: time left and total length for both the game
 * session and the pause.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
    public class ResumeTournamentResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// Units are set by the server; the time-left and duration pairs are meant to be read
            /// together.
            /// </summary>
            [DataMember(Name = "gameSessionTimeLeft")]
            public long GameSessionTimeLeft { get; set; }
            
            [DataMember(Name = "pauseTimeLeft")]
            public long PauseTimeLeft { get; set; }
            
            [DataMember(Name = "gameSessionDuration")]
            public long GameSessionDuration { get; set; }
            
            [DataMember(Name = "pauseDuration")]
            public long PauseDuration { get; set; }
        }
    }
}
