/*
 * Shows the progression menu popup with a tooltip and a reward, and reports a boolean result once
 * it closes. Show stores the controller intent and copies its tooltip, reward amount and reward
 * type into the view intent. Closing awaits CloseAsync and then completes with true. If closing
 * throws, the error is logged and the result is false.
 */
using System;
using System.Threading.Tasks;

using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Views;
using IxbeLor.Tournaments.Data;

using UnityEngine;

namespace IxbeLor.HomeScreen.Controllers
{
    public class ProgressionMenuPopupControllerIntent
    {
        public ProgressionMenuPopupTooltip Tooltip;
        public RewardType RewardType;
        public decimal RewardAmount;
    }

    public class ProgressionMenuPopupController : NavViewControllerWithResult<ProgressionMenuPopupView, ProgressionMenuPopupControllerIntent, ProgressionMenuPopupViewIntent, bool>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseClicked -= OnCloseClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            ShowView(new ProgressionMenuPopupViewIntent
            {
                Tooltip = Intent.Tooltip,
                RewardAmount = Intent.RewardAmount,
                RewardType = Intent.RewardType
            });
        }

        private void OnCloseClicked()
        {
            // The click handler does not await the close. CloseProgressionMenuAsync catches its
            // own exceptions, so Complete is reached whether CloseAsync succeeds or throws.
            CloseProgressionMenuAsync().FireAndForget();
        }

        private async Task CloseProgressionMenuAsync()
        {
            try
            {
                await CloseAsync();

                Complete(true);
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                Complete(false);
            }
        }
    }
}
