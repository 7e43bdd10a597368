/*
 * Shows a deposit summary for a card already on file and reports the outcome through the intent's
 * TaskCompletionSource. Paying returns the stored one-time purchase token, entering a new card
 * returns data from a nested card details popup, and closing returns null. Most intent fields go
 * to the view for display, while the token, capture context and session id are used only by the
 * handlers.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Views;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    /// <summary>
    /// Input for the popup; Tcs takes the first result any handler sets, and later TrySetResult
    /// calls have no effect.
    /// </summary>
    public class DepositInfoCardPopupIntent
    {
        public string ProductId;
        public string CaptureContext;
        public string DepositSessionGuid;
        public string OneTimePurchaseToken;
        public decimal DepositAmount;
        public decimal BonusAmount;
        /// <summary>
        /// Passed to the view unchanged as a function, so the view decides which amount it is
        /// evaluated with.
        /// </summary>
        public Func<decimal, decimal> NewBalanceAmount;
        public System.Collections.Generic.List<DepositPaymentSystemType> AvailablePaymentSystemTypes;
        public bool IsAmexAvailable;
        public string CardNumberMasked;
        public Data.CreditCardType CardType;
        public bool IsPlayAgain;
        public bool IsRandomBonus;
        public TaskCompletionSource<CreditCardTransactionData> Tcs;
    }

    public class DepositInfoCardPopupController : NavViewController<DepositInfoCardPopupView, DepositInfoCardPopupIntent,
        DepositInfoCardPopupViewIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CloseClicked += OnCloseClicked;
            View.BonusAmountInfoClicked += OnBonusAmountInfoClicked;
            View.CompletePaymentClicked += OnCompletePaymentClicked;
            View.EditCardClicked += OnEditCardClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CloseClicked -= OnCloseClicked;
            View.BonusAmountInfoClicked -= OnBonusAmountInfoClicked;
            View.CompletePaymentClicked -= OnCompletePaymentClicked;
            View.EditCardClicked -= OnEditCardClicked;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);

            ShowView(new DepositInfoCardPopupViewIntent
            {
                DepositAmount = Intent.DepositAmount,
                BonusAmount = Intent.BonusAmount,
                NewBalanceAmount = Intent.NewBalanceAmount,
                AvailablePaymentSystemTypes = Intent.AvailablePaymentSystemTypes,
                IsAmexAvailable = Intent.IsAmexAvailable,
                CardNumberMasked = Intent.CardNumberMasked,
                CardType = Intent.CardType,
                IsPlayAgain = Intent.IsPlayAgain,
                IsRandomBonus = Intent.IsRandomBonus
            });
        }

        /// <summary>
        /// The null result is set even if closing throws, so the caller is not left waiting after a
        /// close.
        /// </summary>
        private async void OnCloseClicked()
        {
            try
            {
                await CloseAsync();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            Intent.Tcs?.TrySetResult(null);
        }

        private void OnBonusAmountInfoClicked()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            PopupNavManager.Instance.ShowPopup<DepositInnerInformationPopupController>(new DepositInnerInformationPopupIntent
            {
                DepositSessionGuid = Intent.DepositSessionGuid, 
                ProductID = Intent.ProductId
            });
        }

        /// <summary>
        /// When the intent disallows Amex and the card is Amex, the alert is shown and the method
        /// returns without closing or completing Tcs, leaving the popup open. Otherwise the popup
        /// closes, a sound plays, and the one-time purchase token is returned with RememberCard
        /// false; the token is returned even if closing failed.
        /// </summary>
        private async void OnCompletePaymentClicked()
        {
            try
            {
                if (Intent.CardType == Data.CreditCardType.Amex && !Intent.IsAmexAvailable)
                {
                    PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                    {
                        TitleText = "Error",
                        DescriptionText = "American Express is not\naccepted.",
                        AcceptButtonText = "Continue"
                    });
                    return;
                }


                await CloseAsync();
                MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
                
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            Intent.Tcs?.TrySetResult(new CreditCardTransactionData(Intent.OneTimePurchaseToken, false));
        }

        /// <summary>
        /// Opens the card details popup with its own TaskCompletionSource and waits on it.
        /// </summary>
        private async void OnEditCardClicked()
        {
            try
            {
                var tcs = new TaskCompletionSource<CreditCardTransactionData>();
                
                MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

                
                PopupNavManager.Instance.ShowPopup<CreditCardDetailsPopupController>(new CreditCardDetailsPopupControllerIntent
                {
                    ProductId = Intent.ProductId,
                    CaptureContext = Intent.CaptureContext,
                    IsAmexAvailable = Intent.IsAmexAvailable,
                    DepositSessionGuid = Intent.DepositSessionGuid,
                    Tcs = tcs
                });

                var result = await tcs.Task;
                // A non-null result carries a new token, so this popup closes and forwards it.
                // Null, from the details popup being closed, leaves this popup open with its own
                // Tcs still pending.
                if (result != null)
                {
                    await CloseAsync();
                    Intent.Tcs?.TrySetResult(result);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                
                // Any exception while opening or waiting completes Tcs with null so the caller is
                // not left waiting.
                Intent.Tcs?.TrySetResult(null);
            }
        }
    }
}
