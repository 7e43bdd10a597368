/*
 * Models the player's tournament status reply: the active tournament, gameplay data, best score, a
 * flag for expired rewards to claim, an optional refund message, the expired tournament id and a
 * join-cancel code.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
     [DataContract]
     public class UserStatusResponse : BaseResponse
     {
          [DataMember(Name = "data")]
          public CommonData Data { get; set; }
          
          [DataContract]
          public class CommonData
          {
               /// <summary>
               /// The player's current tournament, as reported by the server.
               /// </summary>
               [DataMember(Name = "activeTournament")]
               public Tournament ActiveTournament { get; set; }
               
               [DataMember(Name = "gameplayUserData")]
               public GameplayUserData GameplayUserData { get; set; }
               
               /// <summary>
               /// Together with ExpiredTournamentId, tells whether an ended tournament still has
               /// rewards to claim.
               /// </summary>
               [DataMember(Name = "needToClaimExpiredRewards")]
               public bool NeedToClaimExpiredRewards { get; set; }
               
               /// <summary>
               /// Null when the payload carries no refund message.
               /// </summary>
               [CanBeNull]
               [DataMember(Name = "refundMessage")]
               public string RefundMessage { get; set; }
               
               [CanBeNull]
               [DataMember(Name = "expiredTournamentId")]
               public string ExpiredTournamentId { get; set; }
               
               [DataMember(Name = "bestScore")]
               public BestScore BestScore { get; set; }
               
               /// <summary>
               /// An int, so a missing key reads as 0.
               /// </summary>
               [DataMember(Name = "joinCancelledCode")]
               public int JoinCancelledCode { get; set; }
          }
     }
}
