/*
 * Runs the popup for a dynamic deposit pack and reports a PurchaseStatus. Show logs a view event
 * with the caller's deposit session GUID and notifies the app-launch popup ordering with the pack
 * id. It then builds the view from PackData, including its assets and an end date whose expiry
 * calls OnTimerEnded. Closing completes with DidNotBuy and timer expiry with DepositExpired.
 * Purchasing closes the popup, runs the payment flow and completes with Bought only when that flow
 * succeeds.
 */
using System;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.Views;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    /// <summary>
    /// DepositSessionGuid comes from the caller rather than being created here, so the same id
    /// links this popup's events with the payment flow.
    /// </summary>
    public class DynamicDepositPopupControllerIntent
    {
        public DynamicPackData PackData;

        /// <summary>
        /// Passed through to the payment flow as the new-balance calculation.
        /// </summary>
        public Func<decimal, decimal> NewBalanceAmount;
        public string DepositSessionGuid;
        
        public string SourceForEvents;
    }

    public class DynamicDepositPackPopupController
        : NavViewControllerWithResult<DynamicDepositPackPopupView,
                DynamicDepositPopupControllerIntent, DynamicDepositPopupViewIntent, PurchaseStatus>,
            IAppLaunchFloatingStatusUpdateTrigger
    {
        /// <summary>
        /// Always DynamicDepositPackages, so the ordering manager is told about this popup type on
        /// every Show.
        /// </summary>
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.DynamicDepositPackages;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.PurchaseClicked += OnPurchaseClicked;
            View.ClosedClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.PurchaseClicked -= OnPurchaseClicked;
            View.ClosedClicked -= OnCloseClicked;
        }

        private async void OnCloseClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "closed",
                @object: "pop_up",
                screen: Intent.SourceForEvents,
                value1: "dynamic_pack",
                value2: "deposit_package",
                realCash: $"{Intent.PackData.CashAmount}",
                bonusCash: $"{Intent.PackData.BonusCashAmount}",
                token: $"{Intent.PackData.VirtualCurrencyAmount}",
                misc: "{" + $"\"{"deposit_id"}\": \"{Intent.DepositSessionGuid}\"" + "}");
            // Awaiting the close means the caller sees DidNotBuy only once the popup has finished
            // closing.
            await CloseAsync();
            Complete(PurchaseStatus.DidNotBuy);
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);

            MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", Intent.SourceForEvents,
                "dynamic_pack",
                "deposit_package", null, Intent.PackData.Id,
                $"{Intent.PackData.CashAmount}", $"{Intent.PackData.BonusCashAmount}",
                $"{Intent.PackData.VirtualCurrencyAmount}",
                misc: "{" + $"\"{"deposit_id"}\": \"{Intent.DepositSessionGuid}\"" + "}");

            // Sent before ShowView, keyed by the pack id rather than an empty string.
            NotifyAppLaunchFloatingStatusChanged(Intent.PackData.Id);
            ShowView(new DynamicDepositPopupViewIntent
            {
                DepositAmount = Intent.PackData.CashAmount,
                BonusAmount = Intent.PackData.BonusCashAmount,
                VirtualCurrencyAmount = Intent.PackData.VirtualCurrencyAmount,
                MaxAvailableAmount = Intent.PackData.MaxAvailableAmount,
                CurrentAvailableAmount = Intent.PackData.CurrentAvailableAmount,
                Background = Intent.PackData.AssetsData.MainBackground,
                PurchaseButtonBackground = Intent.PackData.AssetsData.ButtonBackground,
                MoreValueSprite = Intent.PackData.AssetsData.MoreValueSprite,
                TimerEndDate = Intent.PackData.EndDate,
                TimerEndedAction = OnTimerEnded
            });
        }

        /// <summary>
        /// Called through the TimerEndedAction given to the view. It closes the popup and completes
        /// with DepositExpired; if that fails, it logs the message and rethrows.
        /// </summary>
        private async void OnTimerEnded()
        {
            try
            {
                await CloseAsync();
                Complete(PurchaseStatus.DepositExpired);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                throw;
            }
        }

        private async void OnPurchaseClicked()
        {
            // The popup starts closing without being awaited, before the payment flow starts.
            Close();
            try
            {
                LazySingleton<HapticManager>.Instance.Haptic(Lofelt.NiceVibrations.HapticPatterns.PresetType.LightImpact);
                // Pack amounts, payment systems and Amex availability all come from PackData; the
                // package label is always dynamic_pack.
                var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(new DepositInformationData(Intent.PackData.Id,
                    Intent.PackData.CashAmount,
                    Intent.PackData.BonusCashAmount, Intent.PackData.VirtualCurrencyAmount,
                    Intent.NewBalanceAmount, Intent.PackData.IsAmexAvailable, "dynamic_pack",
                    Intent.PackData.PaymentSystemTypes,
                    depositSessionGuid: Intent.DepositSessionGuid));
                // A flow that does not succeed and a thrown exception both end as DidNotBuy.
                if (result.IsSuccess)
                {
                    Complete(PurchaseStatus.Bought);
                    return;
                }

                Complete(PurchaseStatus.DidNotBuy);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Complete(PurchaseStatus.DidNotBuy);
            }
        }

        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
