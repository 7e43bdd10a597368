/*
 * Models the reply to reading or posting a tournament score, holding the tournament and the
 * player's gameplay data.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
     [DataContract]
     public class UpdateUserScoreResponse : BaseResponse
     {
          /// <summary>
          /// May be null; callers check it before use.
          /// </summary>
          [CanBeNull]
          [DataMember(Name = "data")]
          public CommonData Data { get; set; }
          
          [DataContract]
          public class CommonData
          {
               [DataMember(Name = "tournament")]
               public Tournament Tournament { get; set; }
               
               [DataMember(Name = "gameplayUserData")]
               public GameplayUserData GameplayUserData { get; set; }
          }
     }
}
