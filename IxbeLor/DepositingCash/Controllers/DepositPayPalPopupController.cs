/*
 * Runs a PayPal deposit. Show starts StartPayPalDepositAsync without awaiting it; that method asks
 * DepositingCashManager to start the purchase for the session, then opens the returned checkout
 * URL. It uses a safe-browsing view, an embedded full-screen UniWebView or the system browser,
 * whichever is supported first. The outcome arrives later, either as a deep link carrying a
 * paypalStatus value or as the user closing the browser view. CloseDeposit and CancelDeposit end
 * the deposit: they tear down any web view, resolve the intent's TaskCompletionSource with a
 * DepositPayPalResult and close the popup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.Views;
using IxbeLor.LoadingHUD.Managers;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    /// <summary>
    /// Result holds the error message on failure and the session id on success or cancel.
    /// </summary>
    public class DepositPayPalResult
    {
        public enum DepositPayPalStatus
        {
            OnDepositSuccess,
            OnDepositFail,
            OnDepositCancel
        }

        public DepositPayPalStatus Status { get; }
        public string Result { get; }

        public DepositPayPalResult(DepositPayPalStatus status, string result)
        {
            Status = status;
            Result = result;
        }
    }

    public class DepositPayPalPopupIntent
    {
        public string SessionId;
        public string ProductId;
        public bool IsSavePaymentInstrument;
        /// <summary>
        /// Resolved at most once through TrySetResult; any later outcome, such as a deep link after
        /// a cancel, is ignored.
        /// </summary>
        public TaskCompletionSource<DepositPayPalResult> Tcs;
    }

    public class DepositPayPalPopupController : NavViewController<DepositPayPalPopupView, DepositPayPalPopupIntent,
        EmptyIntent>
    {
        private UniWebViewSafeBrowsing _webViewSafeBrowsing;
        private UniWebView _webView;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            // A deep link carrying paypalStatus is how a finished checkout reaches this
            // controller, and only while it is subscribed.
            Application.deepLinkActivated += OnDeepLinkActivated;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            Application.deepLinkActivated -= OnDeepLinkActivated;
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            // Removes any web view still open, so it does not stay on screen after the popup.
            ResetWebView();
        }

        public override void Show(object intent)
        {
            base.Show(intent);
            StartPayPalDepositAsync().FireAndForget(nameof(StartPayPalDepositAsync));
        }

        private async Task StartPayPalDepositAsync()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            ServerResponseMessage<PostPurchaseStartResponse> response =
                await LazySingleton<DepositingCashManager>.Instance.StartPurchaseAsync(Intent.SessionId, oneTimePurchaseToken: "",
                    Intent.IsSavePaymentInstrument);
            // Hidden before the response is checked, so each branch below runs with the HUD off.
            LazySingleton<LoadingHUDManager>.Instance.Hide();

            // A server-side error ends the deposit as a failure with that error's message.
            if (response.InternalError != null)
            {
                CloseDeposit(response.InternalError.Value);
                return;
            }

            string checkoutUrl = response.Response.Data?.CheckOutUrl;
            if (!string.IsNullOrEmpty(checkoutUrl))
            {
                Open(checkoutUrl);
            }
            else
            {
                // A response without a checkout URL counts as a failure, using the humanized error
                // for code -1.
                InternalError error = ErrorCodeHelper.GetHumanizedInternalError(-1);
                CloseDeposit(error);
            }
        }

        private void Open(string url)
        {
            ResetWebView();
            if (UniWebViewSafeBrowsing.IsSafeBrowsingSupported)
            {
                OpenUniWebViewSafeBrowsing(url);
            }
            else if (UniWebView.IsWebViewSupported)
            {
                OpenUniWebView(url);
            }
            else
            {
                // Here no view is tracked, so the result can only come from a deep link.
                Application.OpenURL(url);
            }
        }

        private void OpenUniWebViewSafeBrowsing(string url)
        {
            var safeBrowsing = UniWebViewSafeBrowsing.Create(urlString: url);
            safeBrowsing.OnSafeBrowsingFinished += OnSafeBrowsingFinished;
            safeBrowsing.Show();
            _webViewSafeBrowsing = safeBrowsing;
        }

        private void OpenUniWebView(string url)
        {
            var go = new GameObject("UniWebView");
            UniWebView view = go.AddComponent<UniWebView>();

            // Closing the embedded view counts as a cancel; returning true lets the view close.
            view.OnShouldClose += (_) =>
            {
                CancelDeposit();
                return true;
            };
            view.Frame = new Rect(0, 0, Screen.width, Screen.height);
            view.Load(url);
            view.Show();

            _webView = view;
        }

        private void ResetWebView()
        {
            if (_webViewSafeBrowsing != null)
            {
                // Detaching the handler before Dismiss means no finish callback from this view can
                // report a cancel once teardown has started.
                _webViewSafeBrowsing.OnSafeBrowsingFinished -= OnSafeBrowsingFinished;
                _webViewSafeBrowsing.Dismiss();
                _webViewSafeBrowsing = null;
            }

            if (_webView != null)
            {
                UnityEngine.Object.Destroy(_webView.gameObject);
                _webView = null;
            }
        }

        private void CloseDeposit(InternalError error)
        {
            ResetWebView();
            Intent?.Tcs.TrySetResult(new DepositPayPalResult(DepositPayPalResult.DepositPayPalStatus.OnDepositFail,
                error.Message));
            Close();
        }

        private void CloseDeposit()
        {
            ResetWebView();
            Intent?.Tcs.TrySetResult(new DepositPayPalResult(DepositPayPalResult.DepositPayPalStatus.OnDepositSuccess,
                Intent.SessionId));
            Close();
        }

        private void CancelDeposit()
        {
            ResetWebView();
            Intent?.Tcs.TrySetResult(new DepositPayPalResult(DepositPayPalResult.DepositPayPalStatus.OnDepositCancel,
                Intent.SessionId));
            Close();
        }

        /// <summary>
        /// Ending the safe-browsing session is treated as a cancel.
        /// </summary>
        private void OnSafeBrowsingFinished(UniWebViewSafeBrowsing browsing)
        {
            CancelDeposit();
        }

        private void OnDeepLinkActivated(string url)
        {
            // A null link fails the deposit with the humanized error for code 0.
            if (url == null)
            {
                CloseDeposit(ErrorCodeHelper.GetHumanizedInternalError(0));
                return;
            }

            const string modalRoute = "://";
            const int maxSplitResult = 2;
            const string statusStr = "paypalStatus";
            const string equalChar = "=";
            var deepLinkData = url.Split(new[] { modalRoute }, maxSplitResult, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            int keyValueDataIndex = deepLinkData.FindIndex(str => str.Contains(statusStr + equalChar));

            // Without a paypalStatus segment the status is set to -1, which falls to the default
            // failure case.
            if (keyValueDataIndex == -1)
            {
                HandlePaypalStatusCode("-1");
                return;
            }

            string statusResult = deepLinkData[keyValueDataIndex].Split(equalChar[0])[1];
            HandlePaypalStatusCode(statusResult);
        }

        private void HandlePaypalStatusCode(string statusCode)
        {
            // An empty status, as from a link ending in paypalStatus=, fails with error code 0.
            if (string.IsNullOrEmpty(statusCode))
            {
                InternalError error = ErrorCodeHelper.GetHumanizedInternalError(0);
                CloseDeposit(error);
                return;
            }

            // Only 201 counts as success and 204 as cancel; any other value fails the deposit.
            switch (statusCode)
            {
                case "204":
                    CancelDeposit();
                    break;
                case "201":
                    CloseDeposit();
                    break;
                default:
                    CloseDeposit(ErrorCodeHelper.GetHumanizedInternalError(0));
                    break;
            }
        }
    }
}
