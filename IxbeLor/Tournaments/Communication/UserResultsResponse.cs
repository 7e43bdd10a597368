/*
 * Models the reply listing the player's current and completed tournaments with rank and claim
 * details.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class UserResultsResponse : BaseResponse
    {
        /// <summary>
        /// May be null; check it before reading either list.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// Both lists use ExtendedTournamentData, so each entry carries rank, claim flag and
            /// finish time.
            /// </summary>
            [DataMember(Name = "currentTournaments")]
            public List<ExtendedTournamentData> CurrentTournaments { get; set; }
            
            [DataMember(Name = "completedTournaments")]
            public List<ExtendedTournamentData> CompletedTournaments { get; set; }
        }
    }
}
