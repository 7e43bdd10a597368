/*
 * Runs the home-screen results tab. It loads the user's tournament results from
 * TournamentsManager, sorts them on a worker thread into current and completed lists, and hands
 * them to ResultsView as a two-section intent. The two lists stay in fields so that view
 * callbacks, which report an element index and a section title, can be mapped back to a model
 * through GetModel. Collect, collect-all, leaderboard and pull-to-reload actions, plus the static
 * update hook, can each lead to the tab content being rebuilt, either directly or through
 * callbacks handed to popups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.HomeScreen.Results.Views;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.RateUs.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.HomeScreen.Results.Controllers
{
    public class ResultsController : HomeScreenTabViewController<ResultsView, ResultsViewIntent>
    {
        /// <summary>
        /// The section titles also serve as lookup keys. The view reports clicks by title and
        /// GetModel switches on these same constants, so changing one changes both the display and
        /// the lookup.
        /// </summary>
        private const string CurrentSectionName = "Current Tournaments";
        private const string CompletedSectionName = "Completed Tournaments";
        /// <summary>
        /// These lists are filled by CreateTabContent. The indexes that the view reports refer to
        /// them, so they should be replaced only together with the intent being shown.
        /// </summary>
        protected List<ResultElementViewModel> CurrentSectionModels;
        protected List<ResultElementViewModel> CompletedSectionModels;
        private bool _previousVisibilityState;
        
        /// <summary>
        /// Any code can invoke this static hook to refresh a subscribed results tab. Because it is
        /// static, it keeps the controller referenced until UnsubscribeFromEvents runs.
        /// </summary>
        public static Action OnUpdateResultsPageRequested;
        /// <summary>
        /// Starts completed so that the first pull-to-reload is accepted.
        /// </summary>
        private Task _tabUpdateTask = Task.CompletedTask;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.LeaderboardButtonClicked += OnLeaderboardButtonClicked;
            View.CollectButtonClicked += OnCollectButtonClicked;
            View.CollectAllButtonClicked += OnCollectAllClicked;
            View.ReloadRequested += OnReloadRequested;
            OnUpdateResultsPageRequested += UpdateResultsPageRequested;
            View.ResetScrollPosition();
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.LeaderboardButtonClicked -= OnLeaderboardButtonClicked;
            View.CollectButtonClicked -= OnCollectButtonClicked;
            View.CollectAllButtonClicked -= OnCollectAllClicked;
            View.ReloadRequested -= OnReloadRequested;
            OnUpdateResultsPageRequested -= UpdateResultsPageRequested;
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            View.StopScroll();
        }

        /// <summary>
        /// The sorted lists are stored before the intent is built, so GetModel resolves indexes
        /// against the same lists the view shows. Collect-all is enabled when any current result
        /// still needs its reward claimed.
        /// </summary>
        protected async Task<ResultsViewIntent> CreateTabContent(UserResultsResponse resultsResponse)
        {
            (CurrentSectionModels, CompletedSectionModels) = await FetchTournamentResultDataAsync(resultsResponse);

            return new ResultsViewIntent
            {
                EnableCollectButton = CurrentSectionModels.Any(sm => sm.NeedToClaimReward),
                Sections = new List<(string, List<ResultElementViewModel>)>
                {
                    (CurrentSectionName, CurrentSectionModels),
                    (CompletedSectionName, CompletedSectionModels)
                }
            };
        }

        protected override async Task<ResultsViewIntent> LoadTabContent(bool isStartupFlow)
        {
            var response = await LazySingleton<TournamentsManager>.Instance.GetTournamentsResultsAsync();
            
            // An internal error or missing data both abort the load with a LoadTabException tagged
            // "results". Response is read only once InternalError is null.
            if (response.InternalError != null)
            {
                throw new LoadTabException(response.InternalError.Value, "results");
            }
            
            if (response.Response.Data == null)
            {
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(), "results");
            }

            return await CreateTabContent(response.Response);
        }

        protected virtual async Task<(List<ResultElementViewModel> currentResults, List<ResultElementViewModel> completedResults)> FetchTournamentResultDataAsync(UserResultsResponse resultsResponse)
        {
            // The sorting runs on the thread pool through Task.Run, not on the Unity main thread.
            return await Task.Run(() => LazySingleton<TournamentsManager>.Instance.SortTournamentResultData(resultsResponse));
        }

        private void UpdateResultsPageRequested()
        {
            UpdateTabContent().FireAndForget(nameof(UpdateResultsPageRequested));
        }

        private async void OnCollectAllClicked()
        {
            // Claim data comes from the current section only. The popup's bool result is awaited
            // but not used, and the refresh is not awaited, so the wallet update and the rate-us
            // prompt follow straight away.
            var collectElementModels = LazySingleton<TournamentsManager>.Instance.BuildDataForClaim(CurrentSectionModels);

            MonoSingleton<Analytics>.Instance.LogEvent(action: "clicked", @object: "collect_all", screen: "results", value1: $"{collectElementModels.Count}"); 
                    
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<CollectPrizePopupController, bool>(new CollectPrizePopupIntent()
            {
                TournamentsToClaim = collectElementModels,
            });
            
            UpdateTabContent().FireAndForget();

            await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "results");

            await LazySingleton<RateUsManager>.Instance.TryToShowRateUsPopup();
        }

        private async void OnCollectButtonClicked(int elementIndex, string sectionTitle)
        {
            try
            {
                // The loading HUD covers only the claim request. The wallet update, rate-us prompt
                // and refresh run only when the claim succeeds.
                LazySingleton<LoadingHUDManager>.Instance.Show();
                var model = GetModel(elementIndex, sectionTitle);
                bool isClaimed = await LazySingleton<TournamentsManager>.Instance.ClaimRewardForTournament(model.TournamentId, "results");
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                if (isClaimed)
                {
                    await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "results");
                    await LazySingleton<RateUsManager>.Instance.TryToShowRateUsPopup();
                    await UpdateTabContent();
                }
            }
            catch (Exception e)
            {
                // The HUD is hidden on failure too before the exception is logged and rethrown.
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError($"Exception while claiming rewards on results screen : {e.Message}");
                throw;
            }
        }

        protected virtual void OnLeaderboardButtonClicked(int elementIndex, string sectionTitle)
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();

            var model = GetModel(elementIndex, sectionTitle);
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // The popup gets two ways to update this tab: OnCollect rebuilds the tab content,
            // while RefreshResultsScrollElements reloads the results and rebuilds the view in
            // place.
            PopupNavManager.Instance.ShowPopup<LeaderboardPopupController>(new LeaderboardPopupIntent()
            {
                IsPostTournament = false,
                TournamentId = model.TournamentId,
                ClaimReward = model.NeedToClaimReward,
                CurrentPlayerAmount = model.CurrentPlayersAmount,
                OnCollect = () => UpdateTabContent().FireAndForget(),
                RefreshResultsScrollElements = RefreshElements
            });
        }
        
        private async void OnReloadRequested()
        {
            try
            {
                // A pull is ignored while an earlier pull-triggered update is still running.
                if (!_tabUpdateTask.IsCompleted) return;
                View.SetScrollReloadAnimationState(true);
                _tabUpdateTask = UpdateTabContent();
                await _tabUpdateTask;
                View.SetScrollReloadAnimationState(false);
            }
            catch (Exception exception)
            {
                Debug.LogError($"Results tab scroll reload request failed : {exception.Message}");
            }
        }

        /// <summary>
        /// Returns null for any title other than the two section constants. The index is not
        /// range-checked, so it must come from the lists set by the latest CreateTabContent.
        /// </summary>
        protected virtual ResultElementViewModel GetModel(int elementIndex, string sectionTitle)
        {
            switch (sectionTitle)
            {
                case CurrentSectionName:
                    return CurrentSectionModels[elementIndex];
                case CompletedSectionName:
                    return CompletedSectionModels[elementIndex];
            }

            return null;
        }

        protected virtual async Task RefreshElements()
        {
            var response = await LazySingleton<TournamentsManager>.Instance.GetTournamentsResultsAsync();
            // Unlike LoadTabContent, a failure here returns silently and leaves the current view
            // as it is.
            if (response.InternalError != null || response.Response.Data == null) return;
            var intent = await CreateTabContent(response.Response);
            View.SetIntent(intent);
            // ResetState has to run before Initialize, because it clears the header indexes that
            // Initialize appends to.
            View.ResetState();
            View.Initialize();
        }
    }
}
