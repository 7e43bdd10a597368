/*
 * Manages bonus gifts: fetches them from the server, shows each as a popup one after another, and
 * keeps pending gifts as three boolean flags in Preferences. Init must run before any server call
 * because it creates both services. Each popup is awaited through a TaskCompletionSource that its
 * controller completes, so gifts appear in sequence. After the gifts, a progression menu with an
 * XP tooltip may open when a certain gift was offered and the user's level matches. Flags are
 * written by StoreBonusGifts and cleared one at a time by ResetBonusGift when a gift is collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Controllers;
using IxbeLor.BonusGift.Data;
using IxbeLor.Bonuses.Communication;
using IxbeLor.CashBox.Controllers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Managers;
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.BonusGift.Managers
{
    public class BonusGiftManager : LazySingleton<BonusGiftManager>
    {
        private BonusService _service;
        private ProgressionService _progressionService;
        /// <summary>
        /// True when any of the three preference flags is set.
        /// </summary>
        public bool IsAvailableStoredGifts => StoredBonusGifts().Length > 0;
        /// <summary>
        /// The tooltip is shown only when the user's progression level equals this value.
        /// </summary>
        private const int CurrentUserProgressionLevelToShowTooltip = 1;

        public void Init(CancellationToken cancellationToken)
        {
            _service = new BonusService(cancellationToken);
            _progressionService = new ProgressionService(cancellationToken);
        }

        /// <summary>
        /// Example: with fromLocalStoredData false, the server returns
        /// [FirstTournamentAsNonDepositorGift] and no flags are stored, so the tooltip flag becomes
        /// true and then depends on the level check. With fromLocalStoredData true only stored
        /// gifts are shown.
        /// </summary>
        public async Task TryToShowBonusGiftsAsync(bool fromLocalStoredData = false)
        {
            var showProgressionMenuXpTooltip = false;
            var rewardTypeToShowXpTooltip = BonusGiftType.FirstTournamentAsNonDepositorGift;

            if (!fromLocalStoredData)
            {
                // A null array makes the overload ask for all three default gift types and show
                // the ones returned.
                var bonusGifts = await TryToShowBonusGiftsAsync(null);
                if (!bonusGifts.IsNullOrEmpty())
                    showProgressionMenuXpTooltip = bonusGifts.Contains(rewardTypeToShowXpTooltip);
            }

            var storedBonusGifts = StoredBonusGifts();

            if (!storedBonusGifts.IsNullOrEmpty())
            {
                // When stored gifts exist this overwrites, rather than adds to, the value taken
                // from the server result.
                showProgressionMenuXpTooltip = storedBonusGifts.Contains(rewardTypeToShowXpTooltip);

                foreach (var type in storedBonusGifts)
                {
                    await ShowGiftBonusAsync(type);
                }
            }

            if (showProgressionMenuXpTooltip)
            {
                var progression = await _progressionService.GetProgression();
                // Any null along the response chain makes the comparison false, so no tooltip.
                showProgressionMenuXpTooltip = progression.Response?.Data?.UserProgression?.Level == CurrentUserProgressionLevelToShowTooltip;
            }

            if (showProgressionMenuXpTooltip)
            {
                ShowProgressionMenuXpTooltip();
            }
        }

        public async Task<List<BonusGiftType>> TryToShowBonusGiftsAsync(BonusGiftType[] types)
        {
            try
            {
                // A null or empty array selects the three known gift types.
                var bonusGiftTypes = types.IsNullOrEmpty()
                    ? new[]
                    {
                        BonusGiftType.ChurnPreventionAsDepositorGift,
                        BonusGiftType.FirstTournamentAsNonDepositorGift,
                        BonusGiftType.OnboardingCashBoxGift
                    }
                    : types;

                var gifts = await GetBonusGiftsAsync(bonusGiftTypes);
                // A null message means nothing to show, and the caller sees null.
                if (gifts == null)
                    return null;
                // Each popup is awaited before the next one opens.
                if (!gifts.Response.Data.IsNullOrEmpty())
                    foreach (var dto in gifts.Response.Data)
                    {
                        await ShowGiftBonusAsync(dto.Type);
                    }

                // Returns the types the server offered, or null when Data is null.
                return gifts?.Response.Data?.Select(dto => dto.Type).ToList();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, and the method returns null, which callers
                // treat as no gifts through IsNullOrEmpty.
                Debug.LogError(e);
            }

            return null;
        }

        public async Task<ServerResponseMessage<BonusGiftsResponse>> GetBonusGiftsAsync(BonusGiftType[] types)
        {
            return await _service.GetBonusGifts(types);
        }

        public async Task<ServerResponseMessage<BonusGiftRewardsResponse>> ClaimBonusGiftAsync(BonusGiftType type)
        {
            return await _service.PostBonusGiftsClaim(type);
        }

        public void StoreBonusGifts(List<BonusGiftDto> bonusGifts)
        {
            // A null or empty list leaves every stored flag unchanged.
            if (bonusGifts.IsNullOrEmpty())
                return;

            var types = bonusGifts.Select(item => item.Type).ToArray();
            StoreBonusGifts(types);
        }

        /// <summary>
        /// Every flag is overwritten, so a type missing from the array clears its flag. Example:
        /// [OnboardingCashBoxGift] sets CashBoxBonusGiftShown true and the other two false.
        /// </summary>
        public void StoreBonusGifts(BonusGiftType[] types)
        {
            Preferences.Instance.FirstTournamentAsNonDepositorGiftShown =
                types.Contains(BonusGiftType.FirstTournamentAsNonDepositorGift);

            Preferences.Instance.ChurnPreventionAsDepositorGiftShown =
                types.Contains(BonusGiftType.ChurnPreventionAsDepositorGift);

            Preferences.Instance.CashBoxBonusGiftShown =
                types.Contains(BonusGiftType.OnboardingCashBoxGift);
        }

        public void ResetBonusGift(BonusGiftType bonusGiftType)
        {
            // Types other than these three change nothing.
            switch (bonusGiftType)
            {
                case BonusGiftType.FirstTournamentAsNonDepositorGift:
                    Preferences.Instance.FirstTournamentAsNonDepositorGiftShown = false;
                    break;
                case BonusGiftType.ChurnPreventionAsDepositorGift:
                    Preferences.Instance.ChurnPreventionAsDepositorGiftShown = false;
                    break;
                case BonusGiftType.OnboardingCashBoxGift:
                    Preferences.Instance.CashBoxBonusGiftShown = false;
                    break;
            }
        }

        /// <summary>
        /// Flags are read in a fixed order, so stored gifts always appear in this order.
        /// </summary>
        private BonusGiftType[] StoredBonusGifts()
        {
            var list = new List<BonusGiftType>();

            if (Preferences.Instance.FirstTournamentAsNonDepositorGiftShown)
                list.Add(BonusGiftType.FirstTournamentAsNonDepositorGift);

            if (Preferences.Instance.ChurnPreventionAsDepositorGiftShown)
                list.Add(BonusGiftType.ChurnPreventionAsDepositorGift);

            if (Preferences.Instance.CashBoxBonusGiftShown)
                list.Add(BonusGiftType.OnboardingCashBoxGift);

            return list.ToArray();
        }

        private async Task ShowGiftBonusAsync(BonusGiftType type)
        {
            // The popup controller completes this task on claim or cancel; awaiting it holds the
            // caller until then.
            var tcs = new TaskCompletionSource<bool>();
            // The same event name is logged whatever the gift type.
            Analytics.Instance.LogEvent("unlocked_cash_box");

            // The onboarding cash box gift uses its own popup controller; every other type uses
            // the generic bonus-gift popup.
            if (type == BonusGiftType.OnboardingCashBoxGift)
            {
                PopupNavManager.Instance.ShowPopup<BonusCashBoxPopupController>(new BonusCashBoxPopupControllerIntent
                {
                    tcs = tcs
                });
            }
            else
            {
                PopupNavManager.Instance.ShowPopup<BonusGiftPopupController>(new BonusGiftPopupControllerIntent
                {
                    tcs = tcs,
                    BonusGiftType = type
                });
            }

            await tcs.Task;
        }

        private void ShowProgressionMenuXpTooltip()
        {
            // Started without awaiting, so the caller returns while the menu is still open; with
            // no next-level reward the intent falls back to RewardType.Nothing and zero.
            PopupNavManager.Instance.ShowPopupAndWaitResultAsync<ProgressionMenuPopupController, bool>(new ProgressionMenuPopupControllerIntent
            {
                Tooltip = ProgressionMenuPopupTooltip.XpTooltip,
                RewardType = LazySingleton<ProgressionManager>.Instance.UserProgression.NextLevelReward?.RewardType ?? RewardType.Nothing,
                RewardAmount = LazySingleton<ProgressionManager>.Instance.UserProgression.NextLevelReward?.Amount ?? decimal.Zero,
            }).FireAndForget();
        }
    }
}
