/*
 * Runs the bonus-gift popup, letting the user claim the gift named in the intent. One collect per
 * showing clears the stored gift flag, claims on the server, then closes, refreshes the wallet and
 * logs analytics. Errors lead to retry or a cancel path. Intent.tcs gets true on success or false
 * on cancel, which lets an awaiting caller move on. Show re-arms the single-claim guard each time
 * the popup opens.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Managers;
using IxbeLor.BonusGift.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.CrashlyticsManagement;
using IxbeLor.Managers;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.BonusGift.Controllers
{
    public class BonusGiftPopupController : NavViewController<BonusGiftPopupView, BonusGiftPopupControllerIntent, BonusGiftPopupViewIntent>
    {
        /// <summary>
        /// Stops repeated taps from sending more than one claim per showing.
        /// </summary>
        private bool _canClaim = true;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CollectClicked += OnCollectClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CollectClicked -= OnCollectClicked;
        }

        private void OnCollectClicked()
        {
            if (!_canClaim)
                return;
            _canClaim = false;
            // The stored flag is cleared before the server answers, so even a failed claim stops
            // this gift from being offered again from stored data.
            LazySingleton<BonusGiftManager>.Instance.ResetBonusGift(Intent.BonusGiftType);
            ClaimBonusGiftAsync().FireAndForget();
        }

        public override void Show(object intent)
        {
            base.Show(intent);
            Analytics.Instance.LogEvent("viewed", "pop_up", "home", "bonus_gift");
            _canClaim = true;
        }

        private async Task ClaimBonusGiftAsync()
        {
            try
            {
                var responseResult = await LazySingleton<BonusGiftManager>.Instance.ClaimBonusGiftAsync(Intent.BonusGiftType);

                if (responseResult.InternalError != null)
                {
                    // The retry action calls this method directly, skipping the _canClaim guard;
                    // the cancel action closes the popup and completes tcs with false.
                    ErrorHandler.HandleError((InternalError)responseResult.InternalError, () => ClaimBonusGiftAsync().FireAndForget(), () => CancelClaimAsync().FireAndForget());
                    return;
                }
                
                // Order: close, run OnClose, refresh the wallet, log amounts read after that
                // refresh, then complete tcs, so an awaiting caller resumes only after the wallet
                // update.
                Close();
                Intent.OnClose?.Invoke();
                await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet();
                Analytics.Instance.LogEvent("collected", "bonus_gift", "home", "bonus_gift", direction: "credit", realCash: $"{LazySingleton<UserWalletManager>.Instance.GetCashUpdateData().Amount}", token: $"{LazySingleton<UserWalletManager>.Instance.GetVirtualUpdateData().Amount}");
                Intent.tcs?.TrySetResult(true);
            }
            catch (Exception exception)
            {
                // Any exception, including one from the wallet refresh after the popup has closed,
                // takes the cancel path; TrySetResult there does nothing if tcs was already
                // completed.
                CancelClaimAsync().FireAndForget();
                CrashlyticsManager.Init().LogException(exception);
            }
        }

        private async Task CancelClaimAsync()
        {
            // The close is awaited before OnClose runs and tcs completes with false.
            await CloseAsync();
            Intent.OnClose?.Invoke();
            Intent.tcs?.TrySetResult(false);
        }
    }
}
