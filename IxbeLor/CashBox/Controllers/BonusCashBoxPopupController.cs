/*
 * Runs the onboarding cash box popup. A collect click claims the onboarding cash box gift once per
 * showing. On success it logs an analytics event, closes the popup, refreshes the wallet and
 * reports true through the intent's completion source. Claim errors go to the error handler with
 * retry and cancel choices, while cancellation or an exception closes the popup and reports false.
 */
using System.Threading.Tasks;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Data;
using IxbeLor.BonusGift.Managers;
using IxbeLor.CashBox.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.CashBox.Controllers
{
    public class BonusCashBoxPopupControllerIntent
    {
        public TaskCompletionSource<bool> tcs;
    }
    public class BonusCashBoxPopupController : NavViewController<BonusCashBoxPopupView, BonusCashBoxPopupControllerIntent, EmptyIntent>
    {
        private const BonusGiftType BonusGiftType = IxbeLor.BonusGift.Data.BonusGiftType.OnboardingCashBoxGift;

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
            // Blocks repeated clicks from starting a second claim; Show re-arms it each time the
            // popup opens.
            if(!_canClaim) return;
            _canClaim = false;

            // Resets the manager's state for this gift before the claim is sent.
            BonusGiftManager.Instance.ResetBonusGift(BonusGiftType.OnboardingCashBoxGift);
            
            // Not awaited; ClaimBonusGiftAsync catches its own exceptions.
            ClaimBonusGiftAsync();
        }

        public override void Show(object intent)
        {
            base.Show(intent);
            _canClaim = true;
        }

        private async Task ClaimBonusGiftAsync()
        {
            try
            {
                var claimResult = await BonusGiftManager.Instance.ClaimBonusGiftAsync(BonusGiftType.OnboardingCashBoxGift);
                if (claimResult.InternalError.HasValue)
                {
                    // Retry reruns this whole method and cancel closes with false; _canClaim stays
                    // false either way.
                    ErrorHandler.HandleError(claimResult.InternalError.Value, () => ClaimBonusGiftAsync(), () => CancelClaimAsync());
                    return;
                }

                Analytics.Instance.LogEvent("collected_cash_box");
                
                CloseAsync();

                // The completion source is set to true only after the wallet refresh finishes.
                await UserWalletManager.Instance.UpdateUserWallet(true, "home");
                
                Intent.tcs?.TrySetResult(true);
            }
            catch (System.Exception e)
            {
                CancelClaimAsync();
                Debug.LogError(e);
            }
        }

        private async Task CancelClaimAsync()
        {
            await CloseAsync();
            Intent.tcs?.TrySetResult(false);
        }

        private bool _canClaim = true;
    }
}
