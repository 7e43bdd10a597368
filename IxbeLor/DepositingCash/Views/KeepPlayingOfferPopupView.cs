/*
 * Shows a fixed set of pack slots, one KeepPlayingOfferViewData for each package in the intent's
 * offer data, and reports which product was chosen. Initialize raises a close at once if the
 * package count differs from the slot count. Otherwise it fills each slot's cash and cost text,
 * shows the bonus and token parts only for positive amounts, and sets the slot's layout spacing by
 * how many amounts the slot shows. Buy buttons look up the product id by slot index when clicked,
 * so slot i maps to Packages[i]. ShowAsync plays the shine animation once the base show finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Views
{
    /// <summary>
    /// Holds the widgets of one pack slot. Each PlusGO object is toggled together with its matching
    /// amount text.
    /// </summary>
    [Serializable]
    public class KeepPlayingOfferViewData
    {
        [SerializeField]
        public HorizontalLayoutGroup horizontalLayoutGroup;

        [SerializeField]
        public TextMeshProUGUI cashAmountText;

        [SerializeField]
        public GameObject bonusCashPlusGO;

        [SerializeField]
        public TextMeshProUGUI bonusCashAmountText;

        [SerializeField]
        public GameObject tokensPlusGO;

        [SerializeField]
        public TextMeshProUGUI tokensAmountText;

        [SerializeField]
        public GameObject xpPlusGO;

        [SerializeField]
        public TextMeshProUGUI xpAmountText;

        [SerializeField]
        public TextMeshProUGUI costAmountText;
    
        [SerializeField]
        public Button buyButton;
        
        [SerializeField]
        public GameObject buttonShine;
    }
    
    public class KeepPlayingOfferPopupView : NavView<KeepPlayingOfferPopupControllerIntent>
    {
        private const string ButtonShineAnimationName = "ButtonShine";
        private const string PurchaseButtonBaseText = "Only {0}";

        /// <summary>
        /// Order matters: index i of this list is paired with Packages[i], both for display and for
        /// purchase.
        /// </summary>
        [SerializeField]
        private List<KeepPlayingOfferViewData> keepPlayingOfferViews;
        
        [SerializeField]
        private Animation contentAnimation;

        [SerializeField]
        private Button closeButton;

        public event Action CloseClicked = () => { };
        /// <summary>
        /// The string argument is the ProductId of the chosen package.
        /// </summary>
        public event Action<string> PurchaseClicked = (a) => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            for (int i = 0; i < keepPlayingOfferViews.Count; i++)
            {
                // Copying the loop variable gives each lambda its own index. If the lambdas
                // captured i directly, every button would read its final value, which equals Count
                // and is out of range.
                var keepPlayingOfferIndex = i;
                keepPlayingOfferViews[i].buyButton.onClick.AddListener(() => OnBuyPackClicked(Intent.KeepPlayingOfferData.Packages[keepPlayingOfferIndex].ProductId));    
            }
            
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            foreach (var keepPlayingOfferView in keepPlayingOfferViews)
            {
                // The lambdas added above cannot be removed by reference, so this removes every
                // runtime listener on each buy button, including any added elsewhere.
                keepPlayingOfferView.buyButton.onClick.RemoveAllListeners();
            }
            
            closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();
            
            // Plays the clip named "ButtonShine" on the content Animation, but only after the base
            // class has finished showing.
            contentAnimation.Play(ButtonShineAnimationName);
        }
        
        public override void ResetState()
        {
            base.ResetState();
            
            // Hides every optional amount, its plus sign and the shine, so Initialize only has to
            // turn on what a package uses.
            foreach (var keepPlayingOfferView in keepPlayingOfferViews)
            {
                keepPlayingOfferView.cashAmountText.text = string.Empty;
                keepPlayingOfferView.bonusCashAmountText.text = string.Empty;
                keepPlayingOfferView.tokensAmountText.text = string.Empty;
                keepPlayingOfferView.xpAmountText.text = string.Empty;
                keepPlayingOfferView.costAmountText.text = string.Empty;
                
                keepPlayingOfferView.bonusCashAmountText.gameObject.SetActive(false);
                keepPlayingOfferView.tokensAmountText.gameObject.SetActive(false);
                keepPlayingOfferView.xpAmountText.gameObject.SetActive(false);
                
                keepPlayingOfferView.tokensPlusGO.SetActive(false);
                keepPlayingOfferView.xpPlusGO.SetActive(false);
                keepPlayingOfferView.bonusCashPlusGO.SetActive(false);
                
                keepPlayingOfferView.buttonShine.SetActive(false);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // On a count mismatch, this raises CloseClicked instead of filling the slots, so the
            // slots stay blank.
            if (Intent.KeepPlayingOfferData.Packages.Count != keepPlayingOfferViews.Count)
            {
                OnCloseClicked();
                return;
            }
            
            for (int i = 0; i < Intent.KeepPlayingOfferData.Packages.Count; i++)
            {
                // The count starts at 1 for the cash amount, which is always shown.
                var amountsCount = 1;

                keepPlayingOfferViews[i].cashAmountText.text = RewardType.Cash.GetHumanizedBalanceAmountText(Intent.KeepPlayingOfferData.Packages[i].DepositAmount, false, 0f, true);
                // The cost text and the cash text both come from DepositAmount; the cost only adds
                // the "Only" wrapper.
                keepPlayingOfferViews[i].costAmountText.text = string.Format(PurchaseButtonBaseText, RewardType.Cash.GetHumanizedBalanceAmountText(Intent.KeepPlayingOfferData.Packages[i].DepositAmount, false, 0f, true));

                if (Intent.KeepPlayingOfferData.Packages[i].BonusAmount > 0)
                {
                    keepPlayingOfferViews[i].bonusCashPlusGO.SetActive(true);
                    keepPlayingOfferViews[i].bonusCashAmountText.gameObject.SetActive(true);
                    keepPlayingOfferViews[i].bonusCashAmountText.text = RewardType.BonusCash.GetHumanizedBalanceAmountText(Intent.KeepPlayingOfferData.Packages[i].BonusAmount, false, 0f, true);
                    amountsCount++;
                }

                if (Intent.KeepPlayingOfferData.Packages[i].VirtualCurrencyAmount > 0)
                {
                    keepPlayingOfferViews[i].tokensPlusGO.SetActive(true);
                    keepPlayingOfferViews[i].tokensAmountText.gameObject.SetActive(true);
                    keepPlayingOfferViews[i].tokensAmountText.text = RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(Intent.KeepPlayingOfferData.Packages[i].VirtualCurrencyAmount, true, 0f, true);
                    amountsCount++;
                }
                
                // Counts of 3 and 1 keep a spacing of 0, and a count of 2 pulls the items together
                // with -400. For example, bonus 0 and tokens 50 give a count of 2 and a spacing of
                // -400.
                switch (amountsCount)
                {
                    case 4:
                        keepPlayingOfferViews[i].horizontalLayoutGroup.spacing = 30;
                        break;
                    case 3:
                        keepPlayingOfferViews[i].horizontalLayoutGroup.spacing = 0;
                        break;
                    case 2: 
                        keepPlayingOfferViews[i].horizontalLayoutGroup.spacing = -400;
                        break;
                    default:
                        keepPlayingOfferViews[i].horizontalLayoutGroup.spacing = 0;
                        break;
                }
            }
        }

        private void OnBuyPackClicked(string productId)
        {
            PurchaseClicked(productId);
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }
    }
}
