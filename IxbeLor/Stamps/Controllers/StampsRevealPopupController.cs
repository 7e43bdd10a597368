/*
 * Drives the popup that reveals a collected stamp reward. Show resets the collect guard and builds
 * the view from the intent's reward, and the action button sends the reveal request through
 * StampsManager. On success the pending-collect preferences are cleared, a collected analytics
 * event is logged and the popup closes with result true. A server error goes to ErrorHandler with
 * this handler as the retry, and an exception completes with false.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.UI;
using IxbeLor.Managers;
using IxbeLor.Stamps.Managers;
using IxbeLor.Stamps.Views;
using IxbeLor.Tournaments.Data;
using static IxbeLor.Tournaments.Data.Reward;
using Newtonsoft.Json;
using UnityEngine;

namespace IxbeLor.Stamps.Controllers
{
    public class StampsRevealPopupController : NavViewControllerWithResult<StampsRevealView, 
        StampsRevealPopupControllerIntent, StampsRevealViewIntent, bool>
    {
        /// <summary>
        /// Blocks overlapping reveal requests while one is awaited; it is reopened when the request
        /// finishes or fails.
        /// </summary>
        private bool _canCollect = true;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ActionClicked += OnActionClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ActionClicked -= OnActionClicked;
        }

        /// <summary>
        /// The guard is reset on each show, so every showing starts able to collect. The view
        /// intent is built from Intent.Reward after base.Show(intent) runs.
        /// </summary>
        public override void Show(object intent)
        {
            _canCollect = true;
            base.Show(intent);
            ShowView(new()
            {
                Reward = Intent.Reward
            });
        }

        /// <summary>
        /// A second click during the await returns at this guard instead of sending another
        /// request.
        /// </summary>
        private async void OnActionClicked()
        {
            if (!_canCollect)
            {
                return;
            }

            _canCollect = false;

            try
            {
                var response = await LazySingleton<StampsManager>.Instance.RevealStamp(Intent.StampId);
                // On a server error the guard is reopened before ErrorHandler receives
                // OnActionClicked as its retry action, so a retry passes the guard.
                if (response.InternalError != null)
                {
                    _canCollect = true;
                    ErrorHandler.HandleError(response.InternalError.Value, OnActionClicked);
                    return;
                }
                
                // The three preferences are cleared only after a successful reveal; on error or
                // exception they keep their values.
                LazySingleton<Preferences>.Instance.StampsCollectPopupRequested = false;
                LazySingleton<Preferences>.Instance.StampReward = null;
                LazySingleton<Preferences>.Instance.UncollectedStampId = null;
                
                SendCollectedAnalyticsEvent();
                // Not awaited, so closing and completing with true carry on while the guard is
                // reopened below.
                ClosePopupAsync(true).FireAndForget();
            }
            catch (Exception e)
            {
                // Completes with false without closing the popup.
                Complete(false);
                Debug.LogError($"Exception on stamps collect : {e.Message}");
            }
            
            _canCollect = true;
        }

        /// <summary>
        /// Puts the reward amount in the slot for its type and leaves the other three at 0. For
        /// example, a Cash reward of 5 logs 5, 0, 0, 0, and a reward type with no case logs all
        /// zeros.
        /// </summary>
        private void SendCollectedAnalyticsEvent()
        {
            var cashAmount = 0M;
            var bonusCashAmount = 0M;
            var virtualCurrencyAmount = 0M;
            var xpAmount = 0M;
            var currencyType = Intent.Reward.RewardType;
            
            switch (currencyType)
            {
                case RewardType.Cash:
                    cashAmount = Intent.Reward.Amount;
                    break;
                case RewardType.VirtualCurrency:
                    virtualCurrencyAmount =  Intent.Reward.Amount;
                    break;
                case RewardType.BonusCash:
                    bonusCashAmount =  Intent.Reward.Amount;
                    break;
                case RewardType.Xp:
                    xpAmount = Intent.Reward.Amount;
                    break;
            }
            
            Core.Common.MonoSingleton<Analytics>.Instance.LogEvent(
                AnalyticsEventType.collected,
                AnalyticsItemBlockType.stamps_bonus,
                AnalyticsActionType.deposit,
                Intent.CollectedStamps.ToString(),
                Intent.DepositPackageName,
                AnalyticsCurrencyType.credit,
                null,
                $"{cashAmount}",
                $"{bonusCashAmount}",
                $"{virtualCurrencyAmount}",
                $"{xpAmount}");
        }

        /// <summary>
        /// Awaits the close before completing, so the result is set only after CloseAsync finishes.
        /// </summary>
        private async Task ClosePopupAsync(bool result)
        {
            await CloseAsync();
            Complete(result);
        }
    }

    /// <summary>
    /// The data the popup is opened with: the stamp to reveal, its reward, and the collected count
    /// and deposit package name reported to analytics.
    /// </summary>
    public class StampsRevealPopupControllerIntent
    {
        public string StampId;
        public InnerReward Reward;
        public int CollectedStamps;
        public string DepositPackageName;
    }
}
