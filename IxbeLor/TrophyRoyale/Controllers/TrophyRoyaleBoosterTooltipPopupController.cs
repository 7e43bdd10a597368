/*
 * Popup controller for the booster tooltip. Show copies the timer end date and icon position from
 * the controller intent into a view intent and shows the view. A close click awaits the close and
 * then completes with true. Subscribe and unsubscribe are paired, so the handler is attached only
 * while the view is bound.
 */
using System;
using JetBrains.Annotations;
using IxbeLor.Core.Navigation;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Data;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.TrophyRoyale.Views;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.TrophyRoyale.Controllers
{
    public class TrophyRoyaleBoosterTooltipControllerIntent
    {
        public DateTime TimerEndDate;
        /// <summary>
        /// Despite the name, this holds a position vector rather than a Transform.
        /// </summary>
        public Vector3 BoosterIconTransform;
    }
    
    public class TrophyRoyaleBoosterTooltipPopupController : NavViewControllerWithResult<
        TrophyRoyaleBoosterTooltipPopupView,
        TrophyRoyaleBoosterTooltipControllerIntent,
        TrophyRoyaleBoosterTooltipViewIntent,
        bool>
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
            var viewIntent = new TrophyRoyaleBoosterTooltipViewIntent
            {
                TimerEndDate = Intent.TimerEndDate,
                BoosterIconTransform = Intent.BoosterIconTransform
            };
            ShowView(viewIntent);
        }
            
        /// <summary>
        /// Complete runs only after CloseAsync finishes, so the caller's awaited result arrives
        /// once the popup is gone.
        /// </summary>
        private async void OnCloseClicked()
        {
            await CloseAsync();
            Complete(true);
        }
    }
}
