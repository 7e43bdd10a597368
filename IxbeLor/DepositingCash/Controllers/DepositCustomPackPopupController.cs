/*
 * Runs a deposit-pack offer popup. Show creates a fresh deposit session GUID, logs a view event,
 * may notify the app-launch popup ordering, and passes the amounts, pack type and timer to the
 * view. The view's close and purchase events decide the outcome, which is reported as a bool
 * through Complete. Closing logs an event, awaits the close and completes false. Purchasing closes
 * the popup, runs the payment flow with the intent's amounts and the same session GUID, and
 * completes with whether that flow succeeded.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.Views;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    /// <summary>
    /// Input for the controller; NewBalanceAmount and the payment system list are not used here and
    /// are passed as they are to the payment flow.
    /// </summary>
    public class DepositCustomPackPopupControllerIntent
    {
        public DepositCustomPackType PackType;
        /// <summary>
        /// Nullable: when null, TypeToNotify falls back to the enum's default value.
        /// </summary>
        public AppLaunchPopupType? AppLaunchPopupType;
        public string ProductId;
        public decimal DepositAmount;
        public decimal BonusAmount;
        public decimal VirtualCurrencyAmount;
        public Func<decimal, decimal> NewBalanceAmount;
        public List<DepositPaymentSystemType> AvailablePaymentSystemTypes;
        public bool IsAmexAvailable;
        public string SourceForEvents;
        public DateTime? TimerEndDate;
        /// <summary>
        /// When true, Show skips the floating-status notification to the popup ordering manager.
        /// </summary>
        public bool IsShowAfterOnboarding;
    }

    public class DepositCustomPackPopupController
        : NavViewControllerWithResult<DepositCustomPackPopupView, DepositCustomPackPopupControllerIntent,
            DepositCustomPackPopupViewIntent, bool>, IAppLaunchFloatingStatusUpdateTrigger
    {
        /// <summary>
        /// Links the view and close analytics events with the payment flow started from this popup,
        /// under one deposit_id.
        /// </summary>
        private string _depositSessionID;

        public AppLaunchPopupType TypeToNotify => Intent.AppLaunchPopupType.GetValueOrDefault();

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
            // Set before the view event below, which logs it as deposit_id; each Show starts a new
            // session.
            _depositSessionID = Guid.NewGuid().ToString();
            MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", Intent.SourceForEvents,
                GetDepositPackageName(),
                "deposit_package", null,
                idString: Intent.ProductId,
                realCash: $"{Intent.DepositAmount}", bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.VirtualCurrencyAmount}",
                misc: new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat("deposit_id", _depositSessionID))
                    .Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip)).ToString());

            if (!Intent.IsShowAfterOnboarding)
            {
                // An empty id is passed, so only the popup type identifies this notification.
                NotifyAppLaunchFloatingStatusChanged(string.Empty);
            }

            ShowView(new DepositCustomPackPopupViewIntent()
            {
                DepositAmount = Intent.DepositAmount,
                BonusAmount = Intent.BonusAmount,
                VirtualCurrencyAmount = Intent.VirtualCurrencyAmount,
                PackType = Intent.PackType,
                TimerEndDate = Intent.TimerEndDate
            });
        }

        private async void OnCloseClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "closed",
                @object: "pop_up",
                screen: Intent.SourceForEvents,
                value1: GetDepositPackageName(),
                value2: "deposit_package",
                realCash: $"{Intent.DepositAmount}",
                bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.VirtualCurrencyAmount}",
                misc: "{" + $"\"{"deposit_id"}\": \"{_depositSessionID}\"" + "}");
            // The close is awaited so Complete(false) reaches the caller only after the popup has
            // finished closing.
            await CloseAsync();
            
            Complete(false);
        }

        private async void OnPurchaseClicked()
        {
            LazySingleton<HapticManager>.Instance.Haptic(Lofelt.NiceVibrations.HapticPatterns.PresetType.LightImpact);
            // Close is not awaited: the popup starts closing while the payment flow runs, and the
            // outcome comes from that flow rather than from this view.
            Close();
            try
            {
                var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(
                    new DepositInformationData(Intent.ProductId, Intent.DepositAmount, Intent.BonusAmount,
                        Intent.VirtualCurrencyAmount,
                        Intent.NewBalanceAmount, Intent.IsAmexAvailable, GetDepositPackageName(),
                        Intent.AvailablePaymentSystemTypes,
                        depositSessionGuid: _depositSessionID),
                    true
                );
                // Only the flow's IsSuccess is reported; any other detail of the result is
                // dropped.
                Complete(result.IsSuccess);
            }
            catch (System.Exception e)
            {
                // An exception from the payment flow still completes the popup with false, so the
                // awaiting caller always gets a result.
                Debug.LogError(e);
                Complete(false);
            }
        }

        /// <summary>
        /// Maps PackType to the package label used in analytics and payment data; for example,
        /// RunningLow gives running_low_offer. A type not listed in the switch yields an empty
        /// string.
        /// </summary>
        private string GetDepositPackageName()
        {
            string packageName = "";
            switch (Intent.PackType)
            {
                case DepositCustomPackType.PersonalOffer:
                    packageName = "personal_offer";
                    break;
                case DepositCustomPackType.JustForYou:
                    packageName = "just_for_you_offer";
                    break;
                case DepositCustomPackType.SpecialOffer:
                    packageName = "special_offer";
                    break;
                case DepositCustomPackType.RunningLow:
                    packageName = "running_low_offer";
                    break;
                case DepositCustomPackType.Starter:
                    packageName = "starter_pack";
                    break;
                case DepositCustomPackType.MissingSomething:
                    packageName = "missing_something_offer";
                    break;
            }

            return packageName;
        }

        /// <summary>
        /// Required by IAppLaunchFloatingStatusUpdateTrigger; forwards this popup's type and the
        /// given id to the shared ordering manager.
        /// </summary>
        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
