/*
 * Models the winners reply for one tournament, holding its settings with status, the player's own
 * entry and the top entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class LeaderboardWinnersResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// Has no DataMember, so under data-contract serialization it is not read from the
            /// payload and keeps this default.
            /// </summary>
            public string Source { get; set; } = "Original";
            
            [DataMember(Name = "tournamentId")]
            public string TournamentId { get; set; }
            
            [DataMember(Name = "settings")]
            public TournamentSettings Settings { get; set; }
            
            [DataMember(Name = "self")]
            public TournamentUser Self { get; set; }

            [DataMember(Name = "top")]
            public List<TournamentUser> Top { get; set; }
        }
        
        /// <summary>
        /// Extends the template fields with the template's status for this reply only.
        /// </summary>
        [DataContract]
        public class TournamentSettings : TournamentTemplate
        {
            [DataMember(Name = "status")]
            public TournamentTemplateStatus Status { get; set; }
        }
    }
}
