/*
 * Carries the settings for opening the leaderboard view: winners data, tournament-kind flags,
 * trophy royale results, booster end time and points, replay data, and flags that enable each
 * action. Plain public fields with no logic.
 */
using System;
using System.Threading;
using JetBrains.Annotations;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.TrophyRoyale.Communication;

namespace IxbeLor.Leaderboard.Views
{
    public class LeaderboardViewIntent
    {
        public LeaderboardWinnersResponse.CommonData Data;
        public bool InitAsCompleted;
        public bool ClaimReward;
        public bool IsUnlimitedTournament;
        public bool IsAdTournament;
        public bool IsTokenTournament;
        /// <summary>
        /// Marked CanBeNull, so readers must check it before use.
        /// </summary>
        [CanBeNull]
        public TournamentTemplate TournamentTemplate;
        /// <summary>
        /// May be null, like TournamentTemplate.
        /// </summary>
        [CanBeNull]
        public PlayAgainData PlayAgainData;
        public CancellationToken CancellationToken;
        public TrophyRoyaleResultsResponse.CommonData TRResultsData;
        public DateTime TRBoosterEndAt;
        public int TRPoints;
        public bool StartedWhileBooster;
        public ReplayDto ReplayData;
        public bool EnableReplay;
        public bool EnableContinue;
        public bool EnableCollect;
        public bool EnablePlayAgain;
        public bool EnableClose;
    }
}
