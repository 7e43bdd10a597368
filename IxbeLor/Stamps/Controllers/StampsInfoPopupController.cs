/*
 * Drives the stamps info popup. It listens to the view's stamp-it and close events, closes the
 * popup, and then completes with true for stamp-it or false for close. That bool is what callers
 * of ShowPopupAndWaitResultAsync receive. Closing runs the base close and then Dispose, which only
 * stops the view's timer.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.UI;
using IxbeLor.Stamps.Views;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace IxbeLor.Stamps.Controllers
{
    /// <summary>
    /// Carries the end time for the countdown that the info popup's view starts.
    /// </summary>
    public class StampsInfoPopupControllerIntent
    {
        public System.DateTime TimerEndDate;
    }
    
    public class StampsInfoPopupController : NavViewControllerWithResult<StampsInfoPopupView, StampsInfoPopupControllerIntent, bool>
    {
        #region override
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.StampItClicked += OnStampItClicked;
            View.CloseClicked += OnCloseClicked;
        }
        
        /// <summary>
        /// Removes exactly the two handlers added above, so repeated show cycles do not stack them.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.StampItClicked -= OnStampItClicked;
            View.CloseClicked -= OnCloseClicked;
        }
        
        #endregion
        #region private methods

        private async void OnStampItClicked()
        {
            try
            {
                await CloseAsync();
                // Completion comes only after the close has finished, so the awaiting caller
                // resumes once the popup is gone.
                Complete(true);
            }
            catch (System.Exception)
            {
                throw;
            }
            
            
        }
        
        private async void OnCloseClicked()
        {
            await CloseAsync();

            Complete(false);
        }
        
        public override async Task CloseAsync()
        {
            await base.CloseAsync();

            // Dispose runs after the base close, so the timer stops only once the popup has
            // closed.
            Dispose();
        }
        #endregion

        public override void Dispose()
        {
            View.DisableTimerView();
        }
    }
}
