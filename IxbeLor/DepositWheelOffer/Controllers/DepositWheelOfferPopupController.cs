/*
 * Runs a popup that sells a deposit and then spins a prize wheel. Showing it logs a view and
 * builds the view intent from the offer data. The main button either starts the payment flow or
 * claims a reward that was already won, and closing completes navigation with a bool. Between
 * payment and claim, the offer id, action token and winning slot index are kept in Preferences, so
 * a wheel marked as spun can be claimed when shown again. Two flags stop repeat taps from starting
 * a second payment or claim while one is awaited.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.PackageHelpers;
using IxbeLor.DepositWheelOffer.Views;
using IxbeLor.Features.DepositWheelOffer.Data;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.DepositWheelOffer.Controllers
{
    /// <summary>
    /// Carries the offer data that Show reads through Intent once SetControllerIntent has stored
    /// it.
    /// </summary>
    public class DepositWheelOfferPopupControllerIntent {
        public DepositWheelOfferData DepositWheelOfferData;
    }
    
    public class DepositWheelOfferPopupController : NavViewControllerWithResult<DepositWheelOfferPopupView, DepositWheelOfferPopupControllerIntent, DepositWheelOfferPopupViewIntent, bool>, IAppLaunchFloatingStatusUpdateTrigger
    {
        private bool _isPaymentProcessing;
        private bool _isWheelSpinned;
        private bool _isClaimStarted;
        /// <summary>
        /// Regenerated on every Show and passed into the payment flow, so each display of the popup
        /// gets its own deposit session id.
        /// </summary>
        private string _depositSessionID;
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.DepositWheelOffer;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseClicked += OnCloseClicked;
            View.MainButtonClicked += OnMainButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseClicked -= OnCloseClicked;
            View.MainButtonClicked -= OnMainButtonClicked;
        }
        
        public override void Show(object intent)
        {
            _depositSessionID = Guid.NewGuid().ToString();
            // Must run before any Intent access below, which reads the newly stored offer data.
            SetControllerIntent(intent);
            LazySingleton<DepositPackageManager>.Instance.TrackViewedPopupEvent(Intent.DepositWheelOfferData.DepositId, "deposit_wheel");
            _isClaimStarted = false;
            _isPaymentProcessing = false;
            // Set from the offer data at first and flipped after a successful spin; it decides
            // which path the main button takes.
            _isWheelSpinned = Intent.DepositWheelOfferData.IsSpinned;
            NotifyAppLaunchFloatingStatusChanged(Intent.DepositWheelOfferData.DepositId);
            ShowView(new DepositWheelOfferPopupViewIntent()
            {
                EndAt = Intent.DepositWheelOfferData.EndAt,
                DepositWheelItems = Intent.DepositWheelOfferData.Items,
                CashAmount = Intent.DepositWheelOfferData.DepositAmount,
                IsWheelSpined = _isWheelSpinned,
                RewardAmount = Intent.DepositWheelOfferData.RewardAmount,
                WinItemIndex = LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferWinItemIndex,
            });
        }
        
        private void OnMainButtonClicked()
        {
            View.DisableMainButtonReflection();
            if (!_isWheelSpinned)
            {
                StartDepositFlow().FireAndForget();
            }
            else
            {
                ClaimRewardsAndClose().FireAndForget();
            }
        }

        private async Task ClaimRewardsAndClose()
        {
            // Ignores repeat taps while a claim and close are still awaited.
            if (_isClaimStarted)
            {
                return;
            }
            _isClaimStarted = true;
            await ClaimRewards();
            // The popup closes with true even when the claim failed.
            await ClosePopupAsync(true);
            _isClaimStarted = false;
        }

        private async Task ClaimRewards()
        {
            var claimRewardsResult = await LazySingleton<DepositingCashManager>.Instance.ClaimDepositRewards(
                DepositPackageType.Wheel, LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferId,
                LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferActionToken);
            
            // Pending values are cleared only on a claim with no error and non-null data;
            // otherwise they stay in Preferences for a later attempt.
            if (claimRewardsResult.InternalError == null
                && claimRewardsResult.Response.Data != null)
            {
                LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferId = string.Empty;
                LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferActionToken = string.Empty;
                LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferWinItemIndex = 0;
            }
        }


        private async Task StartDepositFlow()
        {
            // Ignores taps while a payment is in progress.
            if (_isPaymentProcessing)
            {
                return;
            }

            // Zeros fill the other numeric arguments of the click event.
            LazySingleton<DepositPackageManager>.Instance.TrackDepositClickEvent("deposit_wheel", Intent.DepositWheelOfferData.DepositAmount, 0, 0, 0);
            _isPaymentProcessing = true;
            GetSettingsResponse.CommonData settings = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
            DepositResultData depositResult;
            // Without settings the result counts as failed, so no spin happens and only the flag
            // is reset.
            if (settings == null)
            {
                depositResult = DepositResultData.Failed();
            }
            else
            {
                DepositInformationData information = new(
                    Intent.DepositWheelOfferData.DepositId,
                    Intent.DepositWheelOfferData.DepositAmount,
                    0,
                    0,
                    LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    settings.IsAmexAvailable,
                    "deposit_wheel",
                    settings.PaymentSystemTypes,
                    _depositSessionID,
                    isRandomBonus: true);
                // Popup content is hidden while the payment flow runs and shown again when it
                // returns.
                View.SetHiddenContent(true);
                depositResult = await LazySingleton<DepositingCashManager>.Instance
                    .StartPaymentFlow(information);
                View.SetHiddenContent(false);
            }

            
            if (depositResult.IsSuccess)
            {
                // The claim data is saved before the spin starts, so a claim can still happen if
                // the popup is interrupted during the animation.
                LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferId = Intent.DepositWheelOfferData.DepositId;
                LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferActionToken = depositResult.ActionToken;
                // The spin starts before the outcome is fetched and keeps running until StopSpin
                // lands it on a slot.
                await View.StartSpin(250);
                DepositWheelOfferData depositData = await (LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper as DepositWheelOfferHelper).GetUnclaimedDepositWheelOfferData(Intent.DepositWheelOfferData.DepositId, depositResult.ActionToken);
                if (depositData != null)
                {
                    // Several slots may show the same prize, so one matching slot is chosen at
                    // random. Number is 1-based, so slot Number 3 becomes index 2.
                    var winItemsList = Intent.DepositWheelOfferData.Items.FindAll(item => item.BonusCashPrize == depositData.RewardAmount);
                    int indexOfWinItem = winItemsList[UnityEngine.Random.Range(0, winItemsList.Count)].Number - 1;
                    await View.StopSpin(depositData.RewardAmount, indexOfWinItem, 250);
                    // The next main button press takes the claim path.
                    _isWheelSpinned = true;
                    LazySingleton<Preferences>.Instance.UnclaimedDepositWheelOfferWinItemIndex = indexOfWinItem;
                }
                else
                {
                    // If no unclaimed offer data comes back, the popup closes with true.
                    await ClosePopupAsync(true);
                }
            }
         
            // Also reached after a failed payment, so the button can start the deposit flow again.
            _isPaymentProcessing = false;
        }

        private void OnCloseClicked()
        {
            LazySingleton<DepositPackageManager>.Instance.TrackClosePopupEvent("deposit_wheel");
            // Closing with the X button completes the popup with false.
            ClosePopupAsync(result: false).FireAndForget();
        }

        private async Task ClosePopupAsync(bool result)
        {
            await CloseAsync();
            // The result is reported only after the close animation has finished.
            Complete(result);
        }

        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            // Reports this popup type and offer id to the launch popup ordering manager.
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
