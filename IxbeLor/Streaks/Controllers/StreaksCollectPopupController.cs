/*
 * Runs the popup that collects a finished streak's reward. Show records the streak id in
 * Preferences, where StreaksManager.TryToShowStreaksCollectPopup reads it back with the stored
 * reward to show this popup again. Collecting goes through several steps in order: ask the server
 * through StreaksManager, refresh the streak status, clear the stored collect request, close, and
 * update the wallet with a currency animation. Finally it reports through OnCollect whether the
 * collected streak is still the active one.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.Streaks.Managers;
using IxbeLor.Streaks.Views;
using static IxbeLor.Tournaments.Data.Reward;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using Analytics = IxbeLor.Core.Analytics.Analytics;

namespace IxbeLor.Streaks.Controllers
{
    public class StreaksCollectPopupControllerIntent
    {
        public Action<bool> OnCollect;
        public InnerReward Reward;
        public string StreakId;
    }
    
    public class StreaksCollectPopupController: NavViewControllerWithResult<StreaksCollectPopupView, StreaksCollectPopupControllerIntent, StreaksCollectPopupViewIntent, bool>
    {
        /// <summary>
        /// Blocks repeat taps while a collect request is in flight; it is reset on each Show, on a
        /// server error and after success.
        /// </summary>
        private bool _canCollect = true;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CollectClicked += OnCollectClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CollectClicked -= OnCollectClicked;
        }

        public override void Show(object intent)
        {
            _canCollect = true;
            
            SetControllerIntent(intent);

            LazySingleton<Preferences>.Instance.UncollectedStreakId = Intent.StreakId;
            ShowView(new StreaksCollectPopupViewIntent{Reward = Intent.Reward});
        }

        private async void OnCollectClicked()
        {
            if (!_canCollect) return;
            
            _canCollect = false;
            
            try
            {
                var response = await LazySingleton<StreaksManager>.Instance.CollectStreakBonus(Intent.StreakId);

                if (response.InternalError != null)
                {
                    _canCollect = true;
                    // The error handler gets this method as its retry, which passes the guard
                    // again because the flag was just reset.
                    ErrorHandler.HandleError(response.InternalError.Value, retryAction: OnCollectClicked);
                    
                    return;
                }

                // Cleared before the refresh because GetActiveStreaksData sets StreakId only when
                // the server returns a streak; if it returns none or fails, the id stays null and
                // isStreakActive below comes out false.
                LazySingleton<StreaksManager>.Instance.StreakId = null;
                
                await LazySingleton<StreaksManager>.Instance.UpdateStreaksStatus();
                
                bool isStreakActive = LazySingleton<StreaksManager>.Instance.StreakId != null && Intent.StreakId == LazySingleton<StreaksManager>.Instance.StreakId;
                
                // With these cleared, a later TryToShowStreaksCollectPopup no longer shows this
                // popup.
                LazySingleton<Preferences>.Instance.StreaksCollectPopupRequested = false;
                LazySingleton<Preferences>.Instance.StreakReward = null;
                LazySingleton<Preferences>.Instance.UncollectedStreakId = null;

                MonoSingleton<Analytics>.Instance.LogEvent("collected_streaks_bonus_prize");

                Close();
                
                await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(isNeedCurrencyAnimation: true,
                    sourceForEvents: "trophy_royale_prize");
                
                Intent.OnCollect?.Invoke(isStreakActive);
                
                Complete(true);
            }
            catch (Exception exception)
            {
                Complete(false);
                Debug.LogError("Exception on streaks bonus collect : " + exception.Message);
                throw;
            }

            _canCollect = true;
        }
    }
}
