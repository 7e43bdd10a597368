/*
 * Describes one tournament template as sent by the server: entry fees, optional sale fees and
 * window, unlock level, participant count, dates, art asset names, rewards, player type, replay
 * and game-limit settings. Two properties are derived from these fields. IsVip checks the player
 * type, and IsSaleAvailable decides from the sale window and sale fees whether the sale price
 * applies right now.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class TournamentTemplate
    {
        [DataMember(Name = "templateId")]
        public string TemplateId { get; set; }
        
        [DataMember(Name = "name")]
        public string Name { get; set; }
        
        /// <summary>
        /// Regular fees; SaleEntryFees replaces them only while IsSaleAvailable is true.
        /// </summary>
        [DataMember(Name = "entryFees")]
        public List<UserWalletDto> EntryFees { get; set; }
        
        [DataMember(Name = "saleEntryFees")]
        public List<UserWalletDto> SaleEntryFees { get; set; }
        
        /// <summary>
        /// Nullable, so a template with no unlock level keeps null.
        /// </summary>
        [DataMember(Name = "levelUnlock")]
        public int? LevelUnlock { get; set; }
        
        [DataMember(Name = "numberOfParticipants")]
        public int NumberOfParticipants { get; set; }
        
        [DataMember(Name = "endDate")]
        public System.DateTime? EndDate { get; set; }
        
        [DataMember(Name = "saleStartDate")]
        public System.DateTime? SaleStartDate { get; set; }
        
        [DataMember(Name = "saleEndDate")]
        public System.DateTime? SaleEndDate { get; set; }
        
        [DataMember(Name = "homeIconAsset")]
        public string HomeIconAsset { get; set; }
        
        [DataMember(Name = "specialHeaderAsset")]
        public string SpecialHeaderAsset { get; set; }
        
        [DataMember(Name = "resultIconAsset")] 
        public string ResultIconAsset { get; set; }
        
        [DataMember(Name = "duration")]
        public int Duration { get; set; }
        
        [DataMember(Name = "rewards")] 
        public List<Reward> Rewards { get; set; }
        
        /// <summary>
        /// Defaults to false when the payload omits the key.
        /// </summary>
        [DataMember(Name = "isEnabledTimer")]
        public bool DisplayTimer { get; set; } = false;
        
        [DataMember(Name = "playerType")] 
        public TournamentPlayerType PlayerType { get; set; }
        
        [DataMember(Name = "replay")] 
        public ReplayDto Replay { get; set; }
        
        [DataMember(Name = "availableLimitGames")]
        public int AvailableLimitGames { get; set; }
        
        /// <summary>
        /// These two keys start with a capital letter, unlike the rest, and must match the payload
        /// exactly.
        /// </summary>
        [DataMember(Name = "LimitGames")]
        public int LimitGames { get; set; }
        
        [DataMember(Name = "LimitGamesPerDay")]
        public int LimitGamesPerDay { get; set; }
        
        /// <summary>
        /// Derived each read; it is not part of the payload.
        /// </summary>
        public bool IsVip => PlayerType == TournamentPlayerType.Vip;

        /// <summary>
        /// True only when both sale dates are set, now is strictly after the start and strictly
        /// before the end, and sale fees exist. With a start an hour ago, an end in an hour and one
        /// sale fee it is true; a missing end date or an empty fee list gives false.
        /// </summary>
        public bool IsSaleAvailable 
        {
            get
            {
                if(SaleStartDate.HasValue && SaleStartDate.Value < System.DateTime.UtcNow)
                {
                    if(SaleEndDate.HasValue && SaleEndDate.Value > System.DateTime.UtcNow)
                    {
                        return !SaleEntryFees.IsNullOrEmpty();
                    }
                }

                return false;
            }
        }
    }
}
