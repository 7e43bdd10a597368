/*
 * Popup shown while gameplay is paused. Show copies the timer end date and the update callback
 * from the controller intent into the view intent and sends the view's timer end to its own
 * handler. Timer expiry and the resume button both invoke the matching intent callback first and
 * then close without awaiting.
 */
using IxbeLor.Core.Extensions;
using IxbeLor.PausedGameplay.Views;

namespace IxbeLor.PausedGameplay.Controllers
{
    public class PausedGameplayPopupController :
        IxbeLor.Core.Navigation.NavViewController<PausedGameplayPopupView, PausedGameplayPopupControllerIntent,
            PausedGameplayPopupViewIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnResumeClick += OnResumeClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnResumeClick -= OnResumeClicked;
        }

        public override void Show(object intent)
        {
            // Must come before any read of Intent below.
            SetControllerIntent(intent);
            var timerEndDate = Intent.TimerEndDate;
            var viewIntent = new PausedGameplayPopupViewIntent()
            {
                OnTimerEnded = OnTimerEnded,
                TimerEndDate = timerEndDate,
                OnTimerUpdated = Intent.OnTimerUpdate
            };
            ShowView(viewIntent);
        }

        private void OnTimerEnded()
        {
            Intent.OnTimerEnd?.Invoke();
            // Closing is fire-and-forget, so the callback above runs before the popup has finished
            // closing.
            CloseAsync().FireAndForget();
        }

        private void OnResumeClicked()
        {
            Intent.OnResumeClick?.Invoke();
            CloseAsync().FireAndForget();
        }
    }
}
