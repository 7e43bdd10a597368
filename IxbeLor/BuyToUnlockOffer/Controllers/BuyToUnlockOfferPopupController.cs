/*
 * Runs a popup offering a row of deposit packages: locked ones only show a tooltip, and unlocked
 * ones start a free or paid deposit. Show turns the controller intent into a view intent. Item
 * clicks go through OnItemClicked into StartDepositFlow, which on success refreshes the offer,
 * animates the bought slot and the next one, reshuffles the view and may close the popup.
 * _isPaymentProcessing is shared by the flow and the close button, so neither a second deposit nor
 * a close can start mid-flow. Closing completes the popup with whether any deposit succeeded since
 * the last Show.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.BuyToUnlockOffer.Data;
using IxbeLor.BuyToUnlockOffer.Views;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Stamps.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Managers;
using Lofelt.NiceVibrations;
using UnityEngine;

namespace IxbeLor.BuyToUnlockOffer.Controllers
{
    /// <summary>
    /// Input the popup is shown with; Packages is overwritten with refreshed offer data after each
    /// successful deposit and becomes null when the refresh returns nothing.
    /// </summary>
    public class BuyToUnlockOfferPopupControllerIntent
    {
        public string Id;
        public DateTime EndAt;
        public List<BuyToUnlockData.DepositPackage> Packages;
        public BuyToUnlockData.Assets AssetsData;
    }

    public class BuyToUnlockOfferPopupController :
        NavViewControllerWithResult<BuyToUnlockOfferPopupView, BuyToUnlockOfferPopupControllerIntent,
            BuyToUnlockOfferPopupViewIntent, bool>,
        IAppLaunchFloatingStatusUpdateTrigger
    {
        public const int ScreenBlockerTimeout = 1500;

        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.BuyToUnlockOffer;

        /// <summary>
        /// True for the whole of StartDepositFlow; while set, further deposit clicks and the close
        /// button are ignored.
        /// </summary>
        private bool _isPaymentProcessing;
        /// <summary>
        /// Result passed to Complete on close: reset in Show, set by the first successful deposit
        /// and then kept.
        /// </summary>
        private bool _purchased;

        /// <summary>
        /// Cancelled on view unload and on input blocker clicks to end a shown tooltip early.
        /// </summary>
        private CancellationTokenSource _tooltipLocalCts;
        /// <summary>
        /// Linked to the local source and the app-close token; the view waits on its token, so
        /// either source hides the tooltip.
        /// </summary>
        private CancellationTokenSource _tooltipLinkedCts;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CloseClicked += OnCloseClicked;
            View.ItemClicked += OnItemClicked;
            View.InputBlockerClicked += OnInputBlockerClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CloseClicked -= OnCloseClicked;
            View.ItemClicked -= OnItemClicked;
            View.InputBlockerClicked -= OnInputBlockerClicked;
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();

            _tooltipLocalCts?.Cancel();
        }

        /// <summary>
        /// Flags are reset on every Show so a purchase or in-progress state from an earlier showing
        /// is not carried over.
        /// </summary>
        public override void Show(object intent)
        {
            SetControllerIntent(intent);

            _isPaymentProcessing = false;
            _purchased = false;

            NotifyAppLaunchFloatingStatusChanged(Intent.Id);

            LazySingleton<DepositPackageManager>.Instance.TrackViewedPopupEvent(Intent.Id, "buy_to_unlock");

            ShowView(
                new BuyToUnlockOfferPopupViewIntent
                {
                    EndAt = Intent.EndAt,
                    Assets = Intent.AssetsData,
                    Packages = Intent.Packages,
                });
        }

        /// <summary>
        /// A null package list turns every click into a no-op; completed packages ignore clicks,
        /// locked ones only toggle their tooltip, and the rest start the deposit flow without
        /// awaiting it.
        /// </summary>
        private void OnItemClicked(int itemIndex)
        {
            var depositPackage = Intent.Packages?[itemIndex];

            if (depositPackage == null ||
                depositPackage.IsCompleted)
            {
                return;
            }

            if (depositPackage.IsLocked)
            {
                ShowTooltip(itemIndex);
                return;
            }

            LazySingleton<HapticManager>.Instance.Haptic(HapticPatterns.PresetType.LightImpact);
            StartDepositFlow(itemIndex).FireAndForget();
        }

        /// <summary>
        /// The paid branch also needs deposit settings and treats missing settings as a failed
        /// deposit, so nothing is marked purchased.
        /// </summary>
        private async Task StartDepositFlow(int itemIndex)
        {
            if (_isPaymentProcessing)
            {
                return;
            }

            _isPaymentProcessing = true;
            var depositPackage = Intent.Packages[itemIndex];
            // Taken before the offer is refreshed, so the XP refresh path below follows the
            // package as it was when clicked.
            bool isXpPackage = depositPackage.RewardAmount(RewardType.Xp) > 0;

            LazySingleton<DepositPackageManager>.Instance.TrackDepositClickEvent(
                "buy_to_unlock",
                depositPackage.RewardAmount(RewardType.Cash),
                depositPackage.RewardAmount(RewardType.BonusCash),
                depositPackage.RewardAmount(RewardType.VirtualCurrency),
                depositPackage.RewardAmount(RewardType.Xp));

            DepositResultData depositResult;
            if (depositPackage.IsFree)
            {
                var depositInfo = new DepositInformationData(
                    depositPackage.Id,
                    depositPackage.RewardAmount(RewardType.Cash),
                    depositPackage.RewardAmount(RewardType.BonusCash),
                    depositPackage.RewardAmount(RewardType.VirtualCurrency),
                    LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    false,
                    "buy_to_unlock");

                depositResult = await LazySingleton<DepositingCashManager>.Instance
                    .StartFreePaymentFlow(depositInfo);
            }
            else
            {
                var depositSettings = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                if (depositSettings == null)
                {
                    depositResult = DepositResultData.Failed();
                }
                else
                {
                    var depositInfo = new DepositInformationData(
                        depositPackage.Id,
                        depositPackage.RewardAmount(RewardType.Cash),
                        depositPackage.RewardAmount(RewardType.BonusCash),
                        depositPackage.RewardAmount(RewardType.VirtualCurrency),
                        LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                        depositSettings.IsAmexAvailable,
                        "buy_to_unlock",
                        depositSettings.PaymentSystemTypes);

                    depositResult = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(
                        depositInfo,
                        isNeedToUpdateHomeTabAfterSuccess: false);
                }
            }

            bool closeAfterFlow = false;

            if (depositResult.IsSuccess)
            {
                _purchased = true;

                // Measured against the list before refresh, since UpdateBuyToUnlockOffer replaces
                // Intent.Packages.
                var isLastItem = Intent.Packages.Count - 1 == itemIndex;
                var tempIntent = Intent;

                await UpdateBuyToUnlockOffer();

                // Closes only when the refresh yields no packages and the bought slot was the
                // last, e.g. buying index 2 of 3 with a null refresh closes, buying index 0 does
                // not.
                closeAfterFlow = Intent.Packages == null && isLastItem;
                // Uses the refreshed entry at the same index when there is one, otherwise keeps
                // the clicked package.
                depositPackage = Intent.Packages?[itemIndex] ?? depositPackage;

                View.HideButton(itemIndex);

                if (isXpPackage)
                {
                    await LazySingleton<UserWalletManager>.Instance
                        .UpdateUserWalletAndProgression(true, "pop_up").FireWithScreenBlocker(ScreenBlockerTimeout);
                    await LazySingleton<ProgressionManager>.Instance
                        .CheckProgressionRewards().FireWithScreenBlocker(ScreenBlockerTimeout);
                }
                else
                {
                    await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "pop_up");
                }

                View.SetCullingStateToUpdateTransform();
                await View.PlayCompleteAnimation(itemIndex);

                // The view ignores an index past its last slot, so buying the last slot plays no
                // unlock animation.
                await View.PlayUnlockAnimation(itemIndex+1);
                View.SetCullingStateToAlways();

                // Inserts the bought package at its own index so each later slot shows the
                // refreshed package one position earlier, and skips the bought slot to keep its
                // animated state; e.g. buying index 0 of refreshed [P0,P1,P2] gives [P0,P0,P1,P2].
                if (Intent.Packages != null)
                {
                    var packages = new List<BuyToUnlockData.DepositPackage>(Intent.Packages);
                    packages.Insert(itemIndex, depositPackage);

                    View.SetIntent(new BuyToUnlockOfferPopupViewIntent
                    {
                        EndAt = tempIntent.EndAt, 
                        Assets = tempIntent.AssetsData,
                        Packages = packages,
                    });

                    View.UpdatePackages(new[] { itemIndex });
                }

                // The shuffle plays over that shifted layout; then the real refreshed list is set
                // and every slot re-initialized before the idle clip. A null list updates no slot.
                await View.ShuffleItemsAnimation();

                View.SetIntent(new BuyToUnlockOfferPopupViewIntent
                {
                    EndAt = Intent.EndAt, 
                    Assets = Intent.AssetsData,
                    Packages = Intent.Packages,
                });

                View.UpdatePackages();
                await View.ResetShuffledItemsAnimation();

                await LazySingleton<StampsManager>.Instance.TryToShowStampsPopup("buy_to_unlock", false);
            }
            
            // Cleared only after all animations and the stamps popup, whether or not the deposit
            // succeeded, so close clicks until then are ignored.
            _isPaymentProcessing = false;

            if (closeAfterFlow)
            {
                ClosePopupAsync().FireAndForget();
            }
        }

        /// <summary>
        /// A null result leaves Packages null, which the flow uses to decide whether to close.
        /// </summary>
        private async Task UpdateBuyToUnlockOffer()
        {
            var data = await LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.UpdateData();
            Intent.Packages = data?.Packages;
        }

        private void ShowTooltip(int itemIndex)
        {
            _tooltipLocalCts = new CancellationTokenSource();
            _tooltipLinkedCts = CancellationTokenSource.CreateLinkedTokenSource(_tooltipLocalCts.Token, GameServiceManager.Instance.AppCloseCT);

            View.ShowTooltip(_tooltipLinkedCts.Token, itemIndex);
        }

        private void OnCloseClicked()
        {
            if (_isPaymentProcessing)
            {
                return;
            }

            ClosePopupAsync().FireAndForget();
        }

        /// <summary>
        /// Completes only after the view has closed, so callers get _purchased once the popup is
        /// gone.
        /// </summary>
        private async Task ClosePopupAsync()
        {
            LazySingleton<DepositPackageManager>.Instance.TrackClosePopupEvent("buy_to_unlock");

            await CloseAsync();
            Complete(_purchased);
        }

        /// <summary>
        /// The view has already hidden the input blocker; cancelling ends its tooltip wait, which
        /// toggles the tooltip off.
        /// </summary>
        private void OnInputBlockerClicked()
        {
            _tooltipLocalCts?.Cancel();
        }

        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
