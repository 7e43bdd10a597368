/*
 * Fills a row of offer slots from the intent's package list and turns button clicks and timer
 * expiry into events. Slots and packages are matched by position: each slot's buy button sends the
 * product id at its own index. ResetState blanks every slot and hides its optional reward rows.
 * Initialize then shows only the rows whose amounts are positive and sets each slot's spacing from
 * how many are visible. If the slot and package counts differ, Initialize raises CloseClicked and
 * fills nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Views
{
    public class PickOneOfferPopupView: NavView<PickOneOfferPopupControllerIntent>
    {
        public event Action CloseClicked = () => { };
        public event Action TimerEnded = () => { };
        public event Action<string> PurchaseClicked = _ => { };

        /// <summary>
        /// Clip played on contentAnimation each time ShowAsync finishes the base show.
        /// </summary>
        private const string ButtonShineAnimationName = "ButtonShine";
        /// <summary>
        /// Format for the price label; {0} becomes the humanized deposit amount.
        /// </summary>
        private const string PurchaseButtonBaseText = "Only {0}";
        
        /// <summary>
        /// One inspector-set entry per package slot, in the same order as
        /// Intent.PickOneOfferData.Packages.
        /// </summary>
        [SerializeField] private List<PickOneOfferViewData> pickOneOfferViews; 
        
        [SerializeField] private Animation contentAnimation;
        [SerializeField] private Image titleImage;
        [SerializeField] private TimerView timerView;
        [SerializeField] private Image timerBackground;
        [SerializeField] private Button closeButton;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            // The index is copied into pickOneOfferIndex because a for loop variable is shared by
            // all closures; without the copy, every button in a three-slot row would read index 3
            // and go out of range. The product id is looked up from Intent at click time, not when
            // subscribing.
            for (var index = 0; index < pickOneOfferViews.Count; index++) {
                var pickOneOfferIndex = index;
                pickOneOfferViews[index].buyButton.onClick.AddListener(()=> OnBuyPackClicked(Intent.PickOneOfferData.Packages[pickOneOfferIndex].ProductId)); 
            }
            
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            // The buy listeners are anonymous lambdas that can't be removed by reference, so all
            // listeners are cleared, including any added elsewhere.
            foreach (var viewData in pickOneOfferViews) {
                 viewData.buyButton.onClick.RemoveAllListeners(); 
            }
            
            closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();
            
            contentAnimation.Play(ButtonShineAnimationName);
        }

        public override void ResetState()
        {
            base.ResetState();
            
            // Clears the timer and all slots so that nothing from a previous intent remains before
            // Initialize fills them again.
            timerView.DisableTimerView();

            foreach (var viewData in pickOneOfferViews) {
                
                viewData.cashAmountText.text = string.Empty;
                viewData.bonusCashAmountText.text = string.Empty;
                viewData.tokensAmountText.text = string.Empty;
                viewData.xpAmountText.text = string.Empty;
                viewData.costAmountText.text = string.Empty;
                viewData.bonusCashAmountText.gameObject.SetActive(false);
                viewData.tokensAmountText.gameObject.SetActive(false);
                viewData.xpAmountText.gameObject.SetActive(false);
                viewData.tokensPlusGO.SetActive(false);
                viewData.xpPlusGO.SetActive(false);
                viewData.bonusCashPlusGO.SetActive(false);
                viewData.buttonShine.SetActive(false);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Guards against indexing past either list; on a mismatch the popup asks to close and
            // the timer and artwork are left unset.
            if (Intent.PickOneOfferData.Packages.Count != pickOneOfferViews.Count)
            {
                OnCloseClicked();
                return;
            }
            
            // When EndDate is reached the timer calls OnTimerEnded, which raises TimerEnded.
            timerView.Init(Intent.PickOneOfferData.EndDate, OnTimerEnded, null);
            timerBackground.sprite = Intent.PickOneOfferData.AssetsData.Timer;
            titleImage.sprite = Intent.PickOneOfferData.AssetsData.Header;

            for (int i = 0; i < Intent.PickOneOfferData.Packages.Count; i++) {
                
                // Starts at 1 because the cash amount is always shown; each positive bonus, token
                // or XP amount adds one.
                int numOfDisplayedAssets = 1;
                
                pickOneOfferViews[i].backgroundImage.sprite = Intent.PickOneOfferData.Packages[i].BackgroundSprite;
                pickOneOfferViews[i].cashAmountText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash, Intent.PickOneOfferData.Packages[i].DepositAmount, false, 0f, true);
                // The price label uses the same DepositAmount as the cash label, e.g. "Only "
                // followed by the humanized deposit.
                pickOneOfferViews[i].costAmountText.text = string.Format(PurchaseButtonBaseText, CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash, Intent.PickOneOfferData.Packages[i].DepositAmount, false, 0f, true));
                
                // These rows are only switched on here; hiding them again depends on ResetState.
                if (Intent.PickOneOfferData.Packages[i].BonusAmount > 0) {
                    pickOneOfferViews[i].bonusCashPlusGO.SetActive(true);
                    pickOneOfferViews[i].bonusCashAmountText.gameObject.SetActive(true);
                    pickOneOfferViews[i].bonusCashAmountText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.BonusCash, Intent.PickOneOfferData.Packages[i].BonusAmount, false, 0f, true);
                    ++numOfDisplayedAssets;
                }

                if (Intent.PickOneOfferData.Packages[i].VirtualCurrencyAmount > 0) {
                    pickOneOfferViews[i].tokensPlusGO.SetActive(true);
                    pickOneOfferViews[i].tokensAmountText.gameObject.SetActive(true);
                    pickOneOfferViews[i].tokensAmountText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.VirtualCurrency, Intent.PickOneOfferData.Packages[i].VirtualCurrencyAmount, true, 0f, true);
                    ++numOfDisplayedAssets;
                }

                if (Intent.PickOneOfferData.Packages[i].XpAmount > 0)
                {
                    pickOneOfferViews[i].xpPlusGO.SetActive(true);
                    pickOneOfferViews[i].xpAmountText.gameObject.SetActive(true);
                    
                    // Any "+" in the formatted XP text is removed before display.
                    pickOneOfferViews[i].xpAmountText.text = CurrencyExtensions
                        .GetHumanizedBalanceAmountText(RewardType.Xp, Intent.PickOneOfferData.Packages[i].XpAmount, true, 0f, true).Replace("+", "");
                    
                    ++numOfDisplayedAssets;
                }

                // Spacing is tighter the fewer items there are, e.g. cash plus bonus cash and
                // tokens gives 3 and spacing -150; cash alone falls to default and gets 0.
                switch (numOfDisplayedAssets)
                {
                    case 4:
                        pickOneOfferViews[i].horizontalLayoutGroup.spacing = 30;
                        break;
                    case 3:
                        pickOneOfferViews[i].horizontalLayoutGroup.spacing = -150;
                        break;
                    case 2:
                        pickOneOfferViews[i].horizontalLayoutGroup.spacing = -400;
                        break;
                    default:
                        pickOneOfferViews[i].horizontalLayoutGroup.spacing = 0;
                        break;
                }
            }
        }

        private void OnBuyPackClicked(string productId) => PurchaseClicked.Invoke(productId);
        
        private void OnTimerEnded() => TimerEnded.Invoke();

        private void OnCloseClicked() => CloseClicked.Invoke();
    }

    /// <summary>
    /// Serializable so each slot's references can be assigned in the inspector list.
    /// </summary>
    [Serializable]
    public class PickOneOfferViewData
    {
        [SerializeField] public HorizontalLayoutGroup horizontalLayoutGroup;
        [SerializeField] public TextMeshProUGUI cashAmountText;
        [SerializeField] public GameObject bonusCashPlusGO;
        [SerializeField] public TextMeshProUGUI bonusCashAmountText;
        [SerializeField] public GameObject tokensPlusGO;
        [SerializeField] public TextMeshProUGUI tokensAmountText;
        [SerializeField] public GameObject xpPlusGO;
        [SerializeField] public TextMeshProUGUI xpAmountText;
        [SerializeField] public TextMeshProUGUI costAmountText;
        [SerializeField] public Button buyButton;
        [SerializeField] public Image backgroundImage;
        [SerializeField] public GameObject buttonShine;
    }
}
