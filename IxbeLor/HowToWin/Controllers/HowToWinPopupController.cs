/*
 * Runs the how-to-win popup. Each of the two view buttons closes the popup, then calls the
 * matching optional callback from the HowToWinIntent.
 */
using IxbeLor.Core.Navigation;

namespace IxbeLor.HowToWin.Controllers
{
    /// <summary>
    /// Either callback may be null; the controller skips a null one.
    /// </summary>
    public class HowToWinIntent
    {
        public System.Action OnContinue;
        public System.Action OnClose;
    }
    
    public class HowToWinPopupController : NavViewController<Views.HowToWinPopupView, HowToWinIntent, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnCloseButtonClicked += OnCloseButtonClicked;
            View.OnContinueButtonClicked += OnContinueButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnCloseButtonClicked -= OnCloseButtonClicked;
            View.OnContinueButtonClicked -= OnContinueButtonClicked;
        }
        
        private void OnCloseButtonClicked()
        {
            // Close runs before the callback, so the callback acts after the popup has been asked
            // to close.
            Close();
            
            Intent.OnClose?.Invoke();
        }
        
        private void OnContinueButtonClicked()
        {
            Close();

            Intent.OnContinue?.Invoke();
        }
    }
}
