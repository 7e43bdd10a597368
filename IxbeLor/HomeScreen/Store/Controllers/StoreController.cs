/*
 * Loads and drives the store tab. LoadTabContent fetches deposit settings on every load but
 * fetches the product list only while its cache is empty. It checks that the standard packages
 * match the view's slots and builds the intent the view renders. Each package gets a click action
 * that runs the payment flow, logs analytics and redraws the stamps panel afterwards.
 * UpdateTabContent marks the store as visited for two offer trackers and reloads active stamps,
 * while stamps events and the view's info click are wired and unwired symmetrically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Store.Views;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using Lofelt.NiceVibrations;
using UnityEngine;

namespace IxbeLor.HomeScreen.Store.Controllers
{
    public class StoreController : HomeScreenTabViewController<StoreView, StoreViewIntent>
    {
        /// <summary>
        /// {0} receives the formatted virtual currency amount per dollar, placed directly after
        /// "Get"; the tags are rich text for the header label.
        /// </summary>
        private const string SpecialHeaderText = "Get{0} for every <b><color=#FFDE85FF>$1</color></b> you deposit!";

        private List<DepositPaymentSystemType> _availablePaymentSystemTypes;

        private bool _isAmexAvailable;
        private bool _previousVisibilityState;
        /// <summary>
        /// Shared by all package click actions so that only one payment flow runs at a time.
        /// </summary>
        private bool _isDepositingFlowStarted;
        
        /// <summary>
        /// Tokens per dollar from settings, read at click time to compute the virtual currency sent
        /// with the deposit and logged to analytics.
        /// </summary>
        private decimal amountOfTokensPerDollar;

        // Cache

        private GetProductsResponse _cachedProductsResponse;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            // The popup show and close events toggle the stamps panel so it is hidden while the
            // popup is open.
            LazySingleton<StampsManager>.Instance.ActiveStampsUpdated += ActiveStampsUpdated;
            LazySingleton<StampsManager>.Instance.StampsPopupShowRequested += StampsPopupShowRequested;
            LazySingleton<StampsManager>.Instance.StampsPopupClosed += StampsPopupClosed;

            View.StampsInfoClicked += OnStampsInfoClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            View.StampsInfoClicked -= OnStampsInfoClicked;
            
            LazySingleton<StampsManager>.Instance.ActiveStampsUpdated -= ActiveStampsUpdated;
            LazySingleton<StampsManager>.Instance.StampsPopupShowRequested -= StampsPopupShowRequested;
            LazySingleton<StampsManager>.Instance.StampsPopupClosed -= StampsPopupClosed;
        }

        protected override async Task<StoreViewIntent> LoadTabContent(bool isStartupFlow)
        {
            // Settings
            var settings = await LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();

            // Missing settings abort the load with a humanized internal error tagged "store".
            if (settings == null)
            {
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(), "store");
            }

            // Products
            if (_cachedProductsResponse == null)
            {
                // A failed fetch throws before the cache is set, so the next load retries it.
                var productsResponse = await LazySingleton<DepositingCashManager>.Instance.GetProductsAsync(DepositPackageType.Standard, string.Empty);

                // A transport-level error code is passed through as is, while a response without
                // data uses the generic internal error.
                if (productsResponse.InternalError != null)
                {
                    throw new LoadTabException(productsResponse.InternalError.Value, "store");
                }
                
                if (productsResponse.Response.Data == null)
                {
                    throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(), "store");
                }
                
                _cachedProductsResponse = productsResponse.Response;
            }
            
            // Kept in fields because the click actions built below read them later, when the user
            // taps.
            _availablePaymentSystemTypes = settings.PaymentSystemTypes;
            _isAmexAvailable = settings.IsAmexAvailable;
            amountOfTokensPerDollar = settings.AmountVirtualCurrency;

            // Sorted by cash amount ascending, so package i fills view slot i; for example, cash
            // amounts 10, 50 and 25 fill slots in the order 10, 25, 50.
            List<GetProductsResponse.CommonData> depositPackagesRemote = _cachedProductsResponse.Data.FindAll(depositPackage => depositPackage.PackageType == DepositPackageType.Standard).OrderBy(depositPackage => depositPackage.CashAmount).ToList();

            // StoreView.Initialize indexes its slots by the intent's positions, so the counts must
            // match exactly and any mismatch fails the load.
            if (depositPackagesRemote.Count != View.DepositPackages.Count)
            {
                Debug.unityLogger.LogError("StoreController", "response.Data.Count != depositPackages.Count");
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(), "store");
            }
            
            // Prepare the intent

            return new StoreViewIntent
            {
                SpecialHeaderText = string.Format(SpecialHeaderText,
                    CurrencyType.VirtualCurrency.GetHumanizedBalanceAmountText(settings.AmountVirtualCurrency)),
                IsAmexAvailable = _isAmexAvailable,
                AvailablePaymentSystemTypes = _availablePaymentSystemTypes,
                DepositPackages = GetDepositData(depositPackagesRemote)
            };
        }
        
        protected override async Task<bool> UpdateTabContent()
        {
            // The base result is returned unchanged; the steps below run whether or not the view
            // was reloaded.
            var isViewReloaded = await base.UpdateTabContent();

            // Both the missing-something and starter-pack trackers are reset and then marked as
            // visited, in that order.
            LazySingleton<DepositingCashManager>.Instance.MissingSomething.ResetStoreState();
            LazySingleton<DepositingCashManager>.Instance.MissingSomething.MarkStoreVisited();
            LazySingleton<DepositingCashManager>.Instance.StarterPack.ResetStoreState();
            LazySingleton<DepositingCashManager>.Instance.StarterPack.MarkStoreVisited();

            // Fetches fresh stamps data rather than using the manager's cached ActiveStampsData.
            var activeStampsData = await LazySingleton<StampsManager>.Instance.UpdateActiveUserStamps();
            ActiveStampsUpdated(activeStampsData);
            
            return isViewReloaded;
        }

        private List<DepositPackageVM> GetDepositData(List<GetProductsResponse.CommonData> depositPackagesRemote)
        {
            var countOfPackages = depositPackagesRemote.Count;
            var depositDataList = new List<DepositPackageVM>(countOfPackages);

            for (int i = 0; i < countOfPackages; i++)
            {
                var depositData = depositPackagesRemote[i];
                string linkImage = string.Empty;
                // If Banners is null, linkImage keeps the empty string; otherwise the
                // "offerBanner" entry becomes the URL the view loads.
                depositData.Banners?.TryGetValue("offerBanner", out linkImage);
                
                var model = new DepositPackageVM
                {
                    DepositAmountText = CurrencyType.Cash.GetHumanizedBalanceAmountText(depositData.CashAmount),
                    BonusAmountText = $"Get {CurrencyType.Cash.GetHumanizedBalanceAmountText(depositData.BonusCashAmount)} Bonus",
                    BannerImageUrl = linkImage,
                    DepositButtonClickAction = async () =>
                    {
                        // A second tap during a flow, or within the delay after it, is ignored.
                        if (_isDepositingFlowStarted)
                        {
                            return;
                        }
                        
                        LazySingleton<HapticManager>.Instance.Haptic(HapticPatterns.PresetType.LightImpact);

                        _isDepositingFlowStarted = true;
                        
                        // Example: 10 tokens per dollar and a 25 cash package give 250.
                        var virtualCurrencyAmount = amountOfTokensPerDollar * depositData.CashAmount;
                        
                        MonoSingleton<Core.Analytics.Analytics>.Instance.IdentifyUserInsideApp();
                        
                        MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("clicked", "deposit", "store",
                            value2: $"deposit_package",
                            realCash: $"{depositData.CashAmount}",
                            bonusCash: $"{depositData.BonusCashAmount}",
                            token: $"{virtualCurrencyAmount}",
                            misc: new StringBuilder($"").Append(
                                Core.Analytics.Analytics.ToKvpFormat("VIP_Only",
                                    LazySingleton<UserManager>.Instance.UserData.IsVip)).ToString()
                        );

                        try
                        {
                            // The flow receives the wallet's balance getter rather than a value,
                            // plus Amex availability, the "regular" label and the payment types
                            // from the last load.
                            var result = await LazySingleton<DepositingCashManager>.Instance.StartPaymentFlow(
                                new DepositInformationData
                                (
                                    depositData.Id, depositData.CashAmount,
                                    depositData.BonusCashAmount, virtualCurrencyAmount,
                                    LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                                    _isAmexAvailable, "regular", _availablePaymentSystemTypes
                                )
                            );

                            if (result.IsSuccess)
                            {
                                // On success both offer trackers record the purchase, and the
                                // stamps panel is redrawn from the manager's current data without
                                // a new fetch.
                                LazySingleton<DepositingCashManager>.Instance.MissingSomething.MarkPurchaseMadeVisited();
                                LazySingleton<DepositingCashManager>.Instance.StarterPack.MarkPurchaseMadeVisited();

                                ActiveStampsUpdated(LazySingleton<StampsManager>.Instance.ActiveStampsData);
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception is logged and swallowed, and the stamps panel is still
                            // redrawn.
                            Debug.LogError(e);
                            ActiveStampsUpdated(LazySingleton<StampsManager>.Instance.ActiveStampsData);
                        }

                        // The flag stays set for one more second after the flow ends, whether it
                        // succeeded, failed or threw.
                        await Task.Delay(1000);
                        
                        _isDepositingFlowStarted = false;
                    }
                };

                depositDataList.Add(model);
            }

            return depositDataList;
        }
        
        private void OnStampsInfoClicked()
        {
            LazySingleton<StampsManager>.Instance.ShowStampsInfoPopup().FireAndForget();
        }
        
        private void ActiveStampsUpdated(ActiveUserStampsData data)
        {
            // Serves as the handler for the manager's event and is also called directly after
            // loads and payments.
            View.ConfigureStamps(data);
        }
        
        private void StampsPopupClosed()
        {
            View.SetStampsViewActive(true);
        }

        private void StampsPopupShowRequested()
        {
            View.SetStampsViewActive(false);
        }
    }
}
