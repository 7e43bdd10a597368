/*
 * Popup controller that reveals the event results and then routes to collecting a prize or to a
 * direct claim. Show resets the collect guard and starts ShowPopup, which fetches results, works
 * out the player's rank, reward and consolation status, and shows the view. Continue closes the
 * popup and, when there is a prize, awaits the collect popup and completes with its result;
 * otherwise it claims on the server, refreshes status and completes with true. Errors go to
 * ErrorHandler with callbacks that rerun the fetch or the claim.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.TrophyRoyale.Views;
using UnityEngine;

namespace IxbeLor.TrophyRoyale.Controllers
{
    public class TrophyRoyaleRevealPopupController : TrophyRoyaleBasePopupController<
        TrophyRoyaleRevealPopupView,
        TrophyRoyaleBaseControllerIntent,
        TrophyRoyaleBaseViewIntent,
        bool>
    {
        /// <summary>
        /// Guard against repeated Continue clicks; it is cleared on the first click and set again
        /// only by the error callbacks or the next Show.
        /// </summary>
        private bool _canCollect = true;
        private int _selfRank;
        /// <summary>
        /// First reward item of the tier whose rank equals the player's rank, or null when no tier
        /// matches.
        /// </summary>
        private IxbeLor.Tournaments.Data.Reward.InnerReward _selfReward;
        /// <summary>
        /// True only when a consolation pool exists and no ranked reward matched.
        /// </summary>
        private bool _isSelfPrizeConsolation;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ContinueClicked += OnContinueClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ContinueClicked -= OnContinueClicked;
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // Cancels the controller-local token source once the view has unloaded.
            ControllerLocalCts?.Cancel();
        }

        public override void Show(object intent)
        {
            _canCollect = true;
            SetControllerIntent(intent);
            InitControllerCancellation();
            // Show returns at once; the fetch and view display continue in the background task.
            ShowPopup().FireAndForget("ShowPopup");
        }
        
        protected virtual async Task ShowPopup()
        {
            ServerResponseMessage<TrophyRoyaleResultsResponse> trophyRoyaleResult = await LazySingleton<TrophyRoyaleManager>.Instance.GetTrophyRoyaleResults();
            if (!trophyRoyaleResult.InternalError.HasValue)
            {
                if (trophyRoyaleResult.Response.Data != null)
                {
                    var self = trophyRoyaleResult.Response.Data.Self;
                    var settings = trophyRoyaleResult.Response.Data.Settings;
                    var participants = trophyRoyaleResult.Response.Data.Top;
                    // Deferred query: it is sorted lazily when the view enumerates it, by
                    // ascending Rank.
                    var orderedParticipants = participants.OrderBy(p => p.Rank);
                    _selfRank = self.Rank;
                    // For example, rank 3 with tiers for ranks 1, 2 and 3 picks the first item of
                    // tier 3, while rank 50 with no matching tier leaves null.
                    _selfReward = settings.Rewards.FirstOrDefault(r => r.Rank == _selfRank)?.Rewards?.FirstOrDefault();
                    // The comparison is false when the pool or its list is null, so without a
                    // non-empty pool the consolation flag is not set here.
                    if (settings.ConsolationPrize?.PossibleRewards?.Count > 0)
                    {
                        _isSelfPrizeConsolation = _selfReward == null;
                    }
                    var viewIntent = new TrophyRoyaleBaseViewIntent
                    {
                        Self = self,
                        Settings = settings,
                        Top = participants,
                        OrderedParticipants = orderedParticipants,
                        ConsolationReward = GetConsolationReward(settings.ConsolationPrize),
                        IsVip = Intent.IsVip,
                        CancellationToken = ControllerCt
                    };
                    // Called with an empty string just before the view is shown.
                    NotifyAppLaunchFloatingStatusChanged(string.Empty);
                    ShowView(viewIntent);
                }
                else
                {
                    // A successful response with no data completes with false and shows nothing.
                    Complete(false);
                }
            }
            else
            {
                ErrorHandler.HandleError(trophyRoyaleResult.InternalError.Value, () =>
                {
                    // The callback reruns the whole fetch, so one retry repeats the request and
                    // rebuilds the view intent.
                    ShowPopup().FireAndForget();
                }, sourceForEvents: "trophy_royale");
            }
        }
        
        private async void OnContinueClicked()
        {
            if (!_canCollect)
            {
                return;
            }
            _canCollect = false;
            Analytics.Instance.LogEvent("revealed_trophy_royale");
            // The popup closes first, so the collect popup or claim runs after the reveal is gone.
            Close();
            if (_selfReward != null || _isSelfPrizeConsolation)
            {
                // For example, rank 50 with no tier and a pool of two rewards passes a null
                // Reward, rank 50 and IsConsolationPrize true.
                var result = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<TrophyRoyaleCollectController, bool>(new TrophyRoyaleCollectControllerIntent
                {
                    Reward = _selfReward,
                    Rank = _selfRank,
                    IsConsolationPrize = _isSelfPrizeConsolation
                });
                Complete(result);
            }
            else
            {
                try
                {
                    // Reached when there is neither a ranked reward nor a consolation flag: the
                    // results are claimed directly with no collect screen.
                    var result = await LazySingleton<TrophyRoyaleManager>.Instance.ClaimTrophyRoyal();
                    if (!result.InternalError.HasValue)
                    {
                        // Status refresh runs in the background with false; completion does not
                        // wait for it.
                        LazySingleton<TrophyRoyaleManager>.Instance.UpdateTrophyRoyaleStatus(false).FireAndForget();
                        Complete(true);
                    }
                    else
                    {
                        ErrorHandler.HandleError(result.InternalError.Value, () =>
                        {
                            // The retry callback reopens the guard before calling Continue again,
                            // since the guard would otherwise return early.
                            _canCollect = true;
                            OnContinueClicked();
                        }, () => _canCollect = true, sourceForEvents: "trophy_royale");
                    }
                }
                catch (Exception e)
                {
                    // The caller gets false before the exception is logged and rethrown.
                    Complete(false);
                    Debug.LogError($"Exception on trophy royale claim with no reward : {e.Message}");
                    throw;
                }
            }
        }
    }
}
