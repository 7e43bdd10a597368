/*
 * Fills a deposit-pack popup from an intent that holds the deposit, bonus and virtual-currency
 * amounts, a pack type and an optional timer end. Initialize first uses the pack type to pick the
 * text, the sprites and the inner content to show. It then writes the value badge, the struck
 * price, the button price and the three amount labels, and starts the timer only if an end date
 * was given. Button clicks reach outside code as CloseClicked and PurchaseClicked events.
 * Initialize reads Intent, so the intent must be set before it runs.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.DepositingCash.Data;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Views
{
    /// <summary>
    /// Initialize reads this as input. DepositAmount divides BonusAmount for the value badge, so it
    /// must be nonzero, because decimal division by zero throws.
    /// </summary>
    public class DepositCustomPackPopupViewIntent
    {
        public Decimal DepositAmount;
        public Decimal BonusAmount;
        public Decimal VirtualCurrencyAmount;
        public DepositCustomPackType PackType;
        /// <summary>
        /// When this is null, no timer is started. When it has a value, the timer starts with the
        /// view's Close as its callback.
        /// </summary>
        public DateTime? TimerEndDate;
    }

    public class DepositCustomPackPopupView : NavView<DepositCustomPackPopupViewIntent>
    {
        /// <summary>
        /// In this format string and the next, {0} takes the rounded bonus percentage and the
        /// humanized deposit price respectively.
        /// </summary>
        private const string ValueBadgeBaseText = "{0}%";
        private const string PurchaseButtonBaseText = "Only {0}";
        private const string LimitedOfferText = "Limited for 1 time purchase";
        
        /// <summary>
        /// Holds one set of art per pack type. Initialize copies the title and background sprites
        /// for every type, and the inner sprite for every type except Starter.
        /// </summary>
        [Serializable]
        private class SpriteData
        {
            [SerializeField]
            public Sprite titleSprite;
            [SerializeField]
            public Sprite innerSprite;
            [SerializeField]
            public Sprite backgroundSprite;
        }
        
        [SerializeField]
        private Image titleImage;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Image innerImage;

        [SerializeField]
        private GameObject starterPackInnerContent;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button purchaseButton;

        [SerializeField]
        private TextMeshProUGUI innerText;

        [SerializeField]
        private TextMeshProUGUI bottomText;

        [SerializeField]
        private TextMeshProUGUI valueBadgePercentage;

        [SerializeField]
        private TextMeshProUGUI wasAmountText;

        [SerializeField]
        private TextMeshProUGUI purchaseButtonText;

        [SerializeField]
        private TextMeshProUGUI cashAmount;

        [SerializeField]
        private TextMeshProUGUI bonusCashAmount;

        [SerializeField]
        private TextMeshProUGUI tokensAmount;

        [SerializeField]
        private TimerView timerView;
        
        /// <summary>
        /// Each of these sets is read by exactly one case of the switch in Initialize.
        /// </summary>
        [Header("Sprites")]
        [SerializeField]
        private SpriteData runningLowSpriteData;
        [SerializeField]
        private SpriteData starterPackSpriteData;
        [SerializeField]
        private SpriteData personalOfferSpriteData;
        [SerializeField]
        private SpriteData justForYouSpriteData;
        [SerializeField]
        private SpriteData specialOfferSpriteData;
        [SerializeField]
        private SpriteData missingSomethingSpriteData;

        /// <summary>
        /// Starting both events with empty delegates lets the view raise them with no null check,
        /// even when nothing has subscribed.
        /// </summary>
        public event Action CloseClicked = () => { };
        public event Action PurchaseClicked = () => { };

        /// <summary>
        /// The same method groups are removed in UnsubscribeFromUiEvents. Calling this twice
        /// without unsubscribing in between would add each handler twice.
        /// </summary>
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
        /// Only the timer is cleared here. Labels and sprites are left for the next Initialize to
        /// overwrite.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            timerView.DisableTimerView();
        }

        public override void Initialize()
        {
            base.Initialize();

            // Each case sets the inner text, toggles the starter-only content and the inner image,
            // swaps the sprites, and shows or hides the bottom line. A type with no case falls to
            // default, which leaves all of these as they were.
            switch (Intent.PackType)
            {
                case DepositCustomPackType.PersonalOffer:
                    innerText.text = "Grab the perfect\ndeal for you!";
                    innerText.gameObject.SetActive(true);
                    starterPackInnerContent.SetActive(false);
                    innerImage.enabled = true;
                    
                    titleImage.sprite = personalOfferSpriteData.titleSprite;
                    background.sprite = personalOfferSpriteData.backgroundSprite;
                    innerImage.sprite = personalOfferSpriteData.innerSprite;
                    
                    bottomText.gameObject.SetActive(false);
                    break;
                case DepositCustomPackType.JustForYou:
                    innerText.text = "Enjoy your\ntailor-made offer!";
                    innerText.gameObject.SetActive(true);
                    starterPackInnerContent.SetActive(false);
                    innerImage.enabled = true;

                    titleImage.sprite = justForYouSpriteData.titleSprite;
                    background.sprite = justForYouSpriteData.backgroundSprite;
                    innerImage.sprite = justForYouSpriteData.innerSprite;
                    
                    bottomText.gameObject.SetActive(false);
                    break;
                case DepositCustomPackType.SpecialOffer:
                    innerText.text = "The perfect deal\nfor you!";
                    innerText.gameObject.SetActive(true);
                    starterPackInnerContent.SetActive(false);
                    innerImage.enabled = true;

                    titleImage.sprite = specialOfferSpriteData.titleSprite;
                    background.sprite = specialOfferSpriteData.backgroundSprite;
                    innerImage.sprite = specialOfferSpriteData.innerSprite;
                    
                    bottomText.gameObject.SetActive(false);
                    break;
                // RunningLow keeps the inner text object active but empty.
                case DepositCustomPackType.RunningLow:
                    innerText.text = string.Empty;
                    innerText.gameObject.SetActive(true);
                    starterPackInnerContent.SetActive(false);
                    innerImage.enabled = true;

                    titleImage.sprite = runningLowSpriteData.titleSprite;
                    background.sprite = runningLowSpriteData.backgroundSprite;
                    innerImage.sprite = runningLowSpriteData.innerSprite;
                    
                    bottomText.gameObject.SetActive(false);
                    break;
                // Starter hides the inner image and shows its own content object instead, so its
                // innerSprite is never assigned. Like MissingSomething, it shows the
                // one-time-purchase bottom line.
                case DepositCustomPackType.Starter:
                    innerText.text = string.Empty;
                    innerText.gameObject.SetActive(true);
                    starterPackInnerContent.SetActive(true);
                    innerImage.enabled = false;

                    titleImage.sprite = starterPackSpriteData.titleSprite;
                    background.sprite = starterPackSpriteData.backgroundSprite;
                    
                    bottomText.text = LimitedOfferText;
                    bottomText.gameObject.SetActive(true);
                    break;
                case DepositCustomPackType.MissingSomething:
                    innerText.text = "Exclusive offer\ndesigned for you!";
                    innerText.gameObject.SetActive(true);
                    starterPackInnerContent.SetActive(false);
                    innerImage.enabled = true;

                    titleImage.sprite = missingSomethingSpriteData.titleSprite;
                    background.sprite = missingSomethingSpriteData.backgroundSprite;
                    innerImage.sprite = missingSomethingSpriteData.innerSprite;
                    
                    bottomText.text = LimitedOfferText;
                    bottomText.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
            
            // The decimal ratio is cast to float before it is scaled and rounded. Bonus 5 on
            // deposit 10 gives 0.5, then 50, then "50%". Bonus 1 on deposit 3 gives 33.33, which
            // rounds to "33%".
            valueBadgePercentage.text = string.Format(ValueBadgeBaseText, Mathf.RoundToInt((float)(Intent.BonusAmount / Intent.DepositAmount) * 100f));
            
            // The struck price is deposit plus bonus; for example, deposit 10 and bonus 5 give the
            // humanized text for 15 cash.
            wasAmountText.text = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.BonusAmount + Intent.DepositAmount);
            // The button shows only the deposit amount, wrapped in "Only {0}".
            purchaseButtonText.text = string.Format(PurchaseButtonBaseText, CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.DepositAmount));

            // Each amount is formatted by its own currency type. The virtual-currency call passes
            // an extra true that the other two calls leave out.
            cashAmount.text = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.DepositAmount);
            bonusCashAmount.text = CurrencyType.BonusCash.GetHumanizedBalanceAmountText(Intent.BonusAmount);
            tokensAmount.text = CurrencyType.VirtualCurrency.GetHumanizedBalanceAmountText(Intent.VirtualCurrencyAmount, true);

            // Without an end date, timerView.Init is not called for this showing.
            if (Intent.TimerEndDate.HasValue)
            {
                timerView.Init(Intent.TimerEndDate.Value, Close);
            }
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }

        /// <summary>
        /// The listener removes itself before raising the event, so later taps do nothing until
        /// SubscribeToUiEvents adds it again. The close button has no such guard.
        /// </summary>
        private void OnPurchaseClicked()
        {
            purchaseButton.onClick.RemoveListener(OnPurchaseClicked);
            PurchaseClicked.Invoke();
        }
    }
}
