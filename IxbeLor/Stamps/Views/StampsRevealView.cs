/*
 * View for the stamp reveal popup. On initialization it shows the reward amount, formatted by the
 * reward's type, when the intent has a reward. It forwards action button clicks as ActionClicked.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Data;
using static IxbeLor.Tournaments.Data.Reward;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Stamps.Views
{
    public class StampsRevealViewIntent
    {
        public InnerReward Reward;
    }

    public class StampsRevealView : NavView<StampsRevealViewIntent>
    {
        public event Action ActionClicked = () => { };

        #region serizalized
        
        [SerializeField] private Button actionButton;
        [SerializeField] private TextMeshProUGUI prizeAmountText;

        #endregion
        #region override methods

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            actionButton.onClick.AddListener(OnActionClicked);
        }

        /// <summary>
        /// Removes the listener added above, so repeated subscriptions do not stack it.
        /// </summary>
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            actionButton.onClick.RemoveListener(OnActionClicked);
        }

        public override void Initialize()
        {
            base.Initialize();

            // With no reward, the amount text is left as it was.
            if (Intent.Reward != null)
            {
                prizeAmountText.text = Intent.Reward.RewardType.GetHumanizedBalanceAmountText(Intent.Reward.Amount, true);
            }
        }
        #endregion

        #region private methods

        private void OnActionClicked()
        {
            ActionClicked();
        }
        #endregion
    }
}
