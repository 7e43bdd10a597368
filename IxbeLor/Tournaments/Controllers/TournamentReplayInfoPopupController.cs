/*
 * Asks the player whether to replay a tournament and returns true for play or false for close.
 * Both buttons await the popup's close before completing, and that close also disables the view's
 * timer through Dispose.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Views;

namespace IxbeLor.Tournaments.Controllers
{
    public class TournamentReplayInfoPopupControllerIntent
    {
        public bool IsTimerNeeded;
        public DateTime TimerEndDate;
        public string TournamentName;
    }

    public class TournamentReplayInfoPopupController : NavViewControllerWithResult<TournamentReplayInfoPopupView, TournamentReplayInfoPopupControllerIntent, bool>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.PlayClicked += OnPlayClicked;
            View.CloseClicked += OnCloseClicked;
        }
        
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.PlayClicked -= OnPlayClicked;
            View.CloseClicked -= OnCloseClicked;
        }
        
        private async void OnPlayClicked()
        {
            try
            {
                // Completing after CloseAsync means the caller resumes only once the popup is
                // closed and its timer disabled; the catch rethrows unchanged.
                await CloseAsync();
                Complete(true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void OnCloseClicked()
        {
            try
            {
                await CloseAsync();
                // Same order as play, with false as the result.
                Complete(false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override async Task CloseAsync()
        {
            await base.CloseAsync();
            // Runs after the base close finishes, so the timer is disabled on every close made
            // through this method.
            Dispose();
        }

        /// <summary>
        /// Does nothing but disable the view's timer.
        /// </summary>
        public override void Dispose()
        {
            View.DisableTimerView();
        }
    }
}
