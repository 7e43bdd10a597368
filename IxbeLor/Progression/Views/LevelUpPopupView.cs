/*
 * The level-up popup view. ResetState clears the texts, hides the stars and re-enables both amount
 * rows. Initialize fills in the level and amounts from the intent and hides the row for each null
 * amount. ShowStarsAnimation plays the stars once the controller asks for them. The Unity collect
 * button is relayed as the plain CollectButtonClicked event that LevelUpPopupController subscribes
 * to.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Progression.Views
{
    /// <summary>
    /// Copied field by field from LevelUpControllerIntent. A null amount hides its row.
    /// </summary>
    public class LevelUpViewIntent
    {
        public int Level;
        public decimal? VirtualCurrencyAmount;
        public decimal? CashAmount;
    }
    
    public class LevelUpPopupView : NavView<LevelUpViewIntent>
    {
        [SerializeField] private GameObject virtualCurrencyAmountObject;
        [SerializeField] private GameObject cashAmountObject;
        [SerializeField] private TextMeshProUGUI virtualCurrencyAmountText;
        [SerializeField] private TextMeshProUGUI cashAmountText;
        [SerializeField] private TextMeshProUGUI levelText;
        [SerializeField] private Button collectButton;
        [SerializeField] private Animation stars;

        /// <summary>
        /// Starts with an empty handler, so raising it never meets a null delegate.
        /// </summary>
        public event Action CollectButtonClicked = () => { };
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            collectButton.onClick.AddListener(OnCollectButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            collectButton.onClick.RemoveListener(OnCollectButtonClicked);
        }

        public override void ResetState()
        {
            base.ResetState();

            stars.gameObject.SetActive(false);

            virtualCurrencyAmountText.text = string.Empty;
            cashAmountText.text = string.Empty;
            levelText.text = string.Empty;
            // Both rows are re-enabled because an earlier showing may have hidden one in
            // Initialize.
            cashAmountObject.SetActive(true);
            virtualCurrencyAmountObject.SetActive(true);
        }

        public override void Initialize()
        {
            base.Initialize();

            levelText.text = $"{Intent.Level}";

            if (Intent.CashAmount != null)
            {
                // Formatted with RewardType.Cash even though the total may include BonusCash.
                cashAmountText.text =
                    CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash, Intent.CashAmount.Value);
            }
            else
            {
                cashAmountObject.SetActive(false);
            }


            if (Intent.VirtualCurrencyAmount != null)
            {
                virtualCurrencyAmountText.text =
                    CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.VirtualCurrency,
                        Intent.VirtualCurrencyAmount.Value);
            }
            else
            {
                virtualCurrencyAmountObject.SetActive(false);
            }
        }

        /// <summary>
        /// Called by the controller after the view finishes loading; ResetState hides the stars
        /// again.
        /// </summary>
        public void ShowStarsAnimation()
        {
            stars.gameObject.SetActive(true);
            stars.Play();
        }

        private void OnCollectButtonClicked()
        {
            CollectButtonClicked();
        }
    }
}
