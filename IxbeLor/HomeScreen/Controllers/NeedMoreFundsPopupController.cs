/*
 * Shows a popup telling the user they need more funds. The caller supplies both button behaviours
 * through NeedMoreFundsIntent. Each button runs its callback, if one is set, and then closes the
 * popup; a null callback just closes it.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Views;

namespace IxbeLor.HomeScreen.Controllers
{
    public class NeedMoreFundsIntent
    {
        public Action GetMoreFundsCallback;
        public Action OnCloseCallback;
    }

    public class NeedMoreFundsPopupController : NavViewController<NeedMoreFundsPopupView, NeedMoreFundsIntent, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.GetMoreClicked += GetMoreClicked;
            View.CloseClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.GetMoreClicked -= GetMoreClicked;
            View.CloseClicked -= OnCloseClicked;
        }

        private void GetMoreClicked()
        {
            // The callback runs before Close, so it executes while this popup is still open.
            Intent.GetMoreFundsCallback?.Invoke();
            Close();
        }

        private void OnCloseClicked()
        {
            Intent.OnCloseCallback?.Invoke();
            Close();
        }
    }
}
