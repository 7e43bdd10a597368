/*
 * Tournament shapes shared by the replies in this namespace. BaseTournament holds the id and
 * template settings, ExtendedTournamentData adds the player's rank, claim flag, finish time and
 * participant count for results lists, and Tournament adds the game-session status for an active
 * tournament. Each type has an empty constructor for deserialization and one for building
 * instances in code that passes the shared fields to the base.
 */
using System;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Tournaments.Communication
{
     /// <summary>
     /// Derives from BaseResponse, so each tournament also carries the base reply fields.
     /// </summary>
     [DataContract]
     public class BaseTournament : BaseResponse
     {
          /// <summary>
          /// Needed by the deserializer, which fills the properties after construction.
          /// </summary>
          public BaseTournament()
          { }
          
          public BaseTournament(string tournamentId, TournamentTemplate settings)
          {
               TournamentId = tournamentId;
               Settings = settings;
          }
          
          [DataMember(Name = "tournamentId")]
          public string TournamentId { get; set; }

          [DataMember(Name = "settings")]
          public TournamentTemplate Settings { get; set; }
     }
     
     [DataContract]
     public class ExtendedTournamentData : BaseTournament
     {
          public ExtendedTournamentData()
          { }
          
          /// <summary>
          /// Takes a non-nullable finish time, so instances built here always have FinishedAt set,
          /// while deserialized ones may leave it null.
          /// </summary>
          public ExtendedTournamentData(string tournamentId, TournamentTemplate settings, int userRank, int userTiedRank,
               bool needToClaimRewards, DateTime finishedAt, int currentNumberOfParticipants)
               : base (tournamentId, settings)
          {
               UserRank = userRank;
               UserTiedRank = userTiedRank;
               NeedToClaimRewards = needToClaimRewards;
               FinishedAt = finishedAt;
               CurrentNumberOfParticipants = currentNumberOfParticipants;
          }

          /// <summary>
          /// Rank and tied rank are stored separately, both as sent by the server.
          /// </summary>
          [DataMember(Name = "userRank")]
          public int UserRank { get; set; }
          
          [DataMember(Name = "userTiedRank")]
          public int UserTiedRank { get; set; }
          
          [DataMember(Name = "needToClaimRewards")]
          public bool NeedToClaimRewards { get; set; }
          
          /// <summary>
          /// Nullable so a missing or null key leaves no value instead of a default date.
          /// </summary>
          [DataMember(Name = "finishedAt")]
          public DateTime? FinishedAt { get; set; }
          
          [DataMember(Name = "currentNumberOfParticipants")]
          public int? CurrentNumberOfParticipants { get; set; }
     }
     
     [DataContract]
     public class Tournament : BaseTournament
     {
          public Tournament()
          { }
          
          public Tournament(string tournamentId, TournamentTemplate settings, GameSessionStatus gameSessionStatus)
               : base (tournamentId, settings)
          {
               GameSessionStatus = gameSessionStatus;
          }
          
          [DataMember(Name = "gameSessionStatus")]
          public GameSessionStatus GameSessionStatus { get; set; }
          
          /// <summary>
          /// Declared again here, apart from the one on ExtendedTournamentData, since Tournament
          /// does not derive from it.
          /// </summary>
          [DataMember(Name = "needToClaimRewards")]
          public bool NeedToClaimRewards { get; set; }
          
          /// <summary>
          /// Nullable so its absence from the payload stays distinct from zero.
          /// </summary>
          [DataMember(Name = "trophyRoyalePoints")]
          public int? TrophyRoyalePoints { get; set; }
     }
}
