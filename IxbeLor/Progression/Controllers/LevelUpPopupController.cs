/*
 * Drives the level-up popup. Show turns the caller's intent into a view intent, and the stars
 * animation plays once the view has loaded. A collect click posts the reward claim; on success it
 * logs an analytics event, closes the popup, refreshes the wallet and completes with true. A
 * thrown exception completes with false. The _canCollect flag ignores repeated clicks while a
 * claim is in flight.
 */
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Managers;
using IxbeLor.Progression.Views;
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.Progression.Controllers
{
    /// <summary>
    /// Built by ProgressionManager.CheckProgressionRewards. A null amount means no reward of that
    /// kind was summed, and the view then hides that row.
    /// </summary>
    public class LevelUpControllerIntent
    {
        public int Level;
        public decimal? VirtualCurrencyAmount;
        public decimal? CashAmount;
    }
    
    public class LevelUpPopupController : NavViewControllerWithResult<LevelUpPopupView, LevelUpControllerIntent, LevelUpViewIntent,
        bool>
    {
        /// <summary>
        /// Guards against double claims. It is cleared when a claim starts, set again when the
        /// server reports an error so the retry can run, and reset on every Show.
        /// </summary>
        private bool _canCollect = true;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CollectButtonClicked += OnCollectButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CollectButtonClicked -= OnCollectButtonClicked;
        }

        public override void Show(object intent)
        {
            // Reset because the same controller can be shown again after an earlier claim left the
            // flag false.
            _canCollect = true;

            SetControllerIntent(intent);
            ShowView(new LevelUpViewIntent
            {
                Level = Intent.Level,
                VirtualCurrencyAmount = Intent.VirtualCurrencyAmount,
                CashAmount = Intent.CashAmount
            });
        }
        
        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();
        
            View.ShowStarsAnimation();
        }

        private void OnCollectButtonClicked()
        {
            CollectRewards();
        }

        /// <summary>
        /// This is async void so a click handler can start it, and it is also passed to
        /// ErrorHandler as the retry callback. No caller can observe its exceptions, which is why
        /// they are caught and logged here.
        /// </summary>
        private async void CollectRewards()
        {
            if (!_canCollect)
            {
                return;
            }

            _canCollect = false;

            try
            {
                var respMessage = await ProgressionManager.Instance.PostProgressionRewards();

                if (respMessage.InternalError != null)
                {
                    // The guard is reopened before CollectRewards is handed to the error handler
                    // as the retry; otherwise the retry would return at once.
                    _canCollect = true;
                    ErrorHandler.HandleError(respMessage.InternalError.Value, CollectRewards, null, "level_up");
                    return;
                }
                
                IxbeLor.Core.Analytics.Analytics.Instance.LogEvent(
                    "collected",
                    "level_prize",
                    "home",
                    null,
                    null,
                    "credit",
                    null,
                    null,
                    null,
                    $"{Intent.VirtualCurrencyAmount}",
                    null,
                    $"{Intent.Level}",
                    null);
                
                // The popup closes before the wallet refresh is awaited, so the result completes
                // only after the wallet update has finished.
                Close();
                
                await UserWalletManager.Instance.UpdateUserWallet(true, "home");
                
                Complete(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.Message);
                
                Complete(false);
            }
        }
    }
}
