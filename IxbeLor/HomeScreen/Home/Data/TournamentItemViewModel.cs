/*
 * Builds a home-screen tournament item from a tournament template, the player's unlock state and
 * the callbacks for user actions. Most values are copied once in the constructor. The unlock
 * flags, the game limit and the booster end date stay as writable fields, so later code can change
 * them. Entry fees come from the replay while a replay is in progress and from the template
 * otherwise, sorted by currency type. RefreshEntryFees re-reads them, and IsEqualSaleFees compares
 * a fee list with the sale fees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.Data
{
    public class TournamentItemViewModel
    {
        public readonly string TournamentTemplateId;
        public readonly bool IsBlocked;
        /// <summary>
        /// These two flags are writable, unlike the readonly fields around them, so later code can
        /// change them after the item is built.
        /// </summary>
        public bool PendingUnblock;
        public bool PendingVipUnblock;
        public readonly int LevelToUnlock;
        public readonly decimal PrizePoolAmount;
        public readonly RewardType PrizePoolRewardType;
        public readonly string TournamentName;
        public readonly int PlayersAmount;
        public readonly Action<string> OnPlayClicked;
        public readonly Action<string> OnReplayInfoClicked;
        public readonly Action<string> OnTournamentItemClicked;
        public readonly Action<string> OnPendingUnblocked;
        public readonly Action<string> OnPendingVipUnlocked;
        public readonly Func<DateTime, Vector3, Task> OnTrBoosterClicked;
        public readonly string PrizeBackgroundImageURL;
        public readonly string SpecialHeaderImageURL;
        public readonly bool DisplayTimer;
        public readonly DateTime EndDate;
        public readonly bool IsVip;
        public readonly ReplayDto Replay;
        public List<UserWalletDto> EntryFees { get; private set; }
        public List<UserWalletDto> SaleEntryFees { get; private set; }
        public int AvailableLimitGames;
        public DateTime TRBoosterEndDate;

        public bool IsSaleAvailable { get; private set; }

        public TournamentItemViewModel(TournamentTemplate tournamentTemplate, bool isBlocked, bool pendingUnblock,
            bool pendingVipUnblock, int levelToUnlock, decimal prizePoolAmount, RewardType prizePoolRewardType,
            bool isVip, DateTime trBoosterEndDate, Action<string> onPlayClicked, Action<string> onTournamentItemClicked,
            Action<string> onReplayInfoClicked, Action<string> onPendingUnblocked, Action<string> onVipUnblocked,
            Func<DateTime, Vector3, Task> onTrBoosterClicked)
        {
            TournamentTemplateId = tournamentTemplate.TemplateId;
            PendingUnblock = pendingUnblock;
            IsBlocked = isBlocked;
            LevelToUnlock = levelToUnlock;
            PrizePoolAmount = prizePoolAmount;
            PrizePoolRewardType = prizePoolRewardType;
            TournamentName = tournamentTemplate.Name;
            PlayersAmount = tournamentTemplate.NumberOfParticipants;
            EntryFees = GetOrderedFees(tournamentTemplate);
            PrizeBackgroundImageURL = tournamentTemplate.HomeIconAsset;
            SpecialHeaderImageURL = tournamentTemplate.SpecialHeaderAsset;
            OnPlayClicked = onPlayClicked;
            OnReplayInfoClicked = onReplayInfoClicked;
            OnTournamentItemClicked = onTournamentItemClicked;
            OnPendingUnblocked = onPendingUnblocked;
            // The timer is shown only if the template asks for it and also has an end date.
            DisplayTimer = tournamentTemplate.DisplayTimer && tournamentTemplate.EndDate != null;
            // A missing end date becomes DateTime.MinValue. Check DisplayTimer before relying on
            // EndDate.
            EndDate = tournamentTemplate.EndDate ?? DateTime.MinValue;
            IsVip = isVip;
            OnPendingVipUnlocked = onVipUnblocked;
            PendingVipUnblock = pendingVipUnblock;
            Replay = tournamentTemplate.Replay;
            TRBoosterEndDate = trBoosterEndDate;
            OnTrBoosterClicked = onTrBoosterClicked;
            AvailableLimitGames = tournamentTemplate.AvailableLimitGames;
            IsSaleAvailable = tournamentTemplate.IsSaleAvailable;

            // Null sale fees become an empty list, so IsEqualSaleFees can search it without a null
            // check.
            SaleEntryFees = tournamentTemplate.SaleEntryFees ?? new List<UserWalletDto>();
        }

        /// <summary>
        /// The result is a new list, sorted by CurrencyType in ascending order.
        /// </summary>
        private List<UserWalletDto> GetOrderedFees(TournamentTemplate tournamentTemplate)
        {
            return GetEntryFees(tournamentTemplate)
                .OrderBy(w => w.CurrencyType)
                .ToList();
        }

        private ICollection<UserWalletDto> GetEntryFees(TournamentTemplate tournamentTemplate)
        {
            // Replay fees are used only when Replay exists and IsReplayInProgress is true. A null
            // Replay falls back to the template's fees.
            return tournamentTemplate.Replay?.IsReplayInProgress == true
                ? tournamentTemplate.Replay.EntryFees
                : tournamentTemplate.EntryFees;
        }

        /// <summary>
        /// This reads the Replay object captured at construction. If that replay is in progress,
        /// EntryFees becomes a newly sorted copy of its fees. Otherwise the current list is kept as
        /// it is and does not go back to the template's fees.
        /// </summary>
        public void RefreshEntryFees()
        {
            EntryFees = Replay?.IsReplayInProgress == true
                ? Replay.EntryFees.OrderBy(w => w.CurrencyType).ToList()
                : EntryFees;
        }

        /// <summary>
        /// This returns false only when a currency appears in both lists with different balances.
        /// Currencies missing from SaleEntryFees are ignored, and an empty entryFees list returns
        /// true. Example: entry {Coins 100} against sale {Coins 80} gives false, while against sale
        /// {Gems 5} it gives true.
        /// </summary>
        public bool IsEqualSaleFees(List<UserWalletDto> entryFees)
        {
            foreach (var entryFee in entryFees)
            {
                var possibleSaleFee = SaleEntryFees.FirstOrDefault(dto => dto.CurrencyType == entryFee.CurrencyType);
                if (possibleSaleFee != null && possibleSaleFee.Balance != entryFee.Balance)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
