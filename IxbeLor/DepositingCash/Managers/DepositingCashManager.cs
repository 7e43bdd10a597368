/*
 * Runs the cash-deposit flow on top of a service object. It preloads and caches deposit settings,
 * passes product, unclaimed-deposit and reward requests to the service, and drives a purchase
 * through several steps: payment-method choice, location check, then purchase init, start and
 * finish on the server. StartPaymentFlow picks a branch from the most recently used payment
 * instrument. Each branch calls InitDepositing, waits on a popup through a TaskCompletionSource,
 * then calls StartDepositing or FinishDepositing; on most failures it falls back to the
 * payment-choice popup. Init must run before any other call, since it creates the service and both
 * runtime-state objects. One spinner flag, shared by all steps, keeps the loading HUD from being
 * shown or hidden twice in a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppsFlyerSDK;
using JetBrains.Annotations;
using IxbeLor.Auth.Controllers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.DepositingCash.Data;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Stamps.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using Firebase.Analytics;
using UnityEngine;

namespace IxbeLor.DepositingCash.Managers
{
    /// <summary>
    /// Singleton; the PreloadData override below makes the inherited preload step fetch deposit
    /// settings ahead of first use.
    /// </summary>
    public class DepositingCashManager : PreloadableSingleton<DepositingCashManager>
    {
        /// <summary>
        /// Created only in Init; Clear dereferences both runtime states, so Init has to run before
        /// Clear.
        /// </summary>
        public MissingSomethingRuntimeState MissingSomething { get; private set; }
        public HomeTabAfterStoreRuntimeState StarterPack { get; private set; }

        /// <summary>
        /// Starts with an empty handler, so the Invoke in NotifyPurchaseFinished needs no null
        /// check even when nothing has subscribed.
        /// </summary>
        public event Action<DepositData, UserStatusAfterDeposit> PurchaseFinished = (_, _) => { };

        /// <summary>
        /// Built in Init with the caller's cancellation token; every server request in this class
        /// goes through this instance.
        /// </summary>
        private DepositingCashService _depositingCashService = null;
        /// <summary>
        /// Settings cache shared by PreLoadDepositSettings and GetSettingsAsync; null means not
        /// loaded yet, and Clear resets it so the next GetSettingsAsync call fetches again.
        /// </summary>
        private GetSettingsResponse.CommonData _depositSettingsPreloadedData;

        /// <summary>
        /// Must run before PreloadData, Clear or any flow; calling it again replaces the service
        /// and both runtime-state objects with new instances.
        /// </summary>
        public void Init(CancellationToken cancellationToken)
        {
            _depositingCashService = new DepositingCashService(cancellationToken);
            MissingSomething = new MissingSomethingRuntimeState();
            StarterPack = new HomeTabAfterStoreRuntimeState();
        }

        public void Clear()
        {
            // Resets the flag without calling Hide, so the next SetSpinnerState(true) will call
            // Show again whatever the HUD currently shows.
            loadingSpinnerActive = false;
            _depositSettingsPreloadedData = null;
            MissingSomething.ResetStoreState();
            StarterPack.ResetStoreState();
        }

        protected override async Task PreloadData()
        {
            await PreLoadDepositSettings();
        }

        /// <summary>
        /// Exceptions are logged and swallowed so preloading never throws; the cache then stays
        /// null and GetSettingsAsync requests the settings again on demand.
        /// </summary>
        private async Task PreLoadDepositSettings()
        {
            try
            {
                var response = await _depositingCashService.GetSettings();

                // Caches only when there is no internal error and data is present; a failed
                // response leaves any earlier cached value in place.
                if (!response.InternalError.HasValue && response.Response.Data != null)
                {
                    _depositSettingsPreloadedData = response.Response.Data;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// The tournament template id is optional and forwarded as given; the service response is
        /// then passed through BELTAREL.Assetario.UpdateResponseWithPredictedTypes, and that call's
        /// result is what the caller receives.
        /// </summary>
        public async Task<ServerResponseMessage<GetProductsResponse>> GetProductsAsync(DepositPackageType depositPackageType, [CanBeNull] string tournamentTemplateId = null)
        {
            var getProductsResponse = await _depositingCashService.GetProducts(depositPackageType, tournamentTemplateId);

            getProductsResponse = await BELTAREL.Assetario.UpdateResponseWithPredictedTypes(depositPackageType, getProductsResponse);

            return getProductsResponse;
        }
        
        public async Task<ServerResponseMessage<MultiProductsResponse>> GetMultiProductsResponseAsync(DepositPackageType type)
        {
            return await _depositingCashService.GetMultiProducts(type);
        }
        
        
        /// <summary>
        /// Both overloads forward to the same service method; this one also sends a product id and
        /// action token.
        /// </summary>
        public async Task<ServerResponseMessage<UnclaimedDepositsResponse>> GetUnclaimedProductsResponseAsync(DepositPackageType type, string productId, string actionToken)
        {
            return await _depositingCashService.GetUnclaimbedDeposits(type, productId, actionToken);
        }

        public async Task<ServerResponseMessage<UnclaimedDepositsResponse>> GetUnclaimedProductsResponseAsync(DepositPackageType type)
        {
            return await _depositingCashService.GetUnclaimbedDeposits(type);
        }
        
        /// <summary>
        /// Thin pass-through; callers inspect the returned message for errors themselves.
        /// </summary>
        public async Task<ServerResponseMessage<ClaimDepositRewardsResponse>> ClaimDepositRewards(DepositPackageType type, string productId, string actionToken)
        {
            return await _depositingCashService.ClaimPrizes(type, productId, actionToken);
        }

        /// <summary>
        /// Returns the cached settings when present; otherwise fetches, caches and returns them, or
        /// returns null when the response has an error or no data. Exceptions are written to the
        /// console and rethrown, whereas the preload path swallows them.
        /// </summary>
        [ItemCanBeNull]
        public async Task<GetSettingsResponse.CommonData> GetSettingsAsync()
        {
            if (_depositSettingsPreloadedData != null)
            {
                return _depositSettingsPreloadedData;
            }

            try
            {
                var response = await _depositingCashService.GetSettings();

                if (!response.InternalError.HasValue && response.Response.Data != null)
                {
                    _depositSettingsPreloadedData = response.Response.Data;
                    return _depositSettingsPreloadedData;
                }

                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Sends the session id and payment token to the server; StartDepositing treats an internal
        /// error or missing data in the result as a retryable failure.
        /// </summary>
        public async Task<ServerResponseMessage<PostPurchaseStartResponse>> StartPurchaseAsync(string sessionId, string oneTimePurchaseToken, bool needToSavePaymentInstrument)
        {
            return await _depositingCashService.StartPurchase(sessionId, oneTimePurchaseToken, needToSavePaymentInstrument);
        }

        /// <summary>
        /// Called from FinishDepositing after a completed purchase, with the user status recorded
        /// during any registration step on the way.
        /// </summary>
        public void NotifyPurchaseFinished(DepositData depositData, UserStatusAfterDeposit userStatusAfterDeposit)
        {
            PurchaseFinished.Invoke(depositData, userStatusAfterDeposit);
        }

        /// <summary>
        /// Entry point for a paid deposit. Unless ignoreLastPayment is set, it looks up the last
        /// used instrument and goes straight to its card or PayPal branch. With no instrument, or
        /// another type, it opens the payment-choice popup. showStampsAnimationAfterSuccess is used
        /// only here and is not passed to the branches.
        /// </summary>
        public async Task<DepositResultData> StartPaymentFlow(DepositInformationData depositData, bool isNeedToUpdateHomeTabAfterSuccess = true, bool ignoreLastPayment = false, bool isNeedToUpdateProgressionAfterSuccess = false, bool showCurrencyAnimationAfterSuccess = true, bool showStampsAnimationAfterSuccess = true)
        {
            // Local helper that also gives the deposit a new session GUID when it has none, so
            // later popups and analytics share one id; this happens only when the lookup runs, not
            // when ignoreLastPayment is true.
            async Task<PaymentInstrumentsResponse.PaymentInstrument> GetLastPaymentMethod()
            {
                var lastPaymentInstrumentsResponse = await _depositingCashService.GetPaymentInstruments();
                // An error is only logged; the lookup continues, and the null-conditional chain
                // below then yields null, which sends the flow to the default branch.
                if (lastPaymentInstrumentsResponse.InternalError.HasValue)
                {
                    Debug.LogError($"Error getting payment instruments: {lastPaymentInstrumentsResponse.InternalError.Value.Message}");
                }

                // Set the sessionID
                if (depositData.DepositSessionGuid == null)
                {
                    depositData.DepositSessionGuid = Guid.NewGuid().ToString();
                }

                // return previously used method
                var mostRecentInstrument = lastPaymentInstrumentsResponse.Response?.Data?.OrderBy(i => i.LastUsedAt).LastOrDefault();

                // Ordering ascending by LastUsedAt and taking the last element gives the latest
                // use; instruments last used at times 5 and 9 yield the one at 9, and an empty or
                // missing list yields null.
                return mostRecentInstrument;
            }
            
            var lastPaymentInstrument = ignoreLastPayment ? null : await GetLastPaymentMethod();
            // Starts as a failure; each switch branch below overwrites it with that branch's
            // result.
            var depositResult = DepositResultData.Failed();

            // A null instrument makes the switched value null, which matches no case and lands in
            // default, the payment-choice popup.
            switch (lastPaymentInstrument?.PaymentSystemType)
            {
                case DepositPaymentSystemType.CreditCard:
                    depositResult = await StartCreditCardDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                    break;
                case DepositPaymentSystemType.PayPal:
                    depositResult = await StartPayPalDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                    break;
                default:
                    depositResult = await StartDefaultDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                    break;
            }

            // Runs only after the branch result is known, so a failed or cancelled deposit shows
            // no stamps popup; the package name and false are passed along.
            if (depositResult.IsSuccess && showStampsAnimationAfterSuccess)
            {
                await StampsManager.Instance.TryToShowStampsPopup(depositData.DepositPackageName, false);
            }
            
            return depositResult;
        }

        /// <summary>
        /// Free deposits skip payment-method choice: after InitDepositing with the Free type,
        /// StartDepositing sends an empty token and does not save an instrument, and
        /// FinishDepositing skips the success popup for Free. Parameter order differs from
        /// StartPaymentFlow, with the progression flag before the home-tab flag.
        /// </summary>
        public async Task<DepositResultData> StartFreePaymentFlow(DepositInformationData depositData, bool isNeedToUpdateProgressionAfterSuccess = false, bool isNeedToUpdateHomeTabAfterSuccess = true, bool showCurrencyAnimationAfterSuccess = true)
        {
            var depositPaymentType = DepositPaymentSystemType.Free;

            var initDepositResponse = await InitDepositing(depositData, depositPaymentType);

            // No response means some error happened (or user decided to stop deposit procedure earlier)
            if (initDepositResponse == null)
            {
                return DepositResultData.Failed();
            }

            var depositResult = await StartDepositing(depositData, initDepositResponse.SessionId, string.Empty, false, depositPaymentType, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);

            return depositResult;
        }

        /// <summary>
        /// Returns null when IsAndroidPermissionGranted returns false; InitDepositing then stops
        /// the deposit without an error popup.
        /// </summary>
        private async Task<LocationData> CheckLocation()
        {
            if (LocationManager.Instance.IsAndroidPermissionGranted("Turn on Location Services to proceed with your deposit."))
            {
                return await LocationManager.Instance.GetLocation("Turn on Location Services to proceed with your deposit.");
            }

            return null;
        }

        /// <summary>
        /// Shows the payment-choice popup and waits until it completes its TaskCompletionSource
        /// with the chosen type. None ends the flow as a failure, card and PayPal start their
        /// branches with the same last instrument, and any other value throws
        /// NotSupportedException. Both branches call back here on most failures, so the user
        /// returns to this popup until a deposit succeeds or None is chosen.
        /// </summary>
        private async Task<DepositResultData> StartDefaultDepositFlow(DepositInformationData depositData, PaymentInstrumentsResponse.PaymentInstrument lastPaymentInstrument,
            bool isNeedToUpdateHomeTabAfterSuccess, bool isNeedToUpdateProgressionAfterSuccess, bool showCurrencyAnimationAfterSuccess)
        {
            var paymentDestinationTask = new TaskCompletionSource<DepositPaymentSystemType>();

            // IsPlayAgain is true whenever the deposit carries a tournament template id.
            PopupNavManager.Instance.ShowPopup<DepositInformationPopupController>(new DepositInformationPopupIntent
            {
                AvailablePaymentSystemTypes = depositData.AvailablePaymentSystemTypes,
                BonusAmount = depositData.BonusAmount,
                DepositAmount = depositData.DepositAmount,
                NewBalanceAmount = depositData.NewBalanceAmount,
                ProductId = depositData.ProductId,
                IsAmexAvailable = depositData.IsAmexAvailable,
                TokensAmount = depositData.TokensAmount,
                DepositSessionGuid = depositData.DepositSessionGuid,
                DepositPackageName = depositData.DepositPackageName,
                IsPlayAgain = !depositData.TournamentTemplateId.IsNullOrEmpty(),
                IsRandomBonus = depositData.IsRandomBonus,
                Tcs = paymentDestinationTask
            });

            // Suspends this flow until the popup sets a result; if the popup never completes the
            // task, this await never returns.
            var selectedPaymentSystemType = await paymentDestinationTask.Task;

            switch (selectedPaymentSystemType)
            {
                case DepositPaymentSystemType.None:
                    return DepositResultData.Failed();
                case DepositPaymentSystemType.CreditCard:
                    return await StartCreditCardDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                case DepositPaymentSystemType.PayPal:
                    return await StartPayPalDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                default:
                    throw new NotSupportedException($"{selectedPaymentSystemType} Not supported yet");
            }
        }

        /// <summary>
        /// PayPal branch: inits the purchase, runs the PayPal popup with the session id, then calls
        /// FinishDepositing directly with the popup's result string in the session-id position;
        /// StartDepositing is not used here. Any outcome other than a successful finish returns to
        /// the payment-choice popup.
        /// </summary>
        private async Task<DepositResultData> StartPayPalDepositFlow(DepositInformationData depositData, PaymentInstrumentsResponse.PaymentInstrument lastPaymentInstrument,
            bool isNeedToUpdateHomeTabAfterSuccess, bool isNeedToUpdateProgressionAfterSuccess, bool showCurrencyAnimationAfterSuccess)
        {
            var initDepositResponse = await InitDepositing(depositData, DepositPaymentSystemType.PayPal);

            // No response means some error happened (or user decided to stop deposit procedure earlier)
            if (initDepositResponse == null)
            {
                return DepositResultData.Failed();
            }

            // InitDepositing has already shown the location info popup in this case, so the user
            // is sent back to choose a payment method.
            if (!initDepositResponse.IsLocationApproved)
            {
                return await StartDefaultDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
            }

            var payPalResultTask = new TaskCompletionSource<DepositPayPalResult>();

            // The instrument-save flag is fixed to true for PayPal, unlike the card flow where the
            // user's remember-card choice is sent.
            PopupNavManager.Instance.ShowPopup<DepositPayPalPopupController>(new DepositPayPalPopupIntent
            {
                SessionId = initDepositResponse.SessionId,
                ProductId = depositData.ProductId,
                IsSavePaymentInstrument = true,
                Tcs = payPalResultTask
            });

            var payPalResult = await payPalResultTask.Task;

            // Shown before finishing; every branch below hides it again before returning or
            // falling back to the payment-choice popup.
            SetSpinnerState(true);

            // Check deposit status
            if (payPalResult.Status == DepositPayPalResult.DepositPayPalStatus.OnDepositSuccess)
            {
                // Finish deposit
                var depositResult = await FinishDepositing(depositData, payPalResult.Result, DepositPaymentSystemType.PayPal, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);

                // FinishDepositing received payPalResult.Result as its session id; if it fails,
                // including when the user closes registration, the flow returns to the payment
                // choice.
                if (depositResult.IsSuccess)
                {
                    SetSpinnerState(false);
                    return depositResult;
                }
                else
                {
                    SetSpinnerState(false);
                    return await StartDefaultDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                }
            }
            else
            {
                // Payment fail. Show error.
                if (payPalResult.Status == DepositPayPalResult.DepositPayPalStatus.OnDepositFail)
                {
                    SetSpinnerState(false);
                    // The PayPal result text becomes the error message with code 0 and no
                    // callbacks; other non-success statuses skip the error popup and go straight
                    // back to the payment choice.
                    ErrorHandler.HandleError(new InternalError(0, payPalResult.Result), null, null, "deposit");
                }

                SetSpinnerState(false);
                return await StartDefaultDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
            }
        }

        /// <summary>
        /// Card branch: inits with a capture context, then shows either the saved-card popup, when
        /// the last instrument is a credit card, or the new-card details popup. A null transaction
        /// result returns to the payment-choice popup. Otherwise the transient token and
        /// remember-card choice go through StartDepositing.
        /// </summary>
        private async Task<DepositResultData> StartCreditCardDepositFlow(DepositInformationData depositData, PaymentInstrumentsResponse.PaymentInstrument lastPaymentInstrument,
            bool isNeedToUpdateHomeTabAfterSuccess, bool isNeedToUpdateProgressionAfterSuccess, bool showCurrencyAnimationAfterSuccess)
        {
            var initDepositResponse = await InitDepositing(depositData, DepositPaymentSystemType.CreditCard);

            // No response means some error happened (or user decided to stop deposit procedure earlier)
            if (initDepositResponse == null)
            {
                return DepositResultData.Failed();
            }

            if (!initDepositResponse.IsLocationApproved)
            {
                return await StartDefaultDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
            }

            var transactionDataTask = new TaskCompletionSource<CreditCardTransactionData>();

            // Property pattern matches only a non-null instrument whose type is CreditCard; a
            // PayPal instrument reaching here from the payment-choice popup gets the new-card
            // form.
            if (lastPaymentInstrument is { PaymentSystemType: DepositPaymentSystemType.CreditCard })
            {
                PopupNavManager.Instance.ShowPopup<DepositInfoCardPopupController>(new DepositInfoCardPopupIntent
                {
                    ProductId = depositData.ProductId,
                    CaptureContext = initDepositResponse.CaptureContext,
                    DepositSessionGuid = depositData.DepositSessionGuid,
                    OneTimePurchaseToken = lastPaymentInstrument.OneTimePurchaseToken,
                    DepositAmount = depositData.DepositAmount,
                    BonusAmount = depositData.BonusAmount,
                    NewBalanceAmount = depositData.NewBalanceAmount,
                    AvailablePaymentSystemTypes = depositData.AvailablePaymentSystemTypes,
                    IsAmexAvailable = depositData.IsAmexAvailable,
                    CardNumberMasked = lastPaymentInstrument.MaskedValue,
                    CardType = lastPaymentInstrument.CreditCardType,
                    IsPlayAgain = !depositData.TournamentTemplateId.IsNullOrEmpty(),
                    IsRandomBonus = depositData.IsRandomBonus,
                    Tcs = transactionDataTask
                });
            }
            else
            {
                PopupNavManager.Instance.ShowPopup<CreditCardDetailsPopupController>(new CreditCardDetailsPopupControllerIntent()
                {
                    ProductId = depositData.ProductId,
                    CaptureContext = initDepositResponse.CaptureContext,
                    IsAmexAvailable = depositData.IsAmexAvailable,
                    DepositSessionGuid = depositData.DepositSessionGuid,
                    Tcs = transactionDataTask
                });
            }

            var transactionData = await transactionDataTask.Task;

            // Null means the card popup finished without a transaction, so the user picks a
            // payment method again.
            if (transactionData == null)
            {
                return await StartDefaultDepositFlow(depositData, lastPaymentInstrument, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
            }

            return await StartDepositing(depositData, initDepositResponse.SessionId, transactionData.TransientToken, transactionData.RememberCard, DepositPaymentSystemType.CreditCard, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
        }

        /// <summary>
        /// Gets the location, then inits the purchase on the server. Returns null when location is
        /// unavailable, when the user declines a retry after an error, or when an exception is
        /// thrown. A retry calls this method again from the start, location check included. Only
        /// the credit-card type asks for a capture context.
        /// </summary>
        private async Task<PostPurchaseInitResponse.CommonData> InitDepositing(DepositInformationData depositData, DepositPaymentSystemType depositType)
        {
            var needCaptureContext = depositType == DepositPaymentSystemType.CreditCard;

            var locationData = await CheckLocation();

            // No location ends the deposit here; every caller maps null to a failed result.
            if (locationData == null)
            {
                return null;
            }

            try
            {
                var response = await _depositingCashService.InitPurchase(depositType, locationData.Latitude, locationData.Longitude, depositData.ProductId, needCaptureContext, depositData.TournamentTemplateId);

                if (response.InternalError.HasValue)
                {
                    var errorConfirmationTask = new TaskCompletionSource<bool>();

                    // The first callback resolves true, meaning retry, and the second false;
                    // TrySetResult keeps a second callback invocation from throwing.
                    ErrorHandler.HandleError(response.InternalError.Value,
                        () => { errorConfirmationTask.TrySetResult(true); }, () => { errorConfirmationTask.TrySetResult(false); }, "deposit");

                    var needToTryAgain = await errorConfirmationTask.Task;

                    return needToTryAgain ? await InitDepositing(depositData, depositType) : null;
                }

                // Missing data without an error goes through the same retry prompt, using the
                // humanized error for code -1.
                if (response.Response.Data == null)
                {
                    var errorConfirmationTask = new TaskCompletionSource<bool>();
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1),
                        () => { errorConfirmationTask.TrySetResult(true); }, () => { errorConfirmationTask.TrySetResult(false); }, "deposit");

                    var needToTryAgain = await errorConfirmationTask.Task;

                    return needToTryAgain ? await InitDepositing(depositData, depositType) : null;
                }

                // The data is still returned after this popup; the card and PayPal branches see
                // IsLocationApproved false and fall back to the payment-choice popup.
                if (response.Response.Data.IsLocationApproved == false)
                {
                    var needToTryAgain = new TaskCompletionSource<bool>();
                    PopupNavManager.Instance.ShowInfoPopup("Location", $"Sorry! Your location does\nnot allow you to deposit\ncash!", "Continue", () => { needToTryAgain.TrySetResult(false); },
                        false);
                    // Waits only for the Continue tap; the bool placed in the task is not used.
                    await needToTryAgain.Task;
                }

                return response.Response.Data;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Shows the spinner, sends the payment token, then finishes the purchase with the same
        /// session id. An error or missing data goes through ShowErrorAndRetry, which reruns this
        /// whole method with the same arguments. An exception is logged by message and turned into
        /// a failed result.
        /// </summary>
        private async Task<DepositResultData> StartDepositing(DepositInformationData depositData, string sessionId, string paymentToken,
            bool isNeedToSavePaymentInstrument, DepositPaymentSystemType depositType, bool isNeedToUpdateHomeTabAfterSuccess,bool isNeedToUpdateProgressionAfterSuccess, bool showCurrencyAnimationAfterSuccess)
        {
            try
            {
                SetSpinnerState(true);

                var startDepositResponse = await StartPurchaseAsync(sessionId, paymentToken, isNeedToSavePaymentInstrument);

                if (startDepositResponse.InternalError.HasValue)
                {
                    return await ShowErrorAndRetry(startDepositResponse.InternalError.Value, () => StartDepositing(depositData, sessionId, paymentToken, isNeedToSavePaymentInstrument, depositType,
                        isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess));
                }

                if (startDepositResponse.Response.Data == null)
                {
                    return await ShowErrorAndRetry(ErrorCodeHelper.GetHumanizedInternalError(-1), () => StartDepositing(depositData, sessionId, paymentToken, isNeedToSavePaymentInstrument, depositType,
                        isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess));
                }

                // Reached only after the server accepted the start step.
                var depositResult = await FinishDepositing(depositData, sessionId, depositType, isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess);
                return depositResult;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return DepositResultData.Failed();
        }

        /// <summary>
        /// Completes a purchase in order: registration for unregistered users, then the server
        /// finish, analytics, the success popup, PurchaseFinished, depositor flag, session unlocks,
        /// wallet refresh and home-tab update as the flags ask. The returned result carries the
        /// server's action token.
        /// </summary>
        private async Task<DepositResultData> FinishDepositing(DepositInformationData depositData, string sessionId, DepositPaymentSystemType depositType,
            bool isNeedToUpdateHomeTabAfterSuccess, bool isNeedToUpdateProgressionAfterSuccess, bool showCurrencyAnimationAfterSuccess)
        {
            // Stays Undefined for users who are already registered; the popup callbacks below set
            // it to the signed-in or registered value.
            var resultType = UserStatusAfterDeposit.Undefined;

            if (!UserManager.Instance.UserData.IsRegistered)
            {
                var registrationResultTask = new TaskCompletionSource<bool>();

                // Hidden while the registration popup is up, and shown again only when the user
                // continues.
                SetSpinnerState(false);

                PopupNavManager.Instance.ShowPopup<RegistrationPopupController>(new RegistrationPopupControllerIntent()
                {
                    OnUserSignedIn = () =>
                    {
                        resultType = UserStatusAfterDeposit.UserSignedInDuringDeposit;
                        registrationResultTask.TrySetResult(true);
                    },
                    OnUserRegistered = () =>
                    {
                        resultType = UserStatusAfterDeposit.UserRegisteredDuringDeposit;
                        registrationResultTask.TrySetResult(true);
                    },
                    OnCloseTouched = () =>
                    {
                        PopupNavManager.Instance.ClosePopup<RegistrationPopupController>();
                        // Closing the popup ends the deposit as failed before the server finish
                        // call is made.
                        registrationResultTask.TrySetResult(false);
                    },
                    ShowCloseButton = true,
                    SourceForEvents = "store",
                });

                var needToContinue = await registrationResultTask.Task;

                if (!needToContinue)
                {
                    return DepositResultData.Failed();
                }

                SetSpinnerState(true);

                // Wallet and progression are refreshed after sign-in or registration and before
                // the finish call.
                await UserWalletManager.Instance.UpdateUserWalletAndProgression(false, "deposit");
            }

            try
            {
                var response = await _depositingCashService.FinishPurchase(sessionId);

                if (response.InternalError.HasValue)
                {
                    // A retry reruns this whole method, including the registration check above.
                    return await ShowErrorAndRetry(response.InternalError.Value, () => FinishDepositing(depositData, sessionId, depositType, 
                        isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess));
                }

                if (response.Response.Data == null)
                {
                    return await ShowErrorAndRetry(ErrorCodeHelper.GetHumanizedInternalError(-1), () => FinishDepositing(depositData, sessionId, depositType, 
                        isNeedToUpdateHomeTabAfterSuccess, isNeedToUpdateProgressionAfterSuccess, showCurrencyAnimationAfterSuccess));
                }

                // Send the event to AppsFlyer
                Dictionary<string, string> appsFlyerPurchaseEventValues = new Dictionary<string, string>();
                // All AppsFlyer values are strings; revenue is the decimal amount formatted with
                // the current culture, so 9.99m becomes "9.99", or "9,99" under a comma-decimal
                // culture.
                appsFlyerPurchaseEventValues.Add("af_currency", "USD");
                appsFlyerPurchaseEventValues.Add("af_revenue", $"{depositData.DepositAmount}");
                appsFlyerPurchaseEventValues.Add("af_order_id", depositData.ProductId);
                appsFlyerPurchaseEventValues.Add("af_receipt_id", response.Response.Data.TransactionId);

                AppsFlyer.sendEvent(AFInAppEvents.PURCHASE, appsFlyerPurchaseEventValues);

                // Send this info to Devtodev
                Analytics.Instance.IdentifyUserInsideApp();

                // Firebase
                var paymentType = "";

                // Free and any other type leave paymentType empty, and that empty value is what
                // the analytics event below receives.
                switch (depositType)
                {
                    case DepositPaymentSystemType.ApplePay:
                        paymentType = "applepay";
                        break;
                    case DepositPaymentSystemType.CreditCard:
                        paymentType = "creditcard";
                        break;
                    case DepositPaymentSystemType.PayPal:
                        paymentType = "paypal";
                        break;
                }

                // The Firebase value parameter takes a double, so the decimal amount is converted;
                // currency is fixed to USD, as in the AppsFlyer event.
                FirebaseAnalytics.LogEvent(
                    FirebaseAnalytics.EventPurchase,
                    new Firebase.Analytics.Parameter(
                        FirebaseAnalytics.ParameterCurrency, "USD"),
                    new Firebase.Analytics.Parameter(
                        FirebaseAnalytics.ParameterItemId, depositData.ProductId),
                    new Firebase.Analytics.Parameter(
                        FirebaseAnalytics.ParameterTransactionId, response.Response.Data.TransactionId),
                    new Firebase.Analytics.Parameter(
                        FirebaseAnalytics.ParameterValue, Decimal.ToDouble(depositData.DepositAmount))
                );

                // Log to one-time dev to dev method
                Analytics.Instance.LogEvent("completed", "deposit",
                    "store", paymentType, depositData.DepositPackageName, "credit", response.Response.Data.TransactionId,
                    $"{depositData.DepositAmount}", $"{depositData.BonusAmount}", $"{depositData.TokensAmount}", null,
                    new StringBuilder("")
                        .Append(Analytics.ToKvpFormat("deposit_id", depositData.DepositSessionGuid))
                        .Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip))
                        .ToString());

                // Use this for overall "completed" -> we have to send twice here
                Analytics.Instance.LogEvent("completed_deposit");
                
                SetSpinnerState(false);

                // Free deposits skip the success popup; for paid ones both callbacks resolve true,
                // so this wait only holds the next steps until the popup is dismissed.
                if (depositType != DepositPaymentSystemType.Free)
                {
                    var needToContinueDepositing = new TaskCompletionSource<bool>();

                    PopupNavManager.Instance.ShowInfoPopup("Success", "Your deposit is complete!", "Continue", () => { needToContinueDepositing.TrySetResult(true); }, true,
                        () => { needToContinueDepositing.TrySetResult(true); });

                    await needToContinueDepositing.Task;
                }

                // Raised after the success popup has been dismissed; resultType tells subscribers
                // whether sign-in or registration happened during this deposit.
                NotifyPurchaseFinished(new DepositData(depositData.ProductId, response.Response.Data.TransactionId, depositData.DepositAmount, depositData.BonusAmount, depositData.TokensAmount),
                    resultType);

                UserManager.Instance.IsDepositor = true;

                // Unlocks the same three session features after every successful finish, free
                // deposits included.
                SessionManager.Instance.AddUnlockedFeatureDuringSession(SessionManager.UnlockedFeature.LimitedTimeOnlyTournaments, SessionManager.UnlockedFeature.DynamicDepositOffers,
                    SessionManager.UnlockedFeature.HideStarterPack);

                // No wallet refresh happens here without showCurrencyAnimationAfterSuccess; with
                // it, progression is refreshed too when isNeedToUpdateProgressionAfterSuccess is
                // set.
                if (showCurrencyAnimationAfterSuccess)
                {
                    if (isNeedToUpdateProgressionAfterSuccess)
                    {
                        await UserWalletManager.Instance.UpdateUserWalletAndProgression(true, "home");
                    }
                    else
                    {
                        await UserWalletManager.Instance.UpdateUserWallet(true, "home");
                    }
                }

                if (isNeedToUpdateHomeTabAfterSuccess)
                {
                    // Null-conditional, so nothing happens when no handler is assigned.
                    HomeTabController.UpdateHomeTabRequestedExternally?.Invoke();
                }

                // Success result with the recorded user status and the server's action token.
                return new DepositResultData(true, resultType, response.Response.Data.ActionToken);
            }
            catch (Exception e)
            {
                // Any exception in the finish steps is logged by message and reported as a failed
                // result.
                Debug.LogError(e.Message);
            }

            return DepositResultData.Failed();
        }

        /// <summary>
        /// Hides the spinner and shows the error with retry and cancel callbacks. On retry it shows
        /// the spinner again and awaits taskToRetry, which may come back here, so retries repeat
        /// for as long as the user keeps choosing retry. Cancel returns a failed result.
        /// </summary>
        private async Task<DepositResultData> ShowErrorAndRetry(InternalError error, Func<Task<DepositResultData>> taskToRetry)
        {
            var errorConfirmationTask = new TaskCompletionSource<bool>();

            SetSpinnerState(false);

            ErrorHandler.HandleError(
                error, () => { errorConfirmationTask.TrySetResult(true); }, () => { errorConfirmationTask.TrySetResult(false); }, "deposit");

            var needToContinue = await errorConfirmationTask.Task;

            if (needToContinue)
            {
                SetSpinnerState(true);
                return await taskToRetry();
            }

            return DepositResultData.Failed();
        }

        /// <summary>
        /// True while this class has the loading HUD shown; only SetSpinnerState and Clear change
        /// it.
        /// </summary>
        private bool loadingSpinnerActive;

        /// <summary>
        /// Calls Show or Hide only on a real state change, so repeated calls with the same value do
        /// nothing; the sequence true, true, false gives one Show and one Hide. A Show or Hide made
        /// elsewhere is not reflected in the flag.
        /// </summary>
        private void SetSpinnerState(bool newState)
        {
            if (newState && !loadingSpinnerActive)
            {
                LoadingHUDManager.Instance.Show();
                loadingSpinnerActive = newState;
            }
            else
            {
                if (!newState && loadingSpinnerActive)
                {
                    LoadingHUDManager.Instance.Hide();
                    loadingSpinnerActive = newState;
                }
            }
        }
    }
}
