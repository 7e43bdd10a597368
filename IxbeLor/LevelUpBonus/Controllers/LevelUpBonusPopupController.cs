/*
 * Runs the level-up bonus popup. Show stores the intent, reports this popup's floating status to
 * the app-launch popup ordering manager, logs a "viewed" event and passes the view a view intent
 * copied field by field from the controller intent. Once the view has loaded, screen input is
 * blocked while the view animates progress. The main button either claims the reward or just
 * closes, and the close button closes. A one-shot flag, re-armed by each Show, lets only the first
 * click be handled, and each path that does not throw ends with CloseAsync followed by Complete,
 * which gets true only after a successful claim.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.LevelUpBonus.Views;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.LevelUpBonus.Controllers
{
    public class LevelUpBonusPopupController :
        NavViewControllerWithResult<LevelUpBonusPopupView, LevelUpBonusPopupControllerIntent, LevelUpBonusViewIntent, bool>,
        IAppLaunchFloatingStatusUpdateTrigger

    {
        /// <summary>
        /// Set true in Show and cleared by the first handled click on either button. Later taps,
        /// such as a close tap while a claim is awaiting the server, are ignored until the next
        /// Show.
        /// </summary>
        private bool _buttonClickLifeCycleAvailable = false;
        /// <summary>
        /// Popup type that NotifyAppLaunchFloatingStatusChanged reports to the ordering manager.
        /// </summary>
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.LevelUpBonusMetagame;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseClicked += OnCloseClicked;
            View.MainButtonClicked += OnMainButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseClicked -= OnCloseClicked;
            View.MainButtonClicked -= OnMainButtonClicked;
        }

        /// <summary>
        /// This is async void, so the input blocker is turned off on both the success and the
        /// failure path, or a failed animation would leave the screen blocked. The exception is
        /// logged and then rethrown.
        /// </summary>
        protected override async void OnViewLoadFinished()
        {
            try
            {
                base.OnViewLoadFinished();

                ScreenInputBlocker.Instance.SetActive(true);
                await View.AnimateProgress();
                ScreenInputBlocker.Instance.SetActive(false);
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception while animating Level Up Bonus : {e.Message}");
                ScreenInputBlocker.Instance.SetActive(false);
                throw;
            }
        }

        public override void Show(object intent)
        {
            // Re-armed before anything else, so a popup instance that is shown again accepts
            // clicks again.
            _buttonClickLifeCycleAvailable = true;
            // Must run first, because Intent is read by the notify call, by the analytics event
            // and by the view intent below.
            SetControllerIntent(intent);
            NotifyAppLaunchFloatingStatusChanged(Intent.LevelUpId);

            SendLifecycleAnalyticEvent("viewed");
            
            var viewIntent = new LevelUpBonusViewIntent()
            {
                Rewards = Intent.Rewards,
                EndDate = Intent.EndDate,
                IsReadyToCollect = Intent.IsReadyToCollect,
                InitAsCompleted = Intent.InitAsCompleted,
                ProgressViewModels = Intent.ProgressViewModels,
                PrevProgressNodeIndex = Intent.PrevProgressNodeIndex,
                CurrentProgressNodeIndex = Intent.CurrentProgressNodeIndex
            };
            ShowView(viewIntent);
        }

        /// <summary>
        /// Claims the rewards and reports success or failure through Complete. Both failure checks
        /// handle the error, close and complete with false. On success the popup closes first, then
        /// the bonus status and the wallet are refreshed, so the "collected" event reads wallet
        /// amounts after the update.
        /// </summary>
        private async Task CollectReward()
        {
            var response = await LevelUpBonusManager.Instance.ClaimLevelUpBonusRewards();
            if (response.InternalError != null)
            {
                ErrorHandler.HandleError(response.InternalError.Value);
                await CloseAsync();
                Complete(false);
                return;
            }

            if (response.Response.Data == null)
            {
                // A response with no data is reported through the same error handler, using the
                // humanized internal error built from -1.
                ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1));
                await CloseAsync();
                Complete(false);
                return;
            }

            var userOnboardingStatus = UserOnboardingManager.Instance.UserOnboardingStatus;
            // The enum is compared by its underlying value, so any onboarding status up to and
            // including LevelUpUnlocked logs the first-bonus event name instead of the regular
            // prize event.
            Analytics.Instance.LogEvent(userOnboardingStatus <= UserOnboardingStatus.LevelUpUnlocked 
                ? "completed_first_level_up_bonus" : "collected_level_up_bonus_prize");

            await CloseAsync();
            await LevelUpBonusManager.Instance.UpdateLevelUpBonusStatus(response.Response.Data);
            await UserWalletManager.Instance.UpdateUserWallet(true, "level_up_bonus");
            // The level comes from Rewards[CurrentProgressNodeIndex - 1], so this needs a current
            // index of at least 1; for example, a current index of 3 reports Rewards[2].Level.
            Analytics.Instance.LogEvent("collected", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "level_up_bonus", 
                $"{Intent.Rewards[Intent.CurrentProgressNodeIndex - 1].Level}", "credit",
                null, null, $"{UserWalletManager.Instance.GetCashUpdateData().Amount}",
                $"{UserWalletManager.Instance.GetVirtualUpdateData().Amount}", null, null, null);
            Complete(true);
        }

        private async void OnMainButtonClicked()
        {
            try
            {
                // Exceptions from the claim are caught and logged below, so a failed claim leaves
                // the popup open without calling Complete.
                if (!_buttonClickLifeCycleAvailable) return;
                _buttonClickLifeCycleAvailable = false;
                if (Intent.IsReadyToCollect)
                {
                    await CollectReward();
                }
                else
                {
                    // When nothing is ready to collect, the main button (labelled "Continue" by
                    // the view) behaves like the close button.
                    SendLifecycleAnalyticEvent("closed");
                    await CloseAsync();
                    Complete(false);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private async void OnCloseClicked()
        {
            if (!_buttonClickLifeCycleAvailable) return;
            _buttonClickLifeCycleAvailable = false;
            SendLifecycleAnalyticEvent("closed");
            await CloseAsync();
            Complete(false);
        }
        
        /// <summary>
        /// The index is clamped to the last reward; with 5 rewards and a current index of 5, reward
        /// 4 is logged. The reward amount goes into the cash, bonus cash or virtual currency column
        /// according to its RewardType, and the other two columns get 0.
        /// </summary>
        private void SendLifecycleAnalyticEvent(string action)
        {
            var rewardIndex = Intent.CurrentProgressNodeIndex;
            if (rewardIndex > Intent.Rewards.Count - 1)
                rewardIndex = Intent.Rewards.Count - 1;
            Analytics.Instance.LogEvent(action, "pop_up", Intent.IsStartupFlow ? "landing" : "home", "level_up_bonus", 
                $"{Intent.Rewards[rewardIndex].Level}", null, null, 
                $"{(Intent.Rewards[rewardIndex].Reward.RewardType == RewardType.Cash ? Intent.Rewards[rewardIndex].Reward.Amount : 0)}", 
                $"{(Intent.Rewards[rewardIndex].Reward.RewardType == RewardType.BonusCash ? Intent.Rewards[rewardIndex].Reward.Amount : 0)}",
                $"{(Intent.Rewards[rewardIndex].Reward.RewardType == RewardType.VirtualCurrency ? Intent.Rewards[rewardIndex].Reward.Amount : 0)}", 
                null, null, null);
        }
        
        /// <summary>
        /// Interface member that forwards this popup's type and the given id to the ordering
        /// manager.
        /// </summary>
        public void NotifyAppLaunchFloatingStatusChanged(string id) => 
            AppLaunchPopupOrderingManager.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
    }
}
