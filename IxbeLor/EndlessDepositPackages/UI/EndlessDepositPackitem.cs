/*
 * Renders one endless deposit package card and routes its clicks. Initialize stores the package
 * id, lock state and click callback, fills the texts and background, and lays out up to four prize
 * amounts joined by plus signs. Taps on a locked card go out through the static
 * ShowTooltipRequested with the card's item id. On an unlocked card, the buy button passes the
 * package id to the stored callback. Initialize only switches prize elements on, so ResetState is
 * what clears a reused card.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Data;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable

namespace IxbeLor.EndlessDepositPackages.UI
{
    public class EndlessDepositPackitem : MonoBehaviour
    {
        private const string UnblockAnimationName = "EndlessDepositPackUnlock";
        /// <summary>
        /// Prize-row spacing is -350 when exactly two prizes show. With one, three or four prizes
        /// it is 0.
        /// </summary>
        private const int DefaultSpacingForElements = 0;
        private const int SpacingForTwoElements = -350;
        
        [SerializeField] private Button itemButton;
        [SerializeField] private Button buyButton;
        [SerializeField] private Image background;
        [SerializeField] private GameObject tooltip;
        [SerializeField] private GameObject lockItem;
        [SerializeField] private GameObject buttonReflection;
        [SerializeField] private TextMeshProUGUI countText;
        [SerializeField] private TextMeshProUGUI buttonText;
        [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;
        [SerializeField] private Animation itemAnimation;
        
        [SerializeField] private PrizeData cashPrize;
        [SerializeField] private PrizeData bonusCashPrize;
        [SerializeField] private PrizeData virtualCurrencyPrize;
        [SerializeField] private PrizeData xpPrize;
        
        [SerializeField] private GameObject leftPlus;
        [SerializeField] private GameObject centerPlus;
        [SerializeField] private GameObject rightPlus;
        
        /// <summary>
        /// Static and shared by every card, it carries the item id of a tapped locked card. It
        /// starts as an empty lambda, so invoking it needs no subscriber.
        /// </summary>
        public static Action<int> ShowTooltipRequested = _ => { };
        
        private System.Threading.CancellationTokenSource _cts;
        private System.Threading.CancellationToken _ct;
        
        private string _packageId;
        private bool _isLocked;
        private int _itemId;
        private Action<string> _onItemClick;

        /// <summary>
        /// Button listeners exist only while the card is enabled, so a disabled card raises no
        /// clicks.
        /// </summary>
        private void OnEnable()
        {
            SubscribeToUiEvents();
        }
        
        private void OnDisable()
        {
            UnsubscribeFromUiEvents();
        }

        private void SubscribeToUiEvents()
        {
            itemButton.onClick.AddListener(OnItemBackgroundClicked);
            buyButton.onClick.AddListener(OnBuyButtonClicked);
        }

        private void UnsubscribeFromUiEvents()
        {
            itemButton.onClick.RemoveListener(OnItemBackgroundClicked);
            buyButton.onClick.RemoveListener(OnBuyButtonClicked);
        }

        /// <summary>
        /// Turns off the lock, the reflection, the plus signs and every prize object and text.
        /// SetPrizes never turns these off, so this is how a previous package's prizes get cleared.
        /// </summary>
        public void ResetState()
        {
            buttonReflection.SetActive(false);
            lockItem.SetActive(false);
            leftPlus.SetActive(false);
            centerPlus.SetActive(false);
            rightPlus.SetActive(false);
            cashPrize.prizeObject.SetActive(false);
            cashPrize.prizeText.gameObject.SetActive(false);
            bonusCashPrize.prizeObject.SetActive(false);
            bonusCashPrize.prizeText.gameObject.SetActive(false);
            virtualCurrencyPrize.prizeObject.SetActive(false);
            virtualCurrencyPrize.prizeText.gameObject.SetActive(false);
            xpPrize.prizeObject.SetActive(false);
            xpPrize.prizeText.gameObject.SetActive(false);
        }

        public void Initialize(Data.EndlessPacksData.DepositPackage packageData, Action<string> onItemClick, int itemId)
        {
            _itemId = itemId;
            _packageId = packageData.Id;
            // Only the Locked status counts as locked. Any other status leaves the card buyable.
            _isLocked = packageData.Status == DepositPackageUserStatus.Locked;
            _onItemClick = onItemClick;
            
            // Exactly one of the two buttons is enabled: the background button while locked, the
            // buy button otherwise.
            buyButton.enabled = !_isLocked;
            itemButton.enabled = _isLocked;

            lockItem.SetActive(_isLocked);
            background.sprite = packageData.BackgroundAsset;
            // Shows progress over allowance, e.g. progress 1 of 3 reads "1/3".
            countText.text = $"{packageData.AvailableAmountUserProgress}/{packageData.AvailableAmountForUser}";
            // A package with a positive cash amount shows "Only " plus the formatted cash price. A
            // zero or negative amount shows "Free".
            buttonText.text = packageData.CashAmount > 0 
                ? "Only " + CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash, packageData.CashAmount, false, 0f, true) 
                : "Free";
            
            SetPrizes(packageData.CashAmount, packageData.BonusCashAmount, packageData.VirtualCurrencyAmount, packageData.Xp);
        }

        private void SetPrizes(decimal cashAmount, decimal bonusCashAmount, decimal virtualCurrencyAmount, decimal xpAmount)
        {
            var isCashIsSet = cashAmount > 0;
            var isBonusIsSet = bonusCashAmount > 0;
            var isVirtualIsSet = virtualCurrencyAmount > 0;
            var isXpIsSet = xpAmount > 0;

            // Counts the positive amounts among the four prizes. For example, cash 5 and xp 100
            // give 2, so the spacing becomes -350.
            var countOfPrizes = new[] { isCashIsSet, isBonusIsSet, isVirtualIsSet, isXpIsSet }.Count(v => v);
            if (countOfPrizes == 2)
            {
                horizontalLayoutGroup.spacing = SpacingForTwoElements;
            }
            else
            {
                horizontalLayoutGroup.spacing = DefaultSpacingForElements;
            }
            
            // Plus signs follow the order cash, bonus, virtual, xp. leftPlus appears only when
            // cash and bonus both show. centerPlus appears before virtual currency when cash or
            // bonus shows. rightPlus appears before xp when any earlier prize shows. With only
            // cash and xp, just rightPlus is on.
            if (isCashIsSet)
            {
                SetPrizeAmount(cashPrize, RewardType.Cash, cashAmount, isNeedIcon: false);
            }

            if (isBonusIsSet)
            {
                SetPrizeAmount(bonusCashPrize, RewardType.BonusCash, bonusCashAmount, isNeedIcon: false);
                if (isCashIsSet)
                {
                    leftPlus.SetActive(true);
                }
            }

            if (isVirtualIsSet)
            {
                SetPrizeAmount(virtualCurrencyPrize, RewardType.VirtualCurrency, virtualCurrencyAmount, isNeedIcon: true);
                if (isCashIsSet || isBonusIsSet)
                {
                    centerPlus.SetActive(true);
                }
            }

            if (isXpIsSet)
            {
                SetPrizeAmount(xpPrize, RewardType.Xp, xpAmount, isNeedIcon: true);
                // Strips any "+" characters from the formatted xp text.
                xpPrize.prizeText.text = xpPrize.prizeText.text.Replace("+", "");
                if (isCashIsSet || isBonusIsSet || isVirtualIsSet)
                {
                    rightPlus.SetActive(true);
                }
            }
        }

        private void SetPrizeAmount(PrizeData prizeData, RewardType rewardType, decimal amount, bool isNeedIcon)
        {
            prizeData.prizeText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(rewardType, amount, isNeedIcon, 0f, true);
            prizeData.prizeText.gameObject.SetActive(true);
            prizeData.prizeObject.SetActive(true);
        }
        
        /// <summary>
        /// Awaits the unlock clip on the card's Animation component through the PlayAsync
        /// extension.
        /// </summary>
        public async Task ShowUnlockAnimation()
        {
            await itemAnimation.PlayAsync(UnblockAnimationName);
        }

        private void OnItemBackgroundClicked()
        {
            if (_isLocked)
            {
                ShowTooltipRequested?.Invoke(_itemId);
            }
        }

        /// <summary>
        /// On a locked card, the buy button only requests the tooltip and never calls the stored
        /// callback.
        /// </summary>
        private void OnBuyButtonClicked()
        {
            if (_isLocked)
            {
                ShowTooltipRequested?.Invoke(_itemId);
                return;
            }
            
            _onItemClick.Invoke(_packageId);
        }

        /// <summary>
        /// Flips the tooltip based on its own active state, so repeated calls alternate between
        /// shown and hidden.
        /// </summary>
        public void ChangeTooltipState()
        {
            tooltip.SetActive(!tooltip.activeSelf);
        }
        
        /// <summary>
        /// Pairs a prize's container object with its amount text so the two are shown or hidden
        /// together.
        /// </summary>
        [Serializable]
        public class PrizeData
        {
            [SerializeField] public GameObject prizeObject;
            [SerializeField] public TextMeshProUGUI prizeText;
        }
    }
}
