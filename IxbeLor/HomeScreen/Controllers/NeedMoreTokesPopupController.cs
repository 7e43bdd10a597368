/*
 * Shows a popup telling the user they need more tokens. The caller supplies both button behaviours
 * through NeedMoreTokensIntent. Each button runs its callback, if one is set, and then closes the
 * popup; a null callback just closes it.
 */
using System;

using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Views;

namespace IxbeLor.HomeScreen.Controllers
{
    public class NeedMoreTokensIntent
    {
        public Action GetMoreTokensCallback;
        public Action OnCloseCallback;
    }

    public class NeedMoreTokensPopupController : NavViewController<NeedMoreTokensPopupView, NeedMoreTokensIntent, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.GetMoreClicked += OnGetMoreClicked;
            View.CloseClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.GetMoreClicked -= OnGetMoreClicked;
            View.CloseClicked -= OnCloseClicked;
        }

        private void OnGetMoreClicked()
        {
            // The callback runs before Close, so it executes while this popup is still open.
            Intent.GetMoreTokensCallback?.Invoke();
            Close();
        }

        private void OnCloseClicked()
        {
            Intent.OnCloseCallback?.Invoke();
            Close();
        }
    }
}
