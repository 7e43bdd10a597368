/*
 * Shows a full-screen takeover deposit offer whose intent carries every payment detail, so no
 * settings are loaded here. Show logs a "viewed" analytics event tagged with the package name and
 * the deposit session id, then gives the view only the amounts and pack type. Close logs a
 * "closed" event, waits for the close and returns false. Purchase closes the popup and starts the
 * payment flow with the intent's data and the package name as its source. It then returns the
 * flow's success, or false on an exception. GetDepositPackageName maps the pack type to the name
 * used in both analytics and payment.
 */
using Lofelt.NiceVibrations;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Views;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Guid = System.Guid;
using IxbeLor.Core.Common;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Managers;

namespace IxbeLor.DepositingCash.Controllers
{
    public class ScreenTakeoverOfferPopupControllerIntent
    {
        /// <summary>
        /// Chooses the package name used for analytics and payment, and is passed to the view to
        /// pick its layout data.
        /// </summary>
        public ScreenTakeoverOfferType PackType;
        public string ProductId;
        public decimal DepositAmount;
        public decimal BonusAmount;
        public decimal VirtualCurrencyAmount;
        /// <summary>
        /// Passed unchanged to the payment flow as its new-balance function.
        /// </summary>
        public System.Func<decimal, decimal> NewBalanceAmount;
        public List<DepositPaymentSystemType> AvailablePaymentSystemTypes;
        public bool IsAmexAvailable;
        /// <summary>
        /// Used only as the analytics screen; the payment source is the package name instead.
        /// </summary>
        public string SourceForEvents;
    }

    public class ScreenTakeoverOfferPopupController : NavViewControllerWithResult<
        ScreenTakeoverOfferPopupView, ScreenTakeoverOfferPopupControllerIntent,
        ScreenTakeoverOfferPopupViewIntent,
        bool>
    {
        /// <summary>
        /// Shared by the viewed and closed events and the payment flow of one showing.
        /// </summary>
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

            // Created before the viewed event so the event already carries this showing's id.
            _depositSessionID = Guid.NewGuid().ToString();

            MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent(
                "viewed",
                "pop_up",
                screen: Intent.SourceForEvents,
                value1: GetDepositPackageName(),
                value2: "deposit_package",
                idString: Intent.ProductId,
                realCash: $"{Intent.DepositAmount}",
                bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.VirtualCurrencyAmount}",
                misc:
                $"{{{string.Format("\"{0}\": \"{1}\"", "deposit_id", _depositSessionID)}}}"
            );

            // The view gets a separate intent with only display values; payment data stays in this
            // controller.
            ShowView(new ScreenTakeoverOfferPopupViewIntent()
            {
                DepositAmount = Intent.DepositAmount,
                BonusAmount = Intent.BonusAmount,
                VirtualCurrencyAmount = Intent.VirtualCurrencyAmount,
                PackType = Intent.PackType
            });
        }

        private async void OnCloseClicked()
        {
            MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent(
                "closed",
                "pop_up",
                screen: Intent.SourceForEvents,
                value1: GetDepositPackageName(),
                value2: "deposit_package",
                idString: null,
                realCash: $"{Intent.DepositAmount}",
                bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.VirtualCurrencyAmount}",
                misc:
                $"{{{string.Format("\"{0}\": \"{1}\"", "deposit_id", _depositSessionID)}}}"
            );

            await CloseAsync();
            Complete(false);
        }

        private async void OnPurchaseClicked()
        {
            // Not awaited, so the popup starts closing while the payment flow runs.
            Close();

            try
            {
                // Amex availability and payment system types come from the intent, and the flag
                // set differs from the other popups, starting with true.
                var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(
                    new(
                        Intent.ProductId,
                        Intent.DepositAmount,
                        Intent.BonusAmount,
                        Intent.VirtualCurrencyAmount,
                        Intent.NewBalanceAmount,
                        Intent.IsAmexAvailable,
                        GetDepositPackageName(),
                        Intent.AvailablePaymentSystemTypes,
                        depositSessionGuid: _depositSessionID
                    ), true, false, false, true, true);
                Complete(result.IsSuccess);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                Complete(false);
            }
        }

        /// <summary>
        /// A pack type outside the six listed cases gives an empty string, which then goes to
        /// analytics value1 and to the payment source.
        /// </summary>
        private string GetDepositPackageName()
        {
            var depositPackageName = "";
            switch (Intent.PackType)
            {
                case ScreenTakeoverOfferType.WelcomeOffer:
                    depositPackageName = "welcome_offer";
                    break;
                case ScreenTakeoverOfferType.BeginnerOffer:
                    depositPackageName = "beginner_offer";
                    break;
                case ScreenTakeoverOfferType.FirstTimeOffer:
                    depositPackageName = "first_time_offer";
                    break;
                case ScreenTakeoverOfferType.ChampionsOffer:
                    depositPackageName = "champions_offer";
                    break;
                case ScreenTakeoverOfferType.BeginnerToWinner:
                    depositPackageName = "beginner_to_winner";
                    break;
                case ScreenTakeoverOfferType.WinninForReal:
                    depositPackageName = "winnin_for_real";
                    break;
            }

            return depositPackageName;
        }
    }
}
