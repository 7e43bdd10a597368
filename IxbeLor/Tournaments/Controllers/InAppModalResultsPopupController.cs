/*
 * Shows a results popup only when fetched tournament results hold a reward still to claim, and
 * turns its collect click into the full claim flow. Show fetches the results, sorts them on a pool
 * thread, keeps the sorted models and shows the view only if one of them needs claiming. Collect
 * closes this popup, opens the collect-prize popup with claim data built from those models, then
 * refreshes the results page, the wallet, the rate-us prompt and unclaimed results, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Timing;
using IxbeLor.HomeScreen.Results.Controllers;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.RateUs.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.Tournaments.Views;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.Tournaments.Controllers
{
    public class InAppModalResultsPopupController : NavViewController<InAppModalResultsPopupView, EmptyIntent>
    {
        /// <summary>
        /// Length of the countdown created on view load, which calls Close when it ends.
        /// </summary>
        private const int TimeToAutoCloseSec = 5;

        private List<ResultElementViewModel> _currentSectionModels;
        private CountDownHandler _cdh;
        /// <summary>
        /// Blocks repeated collect clicks; it is cleared two seconds after the flow finishes.
        /// </summary>
        private bool _isCollectFlowStarted;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnCollectClicked += OnCollectClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnCollectClicked -= OnCollectClicked;
            // Stops the countdown so it cannot fire Close after the view is unsubscribed.
            _cdh?.StopCountDown();
        }

        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();
            _cdh = new CountDownHandler(MonoSingleton<Core.Timing.TimeManager>.Instance.TimerRunner, TimeToAutoCloseSec, onTimeEndedAction: Close, shouldCallTimeEndedAction: false);
        }

        /// <summary>
        /// If the fetch fails, returns no data, or no model needs claiming, the base Show is never
        /// called and nothing appears.
        /// </summary>
        public override async void Show(object intent)
        {
            var response = await LazySingleton<TournamentsManager>.Instance.GetTournamentsResultsAsync();
            if (response.InternalError.HasValue || response.Response.Data == null)
            {
                return;
            }

            (List<ResultElementViewModel> sortedResultModels, _) = await Task.Run(() => LazySingleton<TournamentsManager>.Instance.SortTournamentResultData(response.Response));
            _currentSectionModels = sortedResultModels;
            if (_currentSectionModels.Any(sm => sm.NeedToClaimReward))
            {
                base.Show(intent);
            }
        }

        private async void OnCollectClicked()
        {
            if (_isCollectFlowStarted)
            {
                return;
            }

            // The countdown is stopped first so it cannot close anything while the claim popup is
            // open.
            _cdh?.StopCountDown();
            Close();

            _isCollectFlowStarted = true;
            var dataForClaim = LazySingleton<TournamentsManager>.Instance.BuildDataForClaim(_currentSectionModels);
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // Waits until the collect-prize popup completes before any refresh runs.
            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<CollectPrizePopupController, bool>(new CollectPrizePopupIntent
                { TournamentsToClaim = dataForClaim });
            ResultsController.OnUpdateResultsPageRequested?.Invoke();
            await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "results");
            await LazySingleton<RateUsManager>.Instance.TryToShowRateUsPopup();
            // Not awaited, so the delay below starts at once.
            LazySingleton<TournamentsManager>.Instance.UpdateUnclaimedTournamentsResults().FireAndForget();
            // Keeps the guard set for two more seconds, so clicks in that window are ignored.
            await Task.Delay(2000);
            _isCollectFlowStarted = false;
        }
    }
}
