/*
 * Runs a popup that asks the player whether to submit a game early, and completes with true for
 * submit or false for keep playing. Subscribing hooks the view's submit, keep-playing and
 * load-finished events, and unsubscribing unhooks the same three. Opening plays a popup sound when
 * the view starts loading and logs a viewed analytics event when shown. Once the view finishes
 * loading, the TutorialTournament status makes the view highlight its submit button for
 * onboarding.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using Managers;

namespace Features.GameplaySubmit
{
    public class GameplaySubmitPopupIntent
    {
        /// <summary>
        /// Defaults to Completed, so an intent built without setting this shows no onboarding.
        /// </summary>
        public GameplayOnboardingStatus GameplayOnboardingStatus = GameplayOnboardingStatus.Completed;
    }
    
    public class GameplaySubmitPopupController : NavViewControllerWithResult<GameplaySubmitPopupView, GameplaySubmitPopupIntent, bool>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.SubmitClicked += OnSubmitClicked;
            View.KeepPlayingClicked += KeepPlayingClicked;
            View.ViewLoadFinished += OnViewLoadFinished;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            View.SubmitClicked -= OnSubmitClicked;
            View.KeepPlayingClicked -= KeepPlayingClicked;
            View.ViewLoadFinished -= OnViewLoadFinished;
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
        }

        public override void Show(object intent)
        {
            base.Show(intent);
            
            MonoSingleton<Analytics>.Instance.LogEvent(
                "viewed", 
                "pop_up",
                "game",
                "submit_early");
        }
        
        private void OnViewLoadFinished()
        {
            if (Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.TutorialTournament)
            {
                View.ShowOnboarding();
            }
        }

        private void OnSubmitClicked()
        {
            Close();
            Complete(true);
        }
        
        private void KeepPlayingClicked()
        {
            Close();
            Complete(false);
        }
    }
}
