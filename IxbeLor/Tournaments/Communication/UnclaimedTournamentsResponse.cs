/*
 * Models the reply listing the ids of tournaments with unclaimed results, as one overall list and
 * split into cash, virtual currency, and both.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class UnclaimedTournamentsResponse : BaseResponse
    {
        /// <summary>
        /// May be null; check it before reading the lists.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// The property name adds an Ids suffix that the JSON key lacks; this list holds id
            /// strings only.
            /// </summary>
            [DataMember(Name = "unclaimedTournaments")]
            public List<string> UnclaimedTournamentIds { get; set; }
            
            
            [DataMember(Name = "unclaimedCashTournaments")]
            public List<string> UnclaimedCashTournamentIds { get; set; }
            
            [DataMember(Name = "unclaimedVirtualCurrencyTournaments")]
            public List<string> UnclaimedVirtualCurrencyTournamentIds { get; set; }
            
            /// <summary>
            /// Each list is mapped from its own key, so any of them may be missing or null on its
            /// own.
            /// </summary>
            [DataMember(Name = "unclaimedCashAndVirtualCurrencyTournaments")]
            public List<string> UnclaimedCashAndVirtualCurrencyTournamentIds { get; set; }
        }
    }
}
