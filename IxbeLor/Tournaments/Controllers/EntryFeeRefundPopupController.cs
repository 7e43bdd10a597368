/*
 * Shows a popup about a refunded entry fee and, when it is closed, refreshes the wallet, logs the
 * refund and closes. The popup's result is true, set only after the view has finished unloading.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Views;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.Tournaments.Controllers
{
    public class EntryFeeRefundIntent
    {
        public string RefundMessage;
        public string TournamentId;
    }

    public class EntryFeeRefundPopupController : NavViewControllerWithResult<EntryFeeRefundPopupView, EntryFeeRefundIntent, bool>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseButtonClicked += OnCloseButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseButtonClicked -= OnCloseButtonClicked;
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            Complete(true);
        }

        /// <summary>
        /// The wallet update is awaited before the cash and virtual update amounts are read for the
        /// event. With no catch, a failed update skips both the logging and the close.
        /// </summary>
        private async void OnCloseButtonClicked()
        {
            await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "entry_fee_refund");
            MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("refunded", "entry_fee_refund", "home", "entry_fee_refund", null, "credit",
                this.Intent.TournamentId, null, string.Format("{0}", LazySingleton<UserWalletManager>.Instance.GetCashUpdateData().Amount),
                string.Format("{0}", LazySingleton<UserWalletManager>.Instance.GetVirtualUpdateData().Amount), null, null, null);
            Close();
        }
    }
}
