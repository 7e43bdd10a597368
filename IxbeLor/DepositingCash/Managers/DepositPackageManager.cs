/*
 * Decides when to fetch a deposit package and show a purchase popup for it, preloads offer data
 * for six offer kinds, and logs analytics for these popups. Most show flows take the same path:
 * gate checks on user state, wallet balance or Preferences, then GetProductsAsync for one
 * DepositPackageType, Find for the matching package, GetSettingsAsync for payment options, and
 * finally an awaited popup whose bool result is returned or recorded. Rotation and one-shot state
 * is kept in Preferences (personal offer counter, starter pack end date, last shown takeover and
 * tip types, keep playing template id) and in the in-memory _shouldShowStOffer flag. Clear drops
 * every cached offer and resets that flag, so the next preload fetches everything again. Startup
 * floating icons first wait for PreloadDataManager and then hand off to the matching helper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.BuyToUnlockOffer.Data;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Interfaces;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Interfaces;
using IxbeLor.DepositingCash.PackageHelpers;
using IxbeLor.EndlessDepositPackages.Data;
using IxbeLor.Features.App;
using IxbeLor.Features.DepositWheelOffer.Data;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using AppLaunchPopupType = IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType;
using Random = UnityEngine.Random;

namespace IxbeLor.DepositingCash.Managers
{
    /// <summary>
    /// Acts as a preloadable singleton and also as the data loader for the personal (Custom)
    /// package, which is why it implements IDataLoadHandler explicitly for itself.
    /// </summary>
    public class DepositPackageManager : PreloadableSingleton<DepositPackageManager>, IDataLoadHandler<GetProductsResponse.CommonData>
    {
        /// <summary>
        /// Starts as an empty lambda, so TryToShowStarterPackFloating can call Invoke with no null
        /// check even when nothing has subscribed.
        /// </summary>
        public event Action ShowStarterPackFloatingRequested = () => { };

        public const int LevelForUnlockDynamicDeposits = 4;
        /// <summary>
        /// Running low fires when the combined cash plus bonus cash falls below this value from a
        /// previous amount at or above it.
        /// </summary>
        private const int CashAmountForRunningLowDeposit = 3;
        /// <summary>
        /// Winner tips are considered only when a depositor's combined cash plus bonus cash is
        /// below this value.
        /// </summary>
        private const int CashAmountForWinnerTips = 3;
        /// <summary>
        /// Non-depositors see screen takeover offers only from this progression level upward.
        /// </summary>
        private const int LevelToUnlockStOffer = 2;

        /// <summary>
        /// Makes eligible screen takeover calls alternate between showing and skipping within a
        /// session. It is set false after a popup is shown, set back to true on the next eligible
        /// call that skips, and reset to true by Clear.
        /// </summary>
        private bool _shouldShowStOffer = true;
        /// <summary>
        /// Enum values are cached once. GetSTOfferTypeToShow indexes this array by
        /// (int)lastShownType + 1, so the stepping relies on the enum values being 0..n-1 in
        /// declared order.
        /// </summary>
        private readonly ScreenTakeoverOfferType[] _sTOfferTypes = (ScreenTakeoverOfferType[])System.Enum.GetValues(typeof(ScreenTakeoverOfferType));
        private readonly WinnerTipType[] _winnerTipTypes = (WinnerTipType[])System.Enum.GetValues(typeof(WinnerTipType));
        /// <summary>
        /// Each helper owns its own DataObject and LoadData. Only the generic interface views are
        /// public, so callers can read data and show floatings but cannot reach the concrete helper
        /// types, except for the deposit wheel, which is exposed as its concrete type.
        /// </summary>
        private BuyToUnlockOfferHelper BuyToUnlockOfferHelper { get; } = new();
        public IDepositPackageHelper<BuyToUnlockData, bool> BuyToUnlockDepositHelper => BuyToUnlockOfferHelper;
        private PickOneOfferHelper PickOneOfferHelper { get; } = new();
        public IDepositPackageHelper<PickOneOfferData, bool> PickOneDepositHelper => PickOneOfferHelper;
        private EndlessOfferHelper EndlessOfferHelper { get; } = new();
        public IDepositPackageHelper<EndlessPacksData, bool> EndlessDepositHelper => EndlessOfferHelper;
        private DynamicDepositHelper DynamicDepositOfferHelper { get; } = new();
        public IDepositPackageHelper<List<DynamicPackData>, bool> DynamicDepositHelper => DynamicDepositOfferHelper;
        private DepositWheelOfferHelper DepositWheelOfferHelper { get; } = new();
        public DepositWheelOfferHelper DepositWheelHelper => DepositWheelOfferHelper;
        /// <summary>
        /// Casts this object to its explicitly implemented interface. Without the cast, the class
        /// could not reach its own LoadData() and DataObject members from inside.
        /// </summary>
        private IDataLoadHandler<GetProductsResponse.CommonData> PersonalOfferDataPreloader => this;

        /// <summary>
        /// Holds the cached Custom package used when ShowPersonalOfferDeposit runs in the startup
        /// flow. It is null until a load succeeds with a Custom entry, and again after Clear.
        /// </summary>
        GetProductsResponse.CommonData IDataLoadHandler<GetProductsResponse.CommonData>.DataObject { get; set; }

        /// <summary>
        /// Fetches Custom packages and caches the first entry whose PackageType is Custom. If the
        /// response has an error or no data, the previous value is kept. If the list has no Custom
        /// entry, Find stores null. Exceptions are logged and swallowed, so this load never faults
        /// the preload.
        /// </summary>
        async Task IDataLoadHandler<GetProductsResponse.CommonData>.LoadData()
        {
            try
            {
                var result = await LazySingleton<DepositingCashManager>.Instance
                    .GetProductsAsync(DepositPackageType.Custom, String.Empty);
                if (result.InternalError == null && result.Response.Data != null)
                {
                    PersonalOfferDataPreloader.DataObject = result
                        .Response.Data?.Find(depositPackage =>
                            depositPackage.PackageType == DepositPackageType.Custom);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Nulls the personal cache and every helper's DataObject, so stale offers are not shown
        /// until they are loaded again. It also re-arms the screen takeover alternation so the next
        /// eligible call shows.
        /// </summary>
        public void Clear()
        {
            PersonalOfferDataPreloader.DataObject = null;
            DynamicDepositOfferHelper.DataObject = null;
            EndlessOfferHelper.DataObject = null;
            PickOneOfferHelper.DataObject = null;
            BuyToUnlockOfferHelper.DataObject = null;
            DepositWheelOfferHelper.DataObject = null;
            _shouldShowStOffer = true;
        }

        /// <summary>
        /// Starts all six loads at once and completes when every one has finished. Each load writes
        /// only its own DataObject, so the order in which they finish does not matter.
        /// </summary>
        protected override async Task PreloadData()
        {
            await Task.WhenAll(new List<Task>
            {
                LoadData(DepositPackageOfferDataType.Personal),
                LoadData(DepositPackageOfferDataType.DynamicDeposit),
                LoadData(DepositPackageOfferDataType.Endless),
                LoadData(DepositPackageOfferDataType.BuyToUnlock),
                LoadData(DepositPackageOfferDataType.PickOne),
                LoadData(DepositPackageOfferDataType.DepositWheel)
            });
        }

        /// <summary>
        /// Routes one offer kind to its loader. This lets a single kind be refreshed on its own; a
        /// type not listed here completes with no work.
        /// </summary>
        public async Task LoadData(DepositPackageOfferDataType type)
        {
            switch (type)
            {
                case DepositPackageOfferDataType.Personal:
                    await PersonalOfferDataPreloader.LoadData();
                    break;
                case DepositPackageOfferDataType.DynamicDeposit:
                    await DynamicDepositOfferHelper.LoadData();
                    break;
                case DepositPackageOfferDataType.Endless:
                    await EndlessOfferHelper.LoadData();
                    break;
                case DepositPackageOfferDataType.BuyToUnlock:
                    await BuyToUnlockOfferHelper.LoadData();
                    break;
                case DepositPackageOfferDataType.PickOne:
                    await PickOneOfferHelper.LoadData();
                    break;
                case DepositPackageOfferDataType.DepositWheel:
                    await DepositWheelOfferHelper.LoadData();
                    break;
            }
        }

        /// <summary>
        /// In the startup flow, the preloaded Custom package is used as is, with no network call.
        /// Otherwise a fresh Custom package is fetched, and an error or missing data returns false
        /// before any state changes.
        /// </summary>
        public async Task<bool> ShowPersonalOfferDeposit(bool isStartupFlow = false)
        {
            try
            {
                GetProductsResponse.CommonData personalOfferData;
                if (isStartupFlow)
                {
                    personalOfferData = PersonalOfferDataPreloader.DataObject;
                }
                else
                {
                    var result = await LazySingleton<DepositingCashManager>.Instance
                        .GetProductsAsync(DepositPackageType.Custom, String.Empty);
                    if (result.InternalError != null || result.Response.Data == null)
                    {
                        return false;
                    }

                    personalOfferData = result
                        .Response.Data?.Find(depositPackage =>
                            depositPackage.PackageType == DepositPackageType.Custom);
                }

                if (personalOfferData == null)
                {
                    return false;
                }

                // Rotates through three personal offer variants. For example, a stored value of 5
                // gives 5 % 3 = 2, so variant 2 is shown and 3 is stored; next time 3 % 3 = 0. The
                // cast assumes the first three DepositCustomPackType values are these variants.
                var currentPackType = LazySingleton<Preferences>.Instance.DepositPersonalOfferCurrentType % 3;
                var packType = (DepositCustomPackType)currentPackType;
                // Stores the reduced index plus one, which keeps the stored value in 1..3. The
                // counter advances before settings are fetched, so a failed settings call still
                // moves the rotation on.
                LazySingleton<Preferences>.Instance.DepositPersonalOfferCurrentType = currentPackType + 1;

                // Payment options come from settings. Without them the popup cannot be built, so
                // the method returns false.
                var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                if (settingsData == null)
                {
                    return false;
                }

                // Returns the popup's bool result. SourceForEvents tells analytics whether the
                // popup came from the landing (startup) flow or from home.
                return await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DepositCustomPackPopupController, bool>(
                    new DepositCustomPackPopupControllerIntent
                    {
                        PackType = packType,
                        ProductId = personalOfferData.Id,
                        DepositAmount = personalOfferData.CashAmount,
                        BonusAmount = personalOfferData.BonusCashAmount,
                        VirtualCurrencyAmount = personalOfferData.VirtualCurrencyAmount,
                        NewBalanceAmount = LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                        AvailablePaymentSystemTypes = settingsData.PaymentSystemTypes,
                        IsAmexAvailable = settingsData.IsAmexAvailable,
                        SourceForEvents = isStartupFlow ? "landing" : "home"
                    });
            }
            catch (Exception e)
            {
                // Any failure, whether in the network calls or the popup, is logged and reported
                // as not shown or not bought.
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Shows the starter pack when DepositingCashManager says it should, or when forceShow is
        /// set. The fallback gets tokens, templateId and null on every failure path, but not when
        /// the user simply declines. Returns true only on a purchase.
        /// </summary>
        public async Task<bool> TryToShowStarterPackDepositFlow(bool tokens, string templateId,
            Action<bool, string, Action> fallback, bool forceShow = false, bool isShowAfterOnboarding = false)
        {
            // If the gate is closed and forceShow is false, nothing is fetched, the fallback is
            // not called, and false is returned.
            if (LazySingleton<DepositingCashManager>.Instance.StarterPack.ShouldShow || forceShow)
            {
                var result = await LazySingleton<DepositingCashManager>.Instance
                    .GetProductsAsync(DepositPackageType.Starter, String.Empty);
                // A request error goes straight to the fallback with no preference change.
                if (result.InternalError != null)
                {
                    fallback?.Invoke(tokens, templateId, null);
                    return false;
                }

                if (result.Response.Data != null)
                {
                    var depositPackageRemote = result.Response.Data.Find(depositPackage =>
                        depositPackage.PackageType == DepositPackageType.Starter);

                    // A successful response with no Starter entry is recorded like a purchase, so
                    // DepositStarterPackPurchased becomes true and the fallback still runs.
                    if (depositPackageRemote == null)
                    {
                        fallback?.Invoke(tokens, templateId, null);
                        LazySingleton<Preferences>.Instance.DepositStarterPackPurchased = true;
                        return false;
                    }

                    var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                    if (settingsData == null)
                    {
                        fallback?.Invoke(tokens, templateId, null);
                        return false;
                    }

                    // A forced show does not consume the starter pack's shown marker. The marker
                    // is set before the popup opens, so closing the app mid-popup still counts as
                    // shown.
                    if (!forceShow)
                    {
                        LazySingleton<DepositingCashManager>.Instance.StarterPack.MarkPopupShown();
                    }

                    // The popup gets a countdown end from GetStarterPackTimerEndDate, which may
                    // create and save a new end date as a side effect.
                    var isPackPurchased = await PopupNavManager.Instance
                        .ShowPopupAndWaitResultAsync<DepositCustomPackPopupController, bool>(
                            new DepositCustomPackPopupControllerIntent
                            {
                                PackType = DepositCustomPackType.Starter,
                                ProductId = depositPackageRemote.Id,
                                DepositAmount = depositPackageRemote.CashAmount,
                                BonusAmount = depositPackageRemote.BonusCashAmount,
                                VirtualCurrencyAmount = depositPackageRemote.VirtualCurrencyAmount,
                                NewBalanceAmount = LazySingleton<UserWalletManager>.Instance
                                    .GetCashBalanceWithAddition,
                                AvailablePaymentSystemTypes = settingsData.PaymentSystemTypes,
                                IsAmexAvailable = settingsData.IsAmexAvailable,
                                SourceForEvents = "home",
                                TimerEndDate = GetStarterPackTimerEndDate(),
                                AppLaunchPopupType = AppLaunchPopupType.StarterPack,
                                IsShowAfterOnboarding = isShowAfterOnboarding
                            });

                    // Only a purchase sets DepositStarterPackPurchased. A decline falls through to
                    // return false with no fallback call.
                    if (isPackPurchased)
                    {
                        LazySingleton<Preferences>.Instance.DepositStarterPackPurchased = true;
                        return true;
                    }
                }
                else
                {
                    // A response with null Data is treated like an error, so the fallback is
                    // called.
                    fallback?.Invoke(tokens, templateId, null);
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps one stored countdown end while it is still in the future. Once it has passed, or
        /// was never set, a new end one day after now is computed, passed through Truncate with a
        /// one-second span, and saved immediately.
        /// </summary>
        public DateTime GetStarterPackTimerEndDate()
        {
            DateTime endDate;
            // For example, if the stored end is an hour from now, it is returned unchanged. If it
            // is already past, a new end at now plus one day replaces it.
            if (LazySingleton<Preferences>.Instance.DepositStarterPackEndDate > DateTime.UtcNow)
            {
                endDate = LazySingleton<Preferences>.Instance.DepositStarterPackEndDate;
            }
            else
            {
                endDate = DateTime.UtcNow.AddDays(1).Truncate(TimeSpan.FromSeconds(1));
                LazySingleton<Preferences>.Instance.DepositStarterPackEndDate = endDate;
                // Save persists the new end date, so the countdown continues across app restarts
                // instead of restarting each launch.
                LazySingleton<Preferences>.Instance.Save();
            }

            return endDate;
        }

        /// <summary>
        /// Shows a running low popup after a cash tournament when bonus gifts are not available.
        /// The popup result is ignored and errors are only logged.
        /// </summary>
        public async Task TryToShowRunningLowDeposit(bool isCashTournament, bool isBonusGiftsAvailable,
            decimal prevCashAmount)
        {
            if (!isCashTournament || isBonusGiftsAvailable)
            {
                return;
            }

            var totalBalance = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) +
                               LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash);
            // Fires only when the balance crossed the threshold downward. For example, prev 4.50
            // and now cash 1 + bonus 1.20 = 2.20 shows the popup. A prev of 2.50 skips it because
            // the balance was already low, and a total of exactly 3 skips it.
            if (totalBalance >= CashAmountForRunningLowDeposit || prevCashAmount < CashAmountForRunningLowDeposit)
            {
                return;
            }

            try
            {
                var result = await LazySingleton<DepositingCashManager>.Instance
                    .GetProductsAsync(DepositPackageType.RunningLow, String.Empty);
                if (result.InternalError == null && result.Response.Data != null)
                {
                    var depositPackageRemote = result.Response.Data.Find(depositPackage =>
                        depositPackage.PackageType == DepositPackageType.RunningLow);

                    // A response without a RunningLow entry, or with missing settings, ends
                    // silently and shows nothing.
                    if (depositPackageRemote == null)
                    {
                        return;
                    }

                    var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                    if (settingsData == null)
                    {
                        return;
                    }

                    await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DepositCustomPackPopupController, bool>(
                        new DepositCustomPackPopupControllerIntent
                        {
                            PackType = DepositCustomPackType.RunningLow,
                            ProductId = depositPackageRemote.Id,
                            DepositAmount = depositPackageRemote.CashAmount,
                            BonusAmount = depositPackageRemote.BonusCashAmount,
                            VirtualCurrencyAmount = depositPackageRemote.VirtualCurrencyAmount,
                            NewBalanceAmount = LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                            AvailablePaymentSystemTypes = settingsData.PaymentSystemTypes,
                            IsAmexAvailable = settingsData.IsAmexAvailable,
                            SourceForEvents = "home"
                        });
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Depositors get the missing something offer after the store. Everyone else gets the
        /// starter pack flow, which is not forced, with no fallback and no template.
        /// </summary>
        public async Task<bool> TryToShowHomeTabAfterStoreFlow()
        {
            return LazySingleton<UserManager>.Instance.IsDepositor
                ? await TryToShowMissingSomethingDepositFlow()
                : await TryToShowStarterPackDepositFlow(false, null, null);
        }

        /// <summary>
        /// Shows the missing something offer to a depositor when DepositingCashManager allows it.
        /// Returns true only when the pack is bought.
        /// </summary>
        public async Task<bool> TryToShowMissingSomethingDepositFlow()
        {
            if (LazySingleton<DepositingCashManager>.Instance.MissingSomething.ShouldShow)
            {
                // The shown marker is set before fetching, so a failed fetch or missing settings
                // still use up this showing.
                LazySingleton<DepositingCashManager>.Instance.MissingSomething.MarkPopupShown();

                var result = await LazySingleton<DepositingCashManager>.Instance
                    .GetProductsAsync(DepositPackageType.MissingSomething, String.Empty);

                if (result.Response.Data != null)
                {
                    var depositPackageRemote = result.Response.Data.Find(depositPackage =>
                        depositPackage.PackageType == DepositPackageType.MissingSomething);

                    if (depositPackageRemote != null)
                    {
                        var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();

                        if (settingsData != null)
                        {
                            var isPackPurchased = await PopupNavManager.Instance
                                .ShowPopupAndWaitResultAsync<DepositCustomPackPopupController, bool>(
                                    new DepositCustomPackPopupControllerIntent
                                    {
                                        PackType = DepositCustomPackType.MissingSomething,
                                        ProductId = depositPackageRemote.Id,
                                        DepositAmount = depositPackageRemote.CashAmount,
                                        BonusAmount = depositPackageRemote.BonusCashAmount,
                                        VirtualCurrencyAmount = depositPackageRemote.VirtualCurrencyAmount,
                                        NewBalanceAmount = LazySingleton<UserWalletManager>.Instance
                                            .GetCashBalanceWithAddition,
                                        AvailablePaymentSystemTypes = settingsData.PaymentSystemTypes,
                                        IsAmexAvailable = settingsData.IsAmexAvailable,
                                        SourceForEvents = "home"
                                    });

                            if (isPackPurchased)
                            {
                                // The purchase date is stored as a local calendar date
                                // (DateTime.Now.Date), not UTC.
                                LazySingleton<Preferences>.Instance.DepositMissingSomethingPackPurchaseDate =
                                    DateTime.Now.Date;
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // When the response has no MissingSomething entry,
                        // DepositStarterPackPurchased is set to true, the same flag used by the
                        // starter pack flow.
                        LazySingleton<Preferences>.Instance.DepositStarterPackPurchased = true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Waits for this manager's preload to finish, so subscribers that handle the event can
        /// read the loaded offer data, then raises the request for them to act on.
        /// </summary>
        public async Task TryToShowStarterPackFloating()
        {
            await WaitUntilPreloading();
            ShowStarterPackFloatingRequested.Invoke();
        }

        /// <summary>
        /// Screen takeover offers go only to non-depositors at level 2 or higher, and only on every
        /// other eligible call. Network or settings failures return false and leave
        /// _shouldShowStOffer true, so the next eligible call tries again.
        /// </summary>
        public async Task<bool> TryToShowScreenTakeoverOffer()
        {
            try
            {
                if (!LazySingleton<UserManager>.Instance.IsDepositor &&
                    LazySingleton<ProgressionManager>.Instance.UserProgression.Level >= LevelToUnlockStOffer)
                {
                    if (_shouldShowStOffer)
                    {
                        // Picks the takeover variant, then maps it to the package type to request.
                        // An unmapped variant would request DepositPackageType.None.
                        var stOfferTypeToShow = GetSTOfferTypeToShow();
                        var depositPackageType = GetDepositPackageType(stOfferTypeToShow);

                        var result = await LazySingleton<DepositingCashManager>.Instance
                            .GetProductsAsync(depositPackageType, String.Empty);
                        if (result.InternalError != null || result.Response.Data == null)
                        {
                            return false;
                        }

                        var personalOfferData = result
                            .Response.Data.Find(depositPackage =>
                                depositPackage.PackageType == depositPackageType);

                        if (personalOfferData == null)
                        {
                            return false;
                        }

                        var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                        if (settingsData == null)
                        {
                            return false;
                        }

                        var offerResult = await PopupNavManager.Instance
                            .ShowPopupAndWaitResultAsync<ScreenTakeoverOfferPopupController, bool>(
                                new ScreenTakeoverOfferPopupControllerIntent
                                {
                                    PackType = stOfferTypeToShow,
                                    ProductId = personalOfferData.Id,
                                    DepositAmount = personalOfferData.CashAmount,
                                    BonusAmount = personalOfferData.BonusCashAmount,
                                    VirtualCurrencyAmount = personalOfferData.VirtualCurrencyAmount,
                                    NewBalanceAmount = LazySingleton<UserWalletManager>.Instance
                                        .GetCashBalanceWithAddition,
                                    AvailablePaymentSystemTypes = settingsData.PaymentSystemTypes,
                                    IsAmexAvailable = settingsData.IsAmexAvailable,
                                    SourceForEvents = "home"
                                });
                        // The flag is cleared only after a popup was actually shown, so the next
                        // eligible call skips and re-arms it.
                        _shouldShowStOffer = false;

                        // Records the shown variant for sequential stepping. Once WelcomeOffer has
                        // been shown, AllSTOfferTypesWereShown latches to true; the guard keeps
                        // later shows of other variants from setting it back to false.
                        LazySingleton<Preferences>.Instance.STOfferTypeLastShown = (int)stOfferTypeToShow;
                        if (!LazySingleton<Preferences>.Instance.AllSTOfferTypesWereShown)
                        {
                            LazySingleton<Preferences>.Instance.AllSTOfferTypesWereShown =
                                stOfferTypeToShow == ScreenTakeoverOfferType.WelcomeOffer;
                        }

                        return offerResult;
                    }

                    // An eligible call made while the flag is false shows nothing but re-arms the
                    // flag, which produces the show, skip, show pattern.
                    _shouldShowStOffer = true;
                }

                return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Shows a winner tip only to depositors whose combined cash plus bonus cash is below 3.
        /// Returns the popup's result, which is named as whether a deposit flow was started.
        /// </summary>
        public async Task<bool> TryToShowWinnerTip()
        {
            var isDepositFlowStarted = false;
            if (LazySingleton<UserManager>.Instance.IsDepositor &&
                LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) +
                LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash) <
                CashAmountForWinnerTips)
            {
                // WinnerTipsAvailable alternates across qualifying calls. A call that finds it
                // false sets it to true and shows nothing. The next qualifying call clears it and
                // shows a tip, so at most every second qualifying call shows one.
                if (LazySingleton<Preferences>.Instance.WinnerTipsAvailable)
                {
                    LazySingleton<Preferences>.Instance.WinnerTipsAvailable = false;
                    var tipType = GetWinnerTipsTypeToShow();
                    isDepositFlowStarted = await PopupNavManager.Instance
                        .ShowPopupAndWaitResultAsync<WinnerTipsPopupController, bool>(
                            new WinnerTipsPopupControllerIntent
                            {
                                TipType = tipType
                            });

                    // The tip type is recorded after the popup closes, so the next tip picks a
                    // different type.
                    LazySingleton<Preferences>.Instance.WinnerTipsTypeLastShown = (int)tipType;
                }
                else
                {
                    LazySingleton<Preferences>.Instance.WinnerTipsAvailable = true;
                }
            }

            return isDepositFlowStarted;
        }

        /// <summary>
        /// Until every takeover variant has been shown, steps through them in enum order, one past
        /// the last shown. With n values, a last shown index of 2 gives index 3, and a last shown
        /// index of n-1 stays on n-1. After that, it picks at random.
        /// </summary>
        private ScreenTakeoverOfferType GetSTOfferTypeToShow()
        {
            var lastShownType = (ScreenTakeoverOfferType)LazySingleton<Preferences>.Instance.STOfferTypeLastShown;
            if (LazySingleton<Preferences>.Instance.AllSTOfferTypesWereShown)
            {
                var availableOfferTypes = new List<ScreenTakeoverOfferType>();
                foreach (var offerType in _sTOfferTypes)
                {
                    availableOfferTypes.Add(offerType);
                }

                // Removing the last shown variant means the random pick never shows the same
                // variant twice in a row. If that value is not in the array, nothing is removed.
                availableOfferTypes.Remove(lastShownType);

                // The integer overload of Random.Range excludes the upper bound, so the index
                // always falls within the list.
                return availableOfferTypes[Random.Range(0, availableOfferTypes.Count)];
            }

            if ((int)lastShownType + 1 >= _sTOfferTypes.Length)
            {
                return lastShownType;
            }

            return _sTOfferTypes[(int)lastShownType + 1];
        }

        /// <summary>
        /// Picks a random winner tip type other than the last one shown. For example, with three
        /// types and the last shown being 1, the pick is between 0 and 2.
        /// </summary>
        private WinnerTipType GetWinnerTipsTypeToShow()
        {
            var lastShownType = (WinnerTipType)LazySingleton<Preferences>.Instance.WinnerTipsTypeLastShown;
            var availableOfferTypes = new List<WinnerTipType>();
            foreach (var offerType in _winnerTipTypes)
            {
                availableOfferTypes.Add(offerType);
            }

            availableOfferTypes.Remove(lastShownType);

            return availableOfferTypes[Random.Range(0, availableOfferTypes.Count)];
        }

        /// <summary>
        /// Starts a keep playing payment for a tournament template without showing a popup. Every
        /// failure shows an error through ErrorHandler with source "home" and returns
        /// DepositResultData.Failed.
        /// </summary>
        public async Task<DepositResultData> TryToMakeKeepPlayingDeposit(string tournamentTemplateId)
        {
            try
            {
                var result = await LazySingleton<DepositingCashManager>.Instance
                    .GetProductsAsync(DepositPackageType.KeepPlaying, tournamentTemplateId);

                if (result.InternalError != null)
                {
                    ErrorHandler.HandleError(result.InternalError.Value, null, null, "home");
                    return DepositResultData.Failed();
                }

                if (result.Response.Data == null)
                {
                    // A missing package list, missing package or missing settings has no server
                    // error to show, so each reports the same generic humanized error built from
                    // code 0.
                    ErrorHandler.HandleError(
                        ErrorCodeHelper.GetHumanizedInternalError(0, null), null, null, "home");
                    return DepositResultData.Failed();
                }

                var keepPlayingOfferData = result
                    .Response.Data.Find(depositPackage =>
                        depositPackage.PackageType == DepositPackageType.KeepPlaying);

                if (keepPlayingOfferData == null)
                {
                    ErrorHandler.HandleError(
                        ErrorCodeHelper.GetHumanizedInternalError(0, null), null, null, "home");
                    return DepositResultData.Failed();
                }

                var settingsData = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();
                if (settingsData == null)
                {
                    ErrorHandler.HandleError(
                        ErrorCodeHelper.GetHumanizedInternalError(0, null), null, null, "home");
                    return DepositResultData.Failed();
                }

                // A fresh GUID tags this payment flow. It is passed with the tournament template
                // id and the "keep_playing" source into DepositInformationData for
                // StartPaymentFlow.
                var startPaymentFlowId = Guid.NewGuid().ToString();
                var depositInformationData =
                    new DepositInformationData(
                        keepPlayingOfferData.Id,
                        keepPlayingOfferData.CashAmount,
                        keepPlayingOfferData.BonusCashAmount,
                        keepPlayingOfferData.VirtualCurrencyAmount,
                        LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                        settingsData.IsAmexAvailable,
                        "keep_playing",
                        settingsData.PaymentSystemTypes,
                        startPaymentFlowId,
                        tournamentTemplateId,
                        false);

                // The payment result is returned as is from DepositingCashManager, so success or
                // failure details come from the payment flow itself.
                return await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(
                    depositInformationData);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                ErrorHandler.HandleError(
                    ErrorCodeHelper.GetHumanizedInternalError(0, null), null, null, "home");
                return DepositResultData.Failed();
            }
        }

        /// <summary>
        /// Shows the multi-product keep playing popup for the tournament template stored in
        /// Preferences. Returns whether the popup reports that a deposit process started.
        /// </summary>
        public async Task<bool> TryToShowKeepPlayingOfferPopup()
        {
            try
            {
                // Returns early only when the stored template id equals the empty string.
                if (LazySingleton<Preferences>.Instance.TournamentTemplateIdForKeepPlayingOffer == String.Empty)
                {
                    return false;
                }

                var result = await LazySingleton<DepositingCashManager>.Instance
                    .GetProductsAsync(DepositPackageType.KeepPlayingMultiProduct,
                        LazySingleton<Preferences>.Instance.TournamentTemplateIdForKeepPlayingOffer);

                // Server errors and a missing list are shown through ErrorHandler. When
                // DataFromResponse cannot build offer data, the method returns false silently.
                if (result.InternalError != null)
                {
                    ErrorHandler.HandleError(result.InternalError.Value, null, null, "home");
                    return false;
                }

                if (result.Response.Data == null)
                {
                    ErrorHandler.HandleError(
                        ErrorCodeHelper.GetHumanizedInternalError(0, null), null, null, "home");
                    return false;
                }

                var keepPlayingOfferData = KeepPlayingOfferData.DataFromResponse(result.Response);
                if (keepPlayingOfferData == null)
                {
                    return false;
                }

                var isDepositProcessStarted = await PopupNavManager.Instance
                    .ShowPopupAndWaitResultAsync<KeepPlayingOfferPopupController, bool>(
                        intent: new KeepPlayingOfferPopupControllerIntent
                        {
                            KeepPlayingOfferData = keepPlayingOfferData,
                            TournamentTemplateId =
                                LazySingleton<Preferences>.Instance.TournamentTemplateIdForKeepPlayingOffer
                        });
                // The stored template id is cleared after the popup closes, whatever the result,
                // so the offer for that tournament is shown once.
                LazySingleton<Preferences>.Instance.TournamentTemplateIdForKeepPlayingOffer = null;
                return isDepositProcessStarted;
            }
            catch (Exception e)
            {
                // Only the exception message is logged here; no error UI is shown.
                Debug.LogError($"Error while trying to show keep playing offer popup {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Maps each screen takeover variant to the package type requested from the server. A value
        /// not listed here yields DepositPackageType.None.
        /// </summary>
        private DepositPackageType GetDepositPackageType(ScreenTakeoverOfferType stOfferType)
        {
            switch (stOfferType)
            {
                case ScreenTakeoverOfferType.FirstTimeOffer:
                    return DepositPackageType.FirstTimeOffer;
                case ScreenTakeoverOfferType.BeginnerToWinner:
                    return DepositPackageType.BeginnerToWinnerOffer;
                case ScreenTakeoverOfferType.BeginnerOffer:
                    return DepositPackageType.BeginnerOffer;
                case ScreenTakeoverOfferType.ChampionsOffer:
                    return DepositPackageType.ChampionsOffer;
                case ScreenTakeoverOfferType.WinninForReal:
                    return DepositPackageType.WinninForRealOffer;
                case ScreenTakeoverOfferType.WelcomeOffer:
                    return DepositPackageType.WelcomeOffer;
                default:
                    return DepositPackageType.None;
            }
        }

        /// <summary>
        /// The tracking methods share one pattern: action, object, screen, popup type and
        /// "deposit_package" go into fixed fields, and misc carries a fresh GUID deposit_id plus a
        /// VIP_Only flag taken from the current user.
        /// </summary>
        public void TrackFloatingIconClickEvent(string popupType)
        {
            // A new GUID is generated on each call, so deposit_id values from separate events are
            // not the same.
            var depositId = Guid.NewGuid().ToString();
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "clicked",
                @object: "floating_icon",
                screen: "home",
                value1: popupType,
                value2: "deposit_package",
                misc: new StringBuilder()
                    .Append(Analytics.ToKvpFormat("deposit_id", depositId))
                    .Append(LazySingleton<UserManager>.Instance.UserData.IsVip
                        ? Analytics.ToKvpFormat("VIP_Only", true)
                        : Analytics.ToKvpFormat("VIP_Only", false)).ToString());
        }

        /// <summary>
        /// Amounts are turned into strings by interpolation, which uses the current culture's
        /// decimal formatting.
        /// </summary>
        public void TrackDepositClickEvent(string popupType, decimal realCashAmount, decimal bonusCashAmount,
            decimal virtualCurrencyAmount, decimal xpAmount)
        {
            var depositId = Guid.NewGuid().ToString();
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "clicked",
                @object: "deposit",
                screen: "pop_up",
                value1: popupType,
                value2: "deposit_package",
                realCash: $"{realCashAmount}",
                bonusCash: $"{bonusCashAmount}",
                token: $"{virtualCurrencyAmount}",
                xp: $"{xpAmount}",
                misc: new StringBuilder()
                    .Append(Analytics.ToKvpFormat("deposit_id", depositId))
                    .Append(LazySingleton<UserManager>.Instance.UserData.IsVip
                        ? Analytics.ToKvpFormat("VIP_Only", true)
                        : Analytics.ToKvpFormat("VIP_Only", false)).ToString());
        }

        /// <summary>
        /// Logs the product id in idString, so a viewed popup can be tied to the offered package.
        /// </summary>
        public void TrackViewedPopupEvent(string productId, string popupType)
        {
            var depositId = Guid.NewGuid().ToString();
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "viewed",
                @object: "pop_up",
                screen: "home",
                value1: popupType,
                value2: "deposit_package",
                idString: productId,
                misc: new StringBuilder()
                    .Append(Analytics.ToKvpFormat("deposit_id", depositId))
                    .Append(LazySingleton<UserManager>.Instance.UserData.IsVip
                        ? Analytics.ToKvpFormat("VIP_Only", true)
                        : Analytics.ToKvpFormat("VIP_Only", false)).ToString());
        }

        /// <summary>
        /// Close events carry only the popup type and the usual misc fields, with no product or
        /// amounts.
        /// </summary>
        public void TrackClosePopupEvent(string popupType)
        {
            var depositId = Guid.NewGuid().ToString();
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "closed",
                @object: "pop_up",
                screen: "home",
                value1: popupType,
                value2: "deposit_package",
                misc: new StringBuilder()
                    .Append(Analytics.ToKvpFormat("deposit_id", depositId))
                    .Append(LazySingleton<UserManager>.Instance.UserData.IsVip
                        ? Analytics.ToKvpFormat("VIP_Only", true)
                        : Analytics.ToKvpFormat("VIP_Only", false)).ToString());
        }

        /// <summary>
        /// Waits for PreloadDataManager to finish the matching app launch popup type before asking
        /// the helper to show its floating icon, so the helper sees loaded data. Personal shares
        /// the dynamic deposit path. Any other type does nothing.
        /// </summary>
        public async Task TryToShowDepositFloatingsStartup(DepositPackageOfferDataType type)
        {
            switch (type)
            {
                case DepositPackageOfferDataType.Personal:
                case DepositPackageOfferDataType.DynamicDeposit:
                    await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(
                        AppLaunchPopupType.DynamicDepositPackages);
                    await DynamicDepositHelper.TryToShowFloatingStartup();
                    break;
                case DepositPackageOfferDataType.Endless:
                    await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(AppLaunchPopupType.EndlessPack);
                    await EndlessDepositHelper.TryToShowFloatingStartup();
                    break;
                case DepositPackageOfferDataType.BuyToUnlock:
                    await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(
                        AppLaunchPopupType.BuyToUnlockOffer);
                    await BuyToUnlockDepositHelper.TryToShowFloatingStartup();
                    break;
                case DepositPackageOfferDataType.PickOne:
                    await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(
                        AppLaunchPopupType.PickOneOffer);
                    await PickOneDepositHelper.TryToShowFloatingStartup();
                    break;
                case DepositPackageOfferDataType.DepositWheel:
                    await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(
                        AppLaunchPopupType.DepositWheelOffer);
                    await DepositWheelHelper.TryToShowFloatingStartup();
                    break;
            }
        }
    }
}
