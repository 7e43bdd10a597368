/*
 * Runs the endless deposit packages popup. Show stores the intent, notifies app-launch ordering
 * and analytics, and hands the view its own intent whose item-click callback leads into the
 * deposit flow. A package click starts a free or paid payment flow behind the input blocker. On
 * success it checks progression rewards when the package grants XP, then reloads the packs, either
 * refreshing in place or playing unlock animations. Tooltips are raised through a static item
 * event and cancelled by a blocker click or app close. Closing by button or timer end tracks
 * analytics and completes with whether any purchase succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.EndlessDepositPackages.Data;
using IxbeLor.EndlessDepositPackages.UI;
using IxbeLor.EndlessDepositPackages.Views;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Stamps.Managers;

namespace IxbeLor.EndlessDepositPackages.Controllers
{
    public class EndlessDepositPopupControllerIntent
    {
        public string EndlessDepositsId;
        public DateTime EndAt;
        public List<EndlessPacksData.DepositPackage> Packages;
        public EndlessPacksData.Assets AssetsData;
    }

    public class EndlessDepositPopupController : NavViewControllerWithResult<EndlessDepositPopupView, EndlessDepositPopupControllerIntent, EndlessDepositPopupViewIntent, bool>,
        IAppLaunchFloatingStatusUpdateTrigger
    {
        /// <summary>
        /// Timeout in milliseconds given to the screen blocker while progression rewards are
        /// checked.
        /// </summary>
        private const int HideScreenTimeOutMils = 1500;
        /// <summary>
        /// OnTooltipHide cancels the local source. The linked source also ends on app close, and
        /// its token is the one the view's tooltip waits on.
        /// </summary>
        private CancellationTokenSource _tooltipLocalCts;
        private CancellationTokenSource _tooltipLinkedCts;
        private bool _isPaymentProcessing;
        private bool _purchased;
            
        /// <summary>
        /// Falls back to a token that never cancels when no tooltip has been shown yet.
        /// </summary>
        private CancellationToken TooltipCt => _tooltipLinkedCts?.Token ?? CancellationToken.None;
        
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.EndlessPack;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            // Subscribed through the item type rather than an instance, so a request from any
            // package item reaches this handler.
            EndlessDepositPackitem.ShowTooltipRequested += OnTooltipShow;
            View.InputBlockerClicked += OnTooltipHide;
            View.CloseClicked += OnCloseClicked;
            View.TimerEnded += OnTimerEnded;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            EndlessDepositPackitem.ShowTooltipRequested -= OnTooltipShow;
            View.InputBlockerClicked -= OnTooltipHide;
            View.CloseClicked -= OnCloseClicked;
            View.TimerEnded -= OnTimerEnded;
        }

        /// <summary>
        /// The flags are reset here so values from an earlier showing of this controller don't
        /// carry into the new one.
        /// </summary>
        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            NotifyAppLaunchFloatingStatusChanged(Intent.EndlessDepositsId);
            _isPaymentProcessing = false;
            _purchased = false;
            LazySingleton<DepositPackageManager>.Instance.TrackViewedPopupEvent(Intent.EndlessDepositsId, "endless");
            var viewIntent = new EndlessDepositPopupViewIntent
            {
                EndAt = Intent.EndAt,
                Packages = Intent.Packages,
                AssetsData = Intent.AssetsData,
                OnItemClick = OnItemClick
            };
            ShowView(viewIntent);
        }

        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }

        private void OnTimerEnded()
        {
            // Starts the data refresh in the background without awaiting it, then closes the same
            // way a close click does.
            LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.UpdateData().FireAndForget();
            OnCloseClicked();
        }

        private void OnCloseClicked()
        {
            ClosePopupAsync().FireAndForget();
        }

        /// <summary>
        /// Completes with _purchased, so the result is true if any deposit succeeded during this
        /// showing, even when the popup was closed afterwards.
        /// </summary>
        private async Task ClosePopupAsync()
        {
            LazySingleton<DepositPackageManager>.Instance.TrackClosePopupEvent("endless");
            await CloseAsync();
            Complete(_purchased);
        }

        private void OnTooltipShow(int itemId)
        {
            // Each request gets a fresh local source linked with the app-close token, so either a
            // blocker click or app shutdown cancels the tooltip's wait.
            _tooltipLocalCts = new CancellationTokenSource();
            _tooltipLinkedCts = CancellationTokenSource.CreateLinkedTokenSource(_tooltipLocalCts.Token,
                GameServiceManager.Instance.AppCloseCT);
            View.ShowTooltip(TooltipCt, itemId);
        }

        private void OnTooltipHide()
        {
            _tooltipLocalCts?.Cancel();
        }
        
        private void OnItemClick(string productId)
        {
            // Clicks are ignored for unknown ids, for Completed packages, and while a payment is
            // in flight; the last case keeps a double tap from starting a second flow.
            var package = Intent.Packages.Find(package => package.Id == productId);

            if (package == null ||
                package.Status == DepositingCash.Data.DepositPackageUserStatus.Completed ||
                _isPaymentProcessing)
            {
                return;
            }
            
            LazySingleton<HapticManager>.Instance.Haptic();
            LazySingleton<DepositPackageManager>.Instance.TrackDepositClickEvent("endless",
                package.CashAmount, package.BonusCashAmount, package.VirtualCurrencyAmount, package.Xp);
            StartDepositFlow(package).FireAndForget();
        }

        private async Task StartDepositFlow(EndlessPacksData.DepositPackage depositPackage)
        {
            // The flag and input blocker are set before the first await and cleared in finally, so
            // they are released even when a payment step throws.
            _isPaymentProcessing = true;
            View.ChangeInputBlockerState(true);
            try
            {
            
            // Starts as failed, so a paid package whose settings come back null ends as a failed
            // deposit with nothing purchased.
            var depositResultData = DepositingCash.Data.DepositResultData.Failed();
            // Free packages, meaning those with a cash amount of 0, skip the settings fetch and
            // pass false for the Amex flag. The XP argument is true when the package grants any
            // XP: Xp 50 gives true, Xp 0 gives false.
            if (depositPackage.IsFree)
            {
                var depositInformationData = new DepositingCash.Data.DepositInformationData(
                    depositPackage.Id,
                    depositPackage.CashAmount,
                    depositPackage.BonusCashAmount,
                    depositPackage.VirtualCurrencyAmount,
                    LazySingleton<UserWallet.Managers.UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    false,
                    "endless");
                depositResultData = await LazySingleton<DepositingCashManager>.Instance
                    .StartFreePaymentFlow(depositInformationData, depositPackage.Xp > 0, false, true);
            }
            else
            {
                var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                if (settingsData != null)
                {
                    var depositInformationData = new DepositingCash.Data.DepositInformationData(
                        depositPackage.Id,
                        depositPackage.CashAmount,
                        depositPackage.BonusCashAmount,
                        depositPackage.VirtualCurrencyAmount,
                        LazySingleton<UserWallet.Managers.UserWalletManager>.Instance.GetCashBalanceWithAddition,
                        settingsData.IsAmexAvailable,
                        "endless", settingsData.PaymentSystemTypes);
                    depositResultData = await LazySingleton<DepositingCashManager>.Instance
                        .StartPaymentFlow(depositInformationData, false, false, depositPackage.Xp > 0, true);
                }
            }

            // Only a successful deposit records the purchase and reloads packs. The stamps popup
            // attempt below runs whether or not the deposit succeeded.
            if (depositResultData.IsSuccess)
            {
                _purchased = true;
                if (depositPackage.Xp > 0)
                {
                    await LazySingleton<Progression.Managers.ProgressionManager>.Instance.CheckProgressionRewards(false)
                        .FireWithScreenBlocker(HideScreenTimeOutMils);
                }

                await UpdateEndlessPacks();
            }
           
            await LazySingleton<StampsManager>.Instance.TryToShowStampsPopup("endless", false);
            }
            finally
            {
                View.ChangeInputBlockerState(false);
                _isPaymentProcessing = false;
            }
        }

        /// <summary>
        /// Reloads pack data after a purchase. Null data closes the popup. If the first package id
        /// is unchanged, the view is re-initialized in place without animation. If the first
        /// package differs, the unlock animation plays before the data swap and the pack animation
        /// plays after it.
        /// </summary>
        private async Task UpdateEndlessPacks()
        {
            var updatedEndlessPackData = await LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.UpdateData();
            if (updatedEndlessPackData == null)
            {
                await ClosePopupAsync();
                return;
            }

            if (updatedEndlessPackData.Packages.First().Id == Intent.Packages.First().Id)
            {
                UpdateIntent(updatedEndlessPackData);
                return;
            }
            
            // The swap happens between the two animations, so the first animation plays over the
            // old content and the second over the new.
            await View.ShowUnlockAnimation();
            
            UpdateIntent(updatedEndlessPackData);
            
            await View.ShowUnlockDepositPackAnimation();
        }

        /// <summary>
        /// Mutates the existing intent rather than replacing it, so later clicks look packages up
        /// in the refreshed list. ResetState runs before Initialize, clearing item state and hiding
        /// the input blocker.
        /// </summary>
        private void UpdateIntent(EndlessPacksData endlessPackData)
        {
            Intent.EndlessDepositsId = endlessPackData.Id;
            Intent.EndAt = endlessPackData.EndDate;
            Intent.Packages = endlessPackData.Packages;
            Intent.AssetsData= endlessPackData.AssetsData;
            View.ResetState();
            var viewIntent = new EndlessDepositPopupViewIntent
            {
                EndAt = Intent.EndAt,
                Packages = Intent.Packages,
                AssetsData = Intent.AssetsData,
                OnItemClick = OnItemClick
            };
            View.SetIntent(viewIntent);
            View.Initialize();

        }
    }
}
