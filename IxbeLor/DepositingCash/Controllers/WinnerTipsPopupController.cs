/*
 * Shows a winner tip popup for the intent's tip type. Close returns false. The deposit button
 * waits for the popup to close, asks the home screen to open its Store tab and returns true. No
 * payment is started here.
 */
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Views;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Naviagtion;

namespace IxbeLor.DepositingCash.Controllers
{
    public class WinnerTipsPopupControllerIntent
    {
        public WinnerTipType TipType;

    }
    public class WinnerTipsPopupController : NavViewControllerWithResult<WinnerTipsPopupView,
        WinnerTipsPopupControllerIntent,
        WinnerTipsPopupViewIntent, 
        bool>
    {

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CloseClicked += OnCloseClicked;
            View.DepositClicked += OnDepositClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CloseClicked -= OnCloseClicked;
            View.DepositClicked -= OnDepositClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // Only the tip type reaches the view.
            ShowView(new WinnerTipsPopupViewIntent()
            {
                tipType = Intent.TipType,
            });
        }
        private async void OnCloseClicked()
        {
            await CloseAsync();
            Complete(false);
        }

        private async void OnDepositClicked()
        {
            await CloseAsync();
            // Raised after the close has finished and before Complete, so the Store tab is
            // requested before the caller sees true.
            HomeTabEvents.OpenTabRequested.Invoke(HomeScreenTab.Store);

            Complete(true);
        }
    }
}
