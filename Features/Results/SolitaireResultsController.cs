/*
 * Adds the welcome onboarding tournament to the results screen alongside the tournaments the base
 * controller fetches. When saved welcome-tournament data exists in preferences, its winners are
 * loaded through the onboarding manager. They are turned into one result entry that is appended to
 * the second returned list. A leaderboard click on an entry named Welcome opens the Solitaire
 * leaderboard popup with the WelcomeTournament ID, and other clicks go to the base handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Features.Leaderboard;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Results.Controllers;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.Tournaments.Communication;
using Managers;

namespace Features.Results
{
    public class SolitaireResultsController : ResultsController
    {
        protected override async Task<(List<ResultElementViewModel>, List<ResultElementViewModel>)> FetchTournamentResultDataAsync(UserResultsResponse resultsResponse)
        {
            var data = await base.FetchTournamentResultDataAsync(resultsResponse);

            var welcomeTournamentSavedData = LazySingleton<SolitairePreferences>.Instance.WelcomeTournamentSavedData;
            
            if (welcomeTournamentSavedData != null )
            {
                var welcomeViewModel = await GetWelcomeTournamentViewModelAsync();

                if (welcomeViewModel != null)
                {
                    data.Item2.Add(welcomeViewModel);
                }
            }
            
            return data;
        }

        private async Task<ResultElementViewModel> GetWelcomeTournamentViewModelAsync()
        {
            var welcomeTournamentWinnersContainer = await LazySingleton<SolitaireOnboardingManager>.Instance.GetWelcomeTournamentWinnersAsync();
            var localTournamentId = welcomeTournamentWinnersContainer.Response.Data.TournamentId;
            var localTournamentSettings = welcomeTournamentWinnersContainer.Response.Data.Settings;
            var rank = welcomeTournamentWinnersContainer.Response.Data.Self.Rank;
            // Prize place is set equal to rank, and the entry is marked as needing no reward
            // claim.
            var prizePlace = rank;
            var needToClaimRewards = false;
            // The finish time comes from local preferences rather than the server response.
            var finishedAtLocal = LazySingleton<SolitairePreferences>.Instance.WelcomeTournamentFinishedAt;
            // Participant count is the size of the Top list in the response, so it counts only the
            // entries returned there.
            var currentNumberOfParticipants = welcomeTournamentWinnersContainer.Response.Data.Top.Count;
            
            var extendedTournamentData = new ExtendedTournamentData(localTournamentId, localTournamentSettings, prizePlace, rank, needToClaimRewards, finishedAtLocal, currentNumberOfParticipants);
            return new ResultElementViewModel(extendedTournamentData);
        }

        protected override void OnLeaderboardButtonClicked(int elementIndex, string sectionTitle)
        {
            var model = GetModel(elementIndex, sectionTitle);
            
            // The match is by model name, so it applies to any result entry named Welcome.
            if (model.Name == "Welcome")
            {
                var popupIntent = new LeaderboardPopupIntent
                {
                    TournamentId = "WelcomeTournament"
                };
                
                PopupNavManager.Instance.ShowPopup<SolitaireLeaderboardPopupController>(popupIntent);
                return;
            }
            
            base.OnLeaderboardButtonClicked(elementIndex, sectionTitle);
        }
    }
}
