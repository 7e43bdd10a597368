/*
 * Shows a deposit popup whose art, amounts, availability count and timer all come from the intent.
 * Initialize applies the sprites, formats the value badge, the price and the amount labels, writes
 * the availability line, and always starts the timer with the intent's callback. ResetState blanks
 * the labels and the background and stops the timer; OnDisable also stops the timer. Clicks reach
 * outside code through PurchaseClicked and ClosedClicked.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Views
{
    /// <summary>
    /// DepositAmount must be nonzero because it divides BonusAmount for the badge. TimerEndDate is
    /// not nullable, so every popup built from this intent gets a timer.
    /// </summary>
    public class DynamicDepositPopupViewIntent
    {
        public Sprite Background;
        public Sprite PurchaseButtonBackground;
        public Sprite MoreValueSprite;
        public Decimal DepositAmount;
        public Decimal BonusAmount;
        public Decimal VirtualCurrencyAmount;
        public int MaxAvailableAmount;
        public int CurrentAvailableAmount;
        public DateTime TimerEndDate;
        public Action TimerEndedAction;
    }
    
    public class DynamicDepositPackPopupView : NavView<DynamicDepositPopupViewIntent>
    {
        private const string ValueBadgeBaseText = "{0}%";
        private const string PurchaseButtonBaseText = "Only {0}";
        private const string AvailableAmountBaseText = "{0}/{1} Available";

        [SerializeField]
        private Image background;
        
        [SerializeField]
        private Image purchaseButtonBackground;
        
        [SerializeField]
        private TextMeshProUGUI availableAmountsText;

        [SerializeField]
        private TextMeshProUGUI valueBadgePercentage;

        [SerializeField]
        private Image valueBadgeImage;

        [SerializeField]
        private TextMeshProUGUI purchaseButtonText;

        [SerializeField]
        private TextMeshProUGUI cashAmount;

        [SerializeField]
        private TextMeshProUGUI bonusCashAmount;

        [SerializeField]
        private TextMeshProUGUI tokensAmount;
        
        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button purchaseButton;
        
        [SerializeField]
        private TimerView timerView;
        
        /// <summary>
        /// Stops the timer whenever the GameObject is disabled, whether or not ResetState runs.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public event Action PurchaseClicked = () => { };
        public event Action ClosedClicked = () => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            closeButton.onClick.AddListener(OnCloseClicked);
            purchaseButton.onClick.AddListener(OnPurchaseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            closeButton.onClick.RemoveListener(OnCloseClicked);
            purchaseButton.onClick.RemoveListener(OnPurchaseClicked);
        }

        /// <summary>
        /// Blanks the background sprite and each label that Initialize fills, and stops the timer.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            
            background.sprite = null;
            availableAmountsText.text = string.Empty;
            timerView.DisableTimerView();
            valueBadgePercentage.text = string.Empty;
            purchaseButtonText.text = string.Empty;
            cashAmount.text = string.Empty;
            bonusCashAmount.text = string.Empty;
            tokensAmount.text = string.Empty;
        }

        public override void Initialize()
        {
            base.Initialize();

            background.sprite = Intent.Background;
            purchaseButtonBackground.sprite = Intent.PurchaseButtonBackground;
            valueBadgeImage.sprite = Intent.MoreValueSprite;
            // This uses the same float rounding as the badge math: bonus 20 on deposit 80 gives
            // 0.25, which shows as "25%".
            valueBadgePercentage.text = string.Format(ValueBadgeBaseText, Mathf.RoundToInt((float)(Intent.BonusAmount / Intent.DepositAmount) * 100f));
            purchaseButtonText.text = string.Format(PurchaseButtonBaseText, CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.DepositAmount));

            cashAmount.text = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.DepositAmount);
            bonusCashAmount.text = CurrencyType.BonusCash.GetHumanizedBalanceAmountText(Intent.BonusAmount);
            tokensAmount.text = CurrencyType.VirtualCurrency.GetHumanizedBalanceAmountText(Intent.VirtualCurrencyAmount, true);

            // Current comes first, then max, so 2 left out of 5 reads "2/5 Available".
            availableAmountsText.text = string.Format(AvailableAmountBaseText, Intent.CurrentAvailableAmount, Intent.MaxAvailableAmount);
            
            // TimerEndedAction is passed straight to the timer. Unlike the custom pack popup, this
            // view does not hand over its own Close; the caller decides what happens at the end.
            timerView.Init(Intent.TimerEndDate, Intent.TimerEndedAction);
        }

        /// <summary>
        /// Because the handler removes itself, the purchase event fires at most once per
        /// subscription, while closing can be repeated.
        /// </summary>
        private void OnPurchaseClicked()
        {
            purchaseButton.onClick.RemoveListener(OnPurchaseClicked);
            PurchaseClicked.Invoke();
        }

        private void OnCloseClicked()
        {
            ClosedClicked.Invoke();
        }
    }
}
