/*
 * Popup view that shows the streak reward amount and relays its single collect button as
 * CollectClicked. The amount is formatted as cash through the humanized balance text, whatever the
 * reward's own type, and ResetState blanks it between showings.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Data;
using static IxbeLor.Tournaments.Data.Reward;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Streaks.Views
{
    public class StreaksCollectPopupViewIntent
    {
        public InnerReward Reward;
    }
    
    public class StreaksCollectPopupView: NavView<StreaksCollectPopupViewIntent>
    {
        [SerializeField] private Button collectButton;
        [SerializeField] private TextMeshProUGUI prizeAmountText;

        /// <summary>
        /// Begins with a no-op handler so the relay works before the controller subscribes.
        /// </summary>
        public event Action CollectClicked = () => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            collectButton.onClick.AddListener(OnCollectClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            collectButton.onClick.RemoveListener(OnCollectClicked);
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // Reads Reward.Amount directly, so the intent must carry a reward.
            prizeAmountText.text = RewardType.Cash.GetHumanizedBalanceAmountText(Intent.Reward.Amount);
        }

        public override void ResetState()
        {
            prizeAmountText.text = string.Empty;
        }

        private void OnCollectClicked()
        {
            CollectClicked();
        }
    }
}
