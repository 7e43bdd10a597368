/*
 * Confirmation popup for activating the trophy royale booster. It passes the intent's duration to
 * the view. When the view's activate button fires, it asks TrophyRoyaleManager to activate the
 * booster, then closes and completes with true on success or false on any exception.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.TrophyRoyale.Views;
using UnityEngine;
using TrophyRoyaleManager = IxbeLor.TrophyRoyale.Managers.TrophyRoyaleManager;

namespace IxbeLor.TrophyRoyale.Controllers
{
    public class TrophyRoyaleBoosterPopupControllerIntent
    {
        public int Duration;
    }
    
    public class TrophyRoyaleBoosterPopupController : NavViewControllerWithResult<TrophyRoyaleBoosterPopupView, TrophyRoyaleBoosterPopupControllerIntent, TrophyRoyaleBoosterPopupViewIntent, bool>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ActivateClicked += OnActivateClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ActivateClicked -= OnActivateClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            ShowView(new TrophyRoyaleBoosterPopupViewIntent()
            {
                Duration = Intent.Duration
            });
        }

        /// <summary>
        /// Input is blocked for the whole activation call. Both paths turn the blocker off and
        /// await CloseAsync before Complete, so the caller gets the result only after the popup has
        /// closed.
        /// </summary>
        private async void OnActivateClicked()
        {
            try
            {
                View.SetInputBlockerState(true);

                await LazySingleton<TrophyRoyaleManager>.Instance.ActivateTrophyRoyaleBooster();
                
                View.SetInputBlockerState(false);
                await CloseAsync();
                Complete(true);
            }
            catch (Exception e)
            {
                Debug.LogError("Error during activating trophy royale booster " + e.Message);
                View.SetInputBlockerState(false);
                await CloseAsync();
                Complete(false);
            }
        }
    }
}
