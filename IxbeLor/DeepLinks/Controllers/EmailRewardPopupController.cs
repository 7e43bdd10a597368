/*
 * Closes the popup when the view reports a collect click, then asks the email reward manager to
 * claim the reward whose id is in the intent. It completes with whether the claim succeeded. The
 * intent's reward type and amount are used only by the view for display.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.DeepLinks.Managers;
using IxbeLor.DeepLinks.Views;
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.DeepLinks.Controllers
{
    public class EmailRewardPopupControllerIntent
    {
        public string RewardId;
        public (RewardType RewardType, decimal Amount) Reward;
    }

    public class EmailRewardPopupController : NavViewControllerWithResult<EmailRewardPopupView, EmailRewardPopupControllerIntent, bool>
    {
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

        private async void OnCollectClicked()
        {
            var result = false;
            try
            {
                // The popup closes before the claim runs, so a failure can't be shown here; it is
                // logged and reported as a false result.
                await CloseAsync();
                result = await LazySingleton<EmailRewardManager>.Instance.ClaimReward(Intent.RewardId);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            finally
            {
                // Runs on every path, so the awaiting caller always gets a result: false if
                // closing or claiming threw.
                Complete(result);
            }
        }
    }
}
