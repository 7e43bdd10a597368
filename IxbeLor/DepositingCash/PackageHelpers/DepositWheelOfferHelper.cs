/*
 * Fetches the deposit wheel offer from the depositing cash manager, maps its wheel items into
 * DepositWheelOfferData and shows it in a popup, then refreshes the wallet and tries the stamps
 * popup. A second path handles an unclaimed wheel reward: Preferences values decide whether it
 * runs, the unclaimed product is fetched, a winning slot is chosen once and stored in Preferences,
 * and the same popup controller shows that data. The regular popup is held back while an unclaimed
 * reward is pending, so both paths depend on the same Preferences state. Errors are logged and
 * become null data, or a call to HideFloating.
 */
using JetBrains.Annotations;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Features.DepositWheelOffer.Data;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositWheelOffer.Controllers;
using IxbeLor.Stamps.Managers;
using IxbeLor.UserWallet.Managers;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.PackageHelpers
{
    public class DepositWheelOfferHelper : DepositPackageHelper<DepositWheelOfferData, bool>
    {
        /// <summary>
        /// True only when DataObject and its Items are non-null and Items has at least one entry.
        /// </summary>
        public override bool HasValidData => DataObject?.Items?.IsNullOrEmpty() == false;

        protected override async Task<bool> ShowPopup()
        {
            // A stored unclaimed id or a pending check flag means the unclaimed path owns the
            // popup, so the regular offer returns false without showing anything.
            if (Preferences.Instance.UnclaimedDepositWheelOfferId.IsNullOrEmpty() == false || Preferences.Instance.ShouldCheckForUnclaimedReward)
            {
                return false;
            }

            var popupTask = PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DepositWheelOfferPopupController, bool>(new DepositWheelOfferPopupControllerIntent()
            {
                DepositWheelOfferData = DataObject
            });
            bool showedSomething = await popupTask;
            // On a true result the wallet is refreshed, the stamps popup is tried and UpdateData
            // reloads the offer, in that order.
            if (showedSomething == true)
            {
                await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "pop_up");
                await LazySingleton<StampsManager>.Instance.TryToShowStampsPopup("deposit_wheel", false);
                await UpdateData();
            }
            return showedSomething;
        }

        protected override async Task<DepositWheelOfferData> GetData()
        {
            try
            {
                var productsResponse = await LazySingleton<DepositingCashManager>.Instance.GetProductsAsync(DepositPackageType.Wheel);
                // Throwing here sends an internal error to the catch below, which logs it and
                // returns null, the same result as having no wheel offer.
                if (productsResponse.InternalError != null)
                {
                    throw new Exception("productsResponse.InternalError != null");
                }
                // Only the first Wheel-type product is used; a null Data list also leads to null.
                var depositWheel = productsResponse.Response.Data?.FirstOrDefault(offer => offer.PackageType == DepositPackageType.Wheel);
                if (depositWheel == null)
                {
                    return null;
                }

                var wheelInfo = depositWheel.WheelInfo;
                var depositWheelItems = wheelInfo.Items.Select(item => new DepositWheelItemData(item.OrderIndex, item.Reward.Amount, item.Color)).ToList();
                // The regular offer passes an empty string, false and 0 as the last three
                // arguments, where the unclaimed path passes the action token, true and the second
                // reward amount.
                var depositWheeOfferData = new DepositWheelOfferData(
                    depositWheel.Id,
                    (DateTime)depositWheel.EndAt,
                    depositWheel.CashAmount,
                    depositWheelItems,
                    string.Empty,
                    false,
                    0);
                return depositWheeOfferData;
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                return null;
            }
        }

        [ItemCanBeNull]
        public async Task<DepositWheelOfferData> GetUnclaimedDepositWheelOfferData(string depositId, string actionToken)
        {
            try
            {
                // A specific deposit is queried only when both depositId and actionToken are
                // non-empty; if either is missing, the general unclaimed query for Wheel is used.
                var unclaimedProductsResponse = depositId.IsNullOrEmpty() == false && actionToken.IsNullOrEmpty() == false
                    ? await LazySingleton<DepositingCashManager>.Instance.GetUnclaimedProductsResponseAsync(DepositPackageType.Wheel, depositId, actionToken)
                    : await LazySingleton<DepositingCashManager>.Instance.GetUnclaimedProductsResponseAsync(DepositPackageType.Wheel);
                if (unclaimedProductsResponse.InternalError != null)
                {
                    throw new Exception("unclaimedProductsResponse.InternalError != null");
                }
                // The check flag is cleared only after a response without an internal error, so a
                // failed request leaves it set for the next call.
                Preferences.Instance.ShouldCheckForUnclaimedReward = false;
                if (unclaimedProductsResponse.Response.Data.IsNullOrEmpty())
                {
                    return null;
                }
                // Only the first unclaimed entry is used. Rewards[0] and Rewards[1] are read by
                // index, so fewer than two rewards throws; the catch logs it and returns null.
                var unclaimedDepositData = unclaimedProductsResponse.Response.Data.First();
                var depositWheelItems = unclaimedDepositData.WheelInfo.Items.Select(item => new DepositWheelItemData(item.OrderIndex, item.Reward.Amount, item.Color)).ToList();
                var depositWheeOfferData = new DepositWheelOfferData(
                    unclaimedDepositData.Id,
                    default,
                    unclaimedDepositData.Rewards[0].Amount,
                    depositWheelItems,
                    unclaimedDepositData.ActionToken,
                    true,
                    unclaimedDepositData.Rewards[1].Amount);
                return depositWheeOfferData;
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                return null;
            }
        }

        public async Task TryToShowUnclaimedDepositWheelOffer()
        {
            try
            {
                if (Preferences.Instance.UnclaimedDepositWheelOfferId.IsNullOrEmpty() == false || Preferences.Instance.ShouldCheckForUnclaimedReward)
                {
                    var depositWheeOfferData = await GetUnclaimedDepositWheelOfferData(
                    Preferences.Instance.UnclaimedDepositWheelOfferId,
                    Preferences.Instance.UnclaimedDepositWheelOfferActionToken);
                    // With no unclaimed data, the error is logged and the regular popup is
                    // attempted instead.
                    if (depositWheeOfferData == null)
                    {
                        Debug.LogError("Unclaimed depositWheel offer is empty");
                        await TryToShowPopup(false);
                    }
                    else
                    {
                        // A win slot is chosen only when no id is stored yet, so reopening the
                        // same unclaimed reward reuses the stored index.
                        if (Preferences.Instance.UnclaimedDepositWheelOfferId.IsNullOrEmpty())
                        {
                            // Candidates are the slots whose BonusCashPrize equals RewardAmount;
                            // Random.Range with int bounds excludes the upper bound, so any
                            // candidate can be picked. With no match the list is empty and
                            // indexing throws, which reaches the catch below.
                            var itemsWithBonusCash = depositWheeOfferData.Items.FindAll(item => item.BonusCashPrize == depositWheeOfferData.RewardAmount);
                            var targetItem = itemsWithBonusCash[UnityEngine.Random.Range(0, itemsWithBonusCash.Count)];
                            // Number is 1-based, so a slot numbered 3 is stored as index 2.
                            var targetItemIndex = targetItem.Number - 1;
                            Preferences.Instance.UnclaimedDepositWheelOfferId = depositWheeOfferData.DepositId;
                            Preferences.Instance.UnclaimedDepositWheelOfferActionToken = depositWheeOfferData.ActionToken;
                            Preferences.Instance.UnclaimedDepositWheelOfferWinItemIndex = targetItemIndex;
                        }

                        var popupTask = PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DepositWheelOfferPopupController, bool>(new DepositWheelOfferPopupControllerIntent()
                        {
                            DepositWheelOfferData = depositWheeOfferData
                        });
                        bool showedSomething = await popupTask;
                        // Unlike ShowPopup, this path does not call UpdateData after a true
                        // result.
                        if (showedSomething == true)
                        {
                            await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "pop_up");
                            await LazySingleton<StampsManager>.Instance.TryToShowStampsPopup("deposit_wheel", false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                // Any exception in the unclaimed flow is logged and the floating element is
                // hidden.
                HideFloating();
            }
        }
    }
}
