/*
 * Plays the animation of won battle pass points flying to their target, then closes itself. Points
 * and the apply step controller pass through to the view. The first point reaching its target
 * triggers the intent's optional callback. The result is true once the view unloads after a normal
 * run, or false if the animation throws; in that case the pop-up is not closed here.
 */
using System;
using System.Threading;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.VIP.Views;
using UnityEngine;

namespace IxbeLor.VIP.Controllers
{
    public class VipBattlePassWinPointsAnimationControllerIntent
    {
        public int Points;
        /// <summary>
        /// Optional; skipped when null.
        /// </summary>
        public Action FirstPointReachedTargetAction;
        public ApplyStepController ApplyStepController;
    }

    public class VipBattlePassPointsAnimationController : 
        NavViewControllerWithResult<VipBattlePassPointsAnimationView, VipBattlePassWinPointsAnimationControllerIntent, VipBattlePassWinPointsAnimationViewIntent, bool>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.FirstPointReachedTarget += OnFirstPointReachedTarget;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.FirstPointReachedTarget -= OnFirstPointReachedTarget;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            ShowView(new VipBattlePassWinPointsAnimationViewIntent
            {
                Points = Intent.Points,                
                ApplyStepController = Intent.ApplyStepController
            });
        }

        protected override async void OnViewLoadFinished()
        {
            try
            {
                base.OnViewLoadFinished();
                // The animation cannot be cancelled from here, and the collected event is logged
                // only after it finishes.
                await View.ShowWinPointsAnimation(CancellationToken.None);
                Analytics.Instance.LogEvent("collected", "vip_battle_pass_keys", "home", null);
                Close();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.Message);
                Complete(false);
            }
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            Complete(true);
        }

        private void OnFirstPointReachedTarget()
        {
            Intent.FirstPointReachedTargetAction?.Invoke();
        }
    }
}
