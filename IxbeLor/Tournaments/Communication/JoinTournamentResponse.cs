/*
 * Models the server reply to a tournament join, holding the joined tournament, the player's
 * gameplay data, best score, wallet balances and gifts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.BonusGift.Data;
using IxbeLor.Core.Communication;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json;

namespace IxbeLor.Tournaments.Communication
{
     [DataContract]
     public class JoinTournamentResponse : BaseResponse
     {
          /// <summary>
          /// Data may be null, so callers check it before reading any field.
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

               [DataMember(Name = "bestScore")]
               public BestScore BestScore { get; set; }
               
               /// <summary>
               /// The JSON key is singular, but it holds a list of wallet entries.
               /// </summary>
               [DataMember(Name = "userWallet")]
               public List<UserWalletDto> Wallets { get; set; }
               
               [DataMember(Name = "gifts")]
               public List<BonusGiftDto> Gifts { get; set; }
          }
     }
}
