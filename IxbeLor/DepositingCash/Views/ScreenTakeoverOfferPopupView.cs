/*
 * Shows a screen takeover offer whose artwork is chosen by the intent's PackType from an
 * inspector-set offersData list. The deposit, bonus cash and token amounts come straight from the
 * intent. Close and purchase clicks are raised as events. The purchase handler unsubscribes itself
 * before raising, so repeated taps raise PurchaseClicked once per subscription.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Data;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Views {
    /// <summary>
    /// Amounts and pack type the view displays; PackType selects the matching offersData entry.
    /// </summary>
    public class ScreenTakeoverOfferPopupViewIntent {
        public decimal DepositAmount;
        public decimal BonusAmount;
        public decimal VirtualCurrencyAmount;
        public ScreenTakeoverOfferType PackType;
    }

    public class ScreenTakeoverOfferPopupView : NavView<ScreenTakeoverOfferPopupViewIntent> {
        public event Action CloseClicked = () => { };
        public event Action PurchaseClicked = () => { };

        [SerializeField] private Image headerImage;
        [SerializeField] private GameObject fireworksObject;
        [SerializeField] private GameObject fireworksObjectInverted;
        [SerializeField] private Image mainImage;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button purchaseButton;
        [SerializeField] private TextMeshProUGUI cashAmount;
        [SerializeField] private TextMeshProUGUI bonusCashAmount;
        [SerializeField] private TextMeshProUGUI tokensAmount;

        [SerializeField] private List<OfferData> offersData;

        public override void SubscribeToUiEvents() {
            base.SubscribeToUiEvents();

            closeButton.onClick.AddListener(OnCloseClicked);
            purchaseButton.onClick.AddListener(OnPurchaseClicked);
        }

        public override void UnsubscribeFromUiEvents() {
            base.UnsubscribeFromUiEvents();

            closeButton.onClick.RemoveListener(OnCloseClicked);
            purchaseButton.onClick.RemoveListener(OnPurchaseClicked);
        }

        public override void Initialize() {
            // Find returns null when no entry has this PackType. In that case base.Initialize and
            // all artwork changes are skipped, but the amount texts below are still set.
            var desiredData = offersData.Find(data => data.offerType == Intent.PackType);

            if (desiredData != null) {
                base.Initialize();

                headerImage.sprite = desiredData.textSprite;
                mainImage.sprite = desiredData.mainSprite;
                backgroundImage.sprite = desiredData.background;
                // Exactly one of the two fireworks objects is active, chosen by the entry's
                // isFireworksInverted flag.
                fireworksObject.SetActive(!desiredData.isFireworksInverted);
                fireworksObjectInverted.SetActive(desiredData.isFireworksInverted);
            }

            cashAmount.text = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.Cash, Intent.DepositAmount, false, 0f);
            bonusCashAmount.text = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.BonusCash, Intent.BonusAmount, false, 0f);
            tokensAmount.text = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.VirtualCurrency, Intent.VirtualCurrencyAmount, true, 0f);
        }

        private void OnCloseClicked() => CloseClicked.Invoke();

        private void OnPurchaseClicked() {
            // Removing the listener first means a second tap before SubscribeToUiEvents runs again
            // raises nothing.
            purchaseButton.onClick.RemoveListener(OnPurchaseClicked);

            PurchaseClicked.Invoke();
        }

        /// <summary>
        /// One entry per offer type, assigned in the inspector; if two entries share a type, Find
        /// uses the first.
        /// </summary>
        [Serializable]
        private class OfferData {
            [SerializeField] public ScreenTakeoverOfferType offerType;
            [SerializeField] public Sprite textSprite;
            [SerializeField] public Sprite mainSprite;
            [SerializeField] public bool isFireworksInverted;
            [SerializeField] public Sprite background;
        }
    }
}
