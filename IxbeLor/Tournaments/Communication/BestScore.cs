/*
 * Data contract holding two integer best scores, read from the bestEverScore and bestTodayScore
 * members of a serialized payload.
 */
using System.Runtime.Serialization;

namespace IxbeLor.Tournaments.Communication {

    [DataContract]
    public class BestScore {
        
        [DataMember(Name = "bestEverScore")]
        public int BestEverScore { get; set; }
        
        [DataMember(Name = "bestTodayScore")]
        public int BestTodayScore { get; set; }
    }
}
