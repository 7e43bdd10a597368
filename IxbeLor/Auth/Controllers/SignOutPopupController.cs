/*
 * Drives the sign-out confirmation popup. Rejecting only closes it. Accepting records an analytics
 * click, logs the user out through GameServiceManager, and then closes. The button handlers are
 * added and removed alongside the base class subscriptions.
 */
using IxbeLor.Auth.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;

namespace IxbeLor.Auth.Controllers
{
    public class SignOutPopupController : NavViewController<SignOutPopupView, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.AcceptButtonClicked += OnAcceptButtonClicked;
            View.RejectButtonClicked += OnRejectButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            // This must mirror SubscribeToEvents, because a handler added there but not removed
            // here would stay attached to the view.
            base.UnsubscribeFromEvents();
            View.AcceptButtonClicked -= OnAcceptButtonClicked;
            View.RejectButtonClicked -= OnRejectButtonClicked;
        }

        private void OnRejectButtonClicked()
        {
            Close();
        }

        private void OnAcceptButtonClicked()
        {
            Analytics.Instance.LogEvent(ClickedEvents.CLICKED, ClickedEvents.SIGN_OUT, ClickedEvents.ACCOUNT_SETTINGS);
            GameServiceManager.Instance.Logout();
            Close();
        }
    }
}
