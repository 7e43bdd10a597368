/*
 * Shows the pick-one deposit offer popup and returns a bool result. Show creates a deposit session
 * id, tracks a "viewed" event with the offer id and shows the view. Close, timer expiry, purchase,
 * missing settings and errors all end in Complete. Only a purchase can return true, and it tracks
 * the deposit click and runs the payment flow with the "pick_one" source. On success it then
 * awaits the progression reward check and the stamps popup in that order.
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
using IxbeLor.Stamps.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using Guid = System.Guid;

namespace IxbeLor.DepositingCash.Controllers
{
    /// <summary>
    /// Intent passed to Show, and passed to the view as it is; the purchase looks up packages in
    /// its PickOneOfferData.
    /// </summary>
    public class PickOneOfferPopupControllerIntent
    {
        public PickOneOfferData PickOneOfferData;
    }

    public class PickOneOfferPopupController : NavViewControllerWithResult<PickOneOfferPopupView,
        PickOneOfferPopupControllerIntent,
        bool>
    {
        private string _depositSessionID;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CloseClicked += OnCloseClicked;
            View.PurchaseClicked += OnPurchaseClicked;
            View.TimerEnded += OnTimerEnded;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CloseClicked -= OnCloseClicked;
            View.PurchaseClicked -= OnPurchaseClicked;
            View.TimerEnded -= OnTimerEnded;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // A new session id per showing is passed to the payment flow for this offer.
            _depositSessionID = Guid.NewGuid().ToString();

            LazySingleton<DepositPackageManager>.Instance.TrackViewedPopupEvent(
                Intent.PickOneOfferData.OfferId, "pick_one");
            ShowView(Intent);
        }

        private async void OnCloseClicked()
        {
            // Tracked before the close animation, so a close is logged even if closing is slow.
            LazySingleton<DepositPackageManager>.Instance.TrackClosePopupEvent("pick_one");
            await CloseAsync();
            Complete(false);
        }

        private async void OnPurchaseClicked(string productId)
        {
            Close();

            var depositPackData =
                Intent.PickOneOfferData.Packages.Find(data => data.ProductId == productId);
            try
            {
                // Tracked before settings are loaded, so the click is logged even when settings
                // are null or payment fails. A null package throws here and is caught below.
                LazySingleton<DepositPackageManager>.Instance.TrackDepositClickEvent("pick_one",
                    depositPackData.DepositAmount,
                    depositPackData.BonusAmount, depositPackData.VirtualCurrencyAmount, depositPackData.XpAmount);
                var settings = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                if (settings == null)
                {
                    Complete(false);
                    return;
                }

                LazySingleton<HapticManager>.Instance.Haptic(HapticPatterns.PresetType.LightImpact);

                // Unlike the keep-playing popup, no tournament template id is sent and the last
                // flag is false.
                var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(new(
                    depositPackData.ProductId,
                    depositPackData.DepositAmount,
                    depositPackData.BonusAmount,
                    depositPackData.VirtualCurrencyAmount,
                    newBalanceAmount: LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    settings.IsAmexAvailable,
                    "pick_one",
                    settings.PaymentSystemTypes, depositSessionGuid: _depositSessionID
                ), false, false, true, true, false);
                if (result.IsSuccess)
                {
                    await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards();
                    // Runs only after the progression check has finished, and Complete waits for
                    // both.
                    await LazySingleton<StampsManager>.Instance.TryToShowStampsPopup("pick_one");
                }

                Complete(result.IsSuccess);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
                Complete(false);
            }
        }

        /// <summary>
        /// Ends the same way as a close, but with no close event tracked.
        /// </summary>
        private async void OnTimerEnded()
        {
            await CloseAsync();
            Complete(false);
        }
    }
}
