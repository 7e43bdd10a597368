/*
 * Controller for the win-points animation. Show passes the point count to the view; once the view
 * loads, it plays the animation, then closes. Completion is true when the view unloads after a
 * normal close, or false if the animation throws. The view's first-point event is forwarded to the
 * callback given in the intent.
 */
using System;
using JetBrains.Annotations;
using IxbeLor.Core.Navigation;
using IxbeLor.TrophyRoyale.Views;
using UnityEngine;

namespace IxbeLor.TrophyRoyale.Controllers
{
    public class TrophyRoyaleWinPointsAnimationControllerIntent
    {
        public int Points;
        /// <summary>
        /// Optional callback run when the view reports that its first point reached the target.
        /// </summary>
        public Action FirstPointReachedTargetAction;
    }
    
    public class TrophyRoyaleWinPointsAnimationController : NavViewControllerWithResult<
        TrophyRoyaleWinPointsAnimationView,
        TrophyRoyaleWinPointsAnimationControllerIntent,
        TrophyRoyaleWinPointsAnimationViewIntent,
        bool>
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
            var viewIntent = new TrophyRoyaleWinPointsAnimationViewIntent
            {
                Points = Intent.Points
            };
            ShowView(viewIntent);
        }

        protected override async void OnViewLoadFinished()
        {
            try
            {
                base.OnViewLoadFinished();
                // CancellationToken.None is passed, so nothing cancels the animation from this
                // controller.
                await View.ShowWinPointsAnimation(System.Threading.CancellationToken.None);
                Close();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                // On failure Close is skipped and the result is false.
                Complete(false);
                
            }
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // Normal completion comes from unload, so the true result arrives only after the view
            // is gone.
            Complete(true);
        }

        private void OnFirstPointReachedTarget()
        {
            // A null callback is allowed and is skipped.
            Intent.FirstPointReachedTargetAction?.Invoke();
        }
    }
}
