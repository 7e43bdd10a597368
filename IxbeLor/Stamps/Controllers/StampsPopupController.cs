/*
 * Handles the action button of the stamps popup. On a click it reads the current cash, bonus cash
 * and virtual currency balances and the XP, then logs a completed deposit event for the stamp
 * card. It logs a second, collected event when the card is full, and then closes the popup and
 * completes its result with true.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.UI;
using IxbeLor.Progression.Managers;
using IxbeLor.Stamps.Views;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.Stamps.Controllers
{
    public partial class StampsPopupController : NavViewControllerWithResult<StampsPopupView, StampsPopupControllerIntent, bool>
    {
        /// <summary>
        /// Pairs with UnsubscribeFromEvents, so OnActionClicked is attached once per subscription
        /// cycle.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ActionClicked += OnActionClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ActionClicked -= OnActionClicked;
        }

        /// <summary>
        /// Balances are read once and reused for both events, so both events log the same numbers.
        /// </summary>
        private async void OnActionClicked()
        {
            var cashAmount = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash);
            var bonusCashAmount = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash);
            var virtualCurrencyAmount = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency);
            var currentLevelValue = LazySingleton<ProgressionManager>.Instance.UserProgression.CurrentXp;

            Core.Common.MonoSingleton<Analytics>.Instance.LogEvent(
                AnalyticsEventType.completed,
                AnalyticsItemBlockType.stamp,
                AnalyticsActionType.deposit,
                Intent.ActiveUserStampsData.CountOfStamps.ToString(),
                Intent.DepositPackageName,
                AnalyticsCurrencyType.credit,
                null,
                $"{cashAmount}",
                $"{bonusCashAmount}",
                $"{virtualCurrencyAmount}",
                $"{currentLevelValue}");
            
            // A card is full when every stamp is collected. For example, CountOfStamps 5 with
            // CollectedStamps 5 logs the extra event, but 4 of 5 does not.
            if (Intent.ActiveUserStampsData.CountOfStamps == Intent.ActiveUserStampsData.CollectedStamps)
            {
                Core.Common.MonoSingleton<Analytics>.Instance.LogEvent(
                    AnalyticsEventType.collected,
                    AnalyticsItemBlockType.stamps_card,
                    AnalyticsActionType.deposit,
                    Intent.ActiveUserStampsData.CollectedStamps.ToString(),
                    Intent.DepositPackageName,
                    AnalyticsCurrencyType.credit,
                    null,
                    $"{cashAmount}",
                    $"{bonusCashAmount}",
                    $"{virtualCurrencyAmount}",
                    $"{currentLevelValue}");
            }
            
            // The result is completed only after CloseAsync has been awaited.
            await CloseAsync();
            Complete(true);
        }
    }
}
