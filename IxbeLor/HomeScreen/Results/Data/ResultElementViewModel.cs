/*
 * Holds one tournament's display data, read from ExtendedTournamentData at construction;
 * afterwards only the current participant count can change.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.HomeScreen.Results.Data
{
    public class ResultElementViewModel
    {
        public string TournamentId { get; }
        public string Name { get; }
        public int PlayersAmount { get; }
        public int CurrentPlayersAmount { get; private set; }
        public bool NeedToClaimReward { get; }
        public int UserRank { get; }
        public int UserTiedRank { get; }
        public DateTime? FinishedAt { get; }
        public List<Reward> Rewards { get; }
        public string BackgroundImage { get; }

        public ResultElementViewModel(ExtendedTournamentData tournamentData)
        {
            TournamentId = tournamentData.TournamentId;
            Name = tournamentData.Settings.Name;
            PlayersAmount = tournamentData.Settings.NumberOfParticipants;
            // A missing participant count becomes 0.
            CurrentPlayersAmount = tournamentData.CurrentNumberOfParticipants.GetValueOrDefault();
            NeedToClaimReward = tournamentData.NeedToClaimRewards;
            UserRank = tournamentData.UserRank;
            UserTiedRank = tournamentData.UserTiedRank;
            FinishedAt = tournamentData.FinishedAt;
            // Shares the settings' list instance, so changes made through either one show in both.
            Rewards = tournamentData.Settings.Rewards;
            BackgroundImage = tournamentData.Settings.ResultIconAsset;
        }

        /// <summary>
        /// Recomputed from DateTime.UtcNow on each read, and null while FinishedAt is null; for
        /// example, finishing 90 minutes ago gives 01:30:00. The subtraction ignores DateTime.Kind,
        /// so the result is correct only if FinishedAt holds UTC.
        /// </summary>
        public TimeSpan? GetTimeSinceFinish =>
            FinishedAt.HasValue ? DateTime.UtcNow - FinishedAt.Value : (TimeSpan?)null;

        public void SetCurrentPlayersAmount(int currentPlayerAmount)
        {
            CurrentPlayersAmount = currentPlayerAmount;
        }
    }
}
