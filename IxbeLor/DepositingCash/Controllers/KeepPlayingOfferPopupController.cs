/*
 * Shows the "keep playing" deposit offer popup and returns a bool to whoever awaits it. The result
 * is false on close, on missing settings or on any exception, and otherwise it is the payment
 * flow's success. Show stores the intent, starts a new deposit session id and passes the intent to
 * the view. The view's close and purchase events drive the rest. A purchase closes the popup,
 * finds the chosen package, loads settings and runs the payment flow with the "keep_playing"
 * source and the intent's tournament template id. Progression rewards are checked on success.
 */
using Lofelt.NiceVibrations;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.Views;
using IxbeLor.Progression.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    public class KeepPlayingOfferPopupController : NavViewControllerWithResult<KeepPlayingOfferPopupView,
        KeepPlayingOfferPopupControllerIntent, bool>
    {
        private string _depositSessionID;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CloseClicked += OnCloseClicked;
            View.PurchaseClicked += OnPurchaseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CloseClicked -= OnCloseClicked;
            View.PurchaseClicked -= OnPurchaseClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // A new id on every Show, so every payment started from one showing shares one deposit
            // session, and a reopened popup gets a fresh one.
            _depositSessionID = System.Guid.NewGuid().ToString();

            ShowView(Intent);
        }

        private async void OnCloseClicked()
        {
            // Awaiting the close first means the caller waiting on the result resumes only after
            // the popup is gone.
            await CloseAsync();
            Complete(false);
        }

        private async void OnPurchaseClicked(string productId)
        {
            // Not awaited: the popup starts closing at once while settings and payment run, and
            // Complete is still called later on every path below.
            Close();

            // Find returns null when no package has this product id. The first use of the result
            // is inside the try, so that case is caught below and ends with false.
            var depositPackData =
                Intent.KeepPlayingOfferData.Packages.Find(data => data.ProductId == productId);
            try
            {
                var settings = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                // Without settings the payment flow is never started and the caller just gets
                // false.
                if (settings == null)
                {
                    Complete(false);
                    return;
                }

                LazySingleton<HapticManager>.Instance.Haptic(HapticPatterns.PresetType.LightImpact);

                // GetCashBalanceWithAddition is passed as a method group, not called, so the
                // payment flow decides when to compute the new balance.
                var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(new(
                    depositPackData.ProductId,
                    depositPackData.DepositAmount,
                    depositPackData.BonusAmount,
                    depositPackData.VirtualCurrencyAmount,
                    newBalanceAmount: LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    settings.IsAmexAvailable,
                    "keep_playing",
                    settings.PaymentSystemTypes,
                    depositSessionGuid: _depositSessionID,
                    tournamentTemplateId: Intent.TournamentTemplateId
                ), false, false, true, true, true);
                if (result.IsSuccess)
                {
                    // Awaited before Complete, so the reward check finishes before the caller sees
                    // a successful result.
                    await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards();
                }
                
                Complete(result.IsSuccess);

            }
            catch (System.Exception e)
            {
                // Any failure in settings, payment or rewards is logged and reported as false, so
                // the awaiting caller is never left hanging.
                Debug.LogError(e);
                Complete(false);
            }
        }
    }
}
