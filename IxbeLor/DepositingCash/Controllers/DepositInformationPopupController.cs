/*
 * Shows the deposit information popup, where the player picks a payment system and must tick the
 * terms checkbox before depositing. Show logs three analytics events tagged with the intent's
 * deposit session GUID, then passes the amounts, payment options and flags to the view. The choice
 * goes back through the intent's TaskCompletionSource: the chosen payment system when depositing
 * starts, or None when the popup is closed. Side buttons open a bonus-cash information popup and a
 * terms web popup without setting that result.
 */
using System;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DepositingCash.Views;
using IxbeLor.User.Managers;
using IxbeLor.WebView.Coontrollers;

namespace IxbeLor.DepositingCash.Controllers
{
    public class DepositInformationPopupController : NavViewController<DepositInformationPopupView,
        DepositInformationPopupIntent, DepositInformationViewIntent>
    {
        private UniWebView _webView;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.BonusAmountInfoButtonClicked += ViewOnBonusAmountInfoButtonClicked;
            View.StartDepositingClicked += ViewOnStartDepositingClicked;
            // The view supplies the URL, and ShowWebView opens it in a separate web popup.
            View.TermsAndConditionsClicked += ShowWebView;
            View.CloseClicked += CloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.BonusAmountInfoButtonClicked -= ViewOnBonusAmountInfoButtonClicked;
            View.StartDepositingClicked -= ViewOnStartDepositingClicked;
            View.TermsAndConditionsClicked -= ShowWebView;
            View.CloseClicked -= CloseClicked;
        }
        
        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            // Destroys any UniWebView still referenced when the view unloads.
            if (_webView != null)
                UnityEngine.Object.Destroy(_webView);
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // This is the first of three events: the deposit click with the package name, then a
            // bare clicked_deposit action, then the popup view.
            Analytics.Instance.LogEvent("clicked", "deposit", "pop_up", Intent.DepositPackageName,
                "deposit_package",
                realCash: $"{Intent.DepositAmount}", bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.TokensAmount}",
                misc: new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat("deposit_id", Intent.DepositSessionGuid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip)).ToString());

            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "clicked_deposit");
            
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "viewed",
                @object: "pop_up",
                screen: "store",
                value1: "deposit_information",
                value2: "deposit_package",
                idString: Intent.ProductId,
                realCash: $"{Intent.DepositAmount}",
                bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.TokensAmount}",
                misc: new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat("deposit_id", Intent.DepositSessionGuid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip)).ToString());
            
            ShowView(new DepositInformationViewIntent
            {
                DepositAmount = Intent.DepositAmount,
                BonusAmount = Intent.BonusAmount,
                NewBalanceAmount = Intent.NewBalanceAmount,
                AvailablePaymentSystemTypes = Intent.AvailablePaymentSystemTypes,
                IsAmexAvailable = Intent.IsAmexAvailable,
                IsPlayAgain = Intent.IsPlayAgain,
                IsRandomBonus = Intent.IsRandomBonus
            });
        }

        private void ViewOnStartDepositingClicked(DepositPaymentSystemType depositType,
            bool isTermsAndConditionsOn)
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // If the terms checkbox is off, the popup stays open and Tcs stays unresolved. Only an
            // info popup is shown, and its callback does nothing.
            if (!isTermsAndConditionsOn)
            {
                PopupNavManager.Instance.ShowInfoPopup("Error", $"You must be 18 years or\nolder in order to proceed.",
                    "Continue", () => { });
                return;
            }

            // On a valid choice, the popup closes and the awaiting caller receives the selected
            // payment system. TrySetResult does nothing if Tcs was already resolved.
            Close();
            Intent.Tcs.TrySetResult(depositType);
        }

        private void ViewOnBonusAmountInfoButtonClicked()
        {
            // Opens on top of this popup and passes on the session GUID and product id, so its
            // view event can be tied to this deposit.
            PopupNavManager.Instance.ShowPopup<DepositInnerInformationPopupController>(new DepositInnerInformationPopupIntent
            {
                DepositSessionGuid = Intent.DepositSessionGuid,
                ProductID = Intent.ProductId
            });
        }

        private void OnCloseWebView()
        {
            _webView.Stop();
            UnityEngine.Object.Destroy(_webView);
        }

        private void ShowWebView(string url)
        {
            // The title is fixed; only the URL comes from the view.
            PopupNavManager.Instance.ShowPopup<WebPopupController>(new WebPopupIntent
            {
                Title = "Terms and Conditions",
                Url = url
            });
        }
        
        private void CloseClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "closed",
                @object: "pop_up",
                screen: "store",
                value1: "deposit_information",
                value2: "deposit_package",
                realCash: $"{Intent.DepositAmount}",
                bonusCash: $"{Intent.BonusAmount}",
                token: $"{Intent.TokensAmount}",
                misc: new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat("deposit_id", Intent.DepositSessionGuid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip)).ToString());
            
            // Closing resolves with None, which tells the caller no payment system was chosen; if
            // the result was already set, this call has no effect.
            Intent.Tcs.TrySetResult(DepositPaymentSystemType.None);
            Close();
        }
    }
}
