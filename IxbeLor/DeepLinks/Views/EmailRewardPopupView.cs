/*
 * Shows a reward popup in which only the UI entries whose reward type matches the intent are
 * visible, and raises CollectClicked when its button is pressed. Each serialized RewardElements
 * entry groups the icon, subtitle and amount text for one reward type. Initialize sets every
 * entry's visibility from the intent.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DeepLinks.Controllers;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DeepLinks.Views
{
    public class EmailRewardPopupView : NavView<EmailRewardPopupControllerIntent>
    {
        [Serializable]
        public class RewardElements
        {
            public RewardType rewardType;
            public GameObject icon;
            public GameObject subtitle;
            public TextMeshProUGUI amount;
        }
        
        [SerializeField] private List<RewardElements> rewardsUI = new();
        [SerializeField] private Button collectButton;
        
        /// <summary>
        /// Starts with an empty handler so Invoke never meets a null delegate when nothing has
        /// subscribed.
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
            // If no entry's type matches the intent, every entry is hidden and the popup shows no
            // reward at all.
            foreach (var reward in rewardsUI)
            {
                reward.icon.SetActive(reward.rewardType == Intent.Reward.RewardType);
                reward.subtitle.SetActive(reward.rewardType == Intent.Reward.RewardType);
                if (reward.rewardType == Intent.Reward.RewardType)
                {
                    reward.amount.gameObject.SetActive(true);
                    // Only matching entries get new text, through the reward type's humanized
                    // balance helper; hidden entries keep whatever text they already had.
                    reward.amount.text = Intent.Reward.RewardType.GetHumanizedBalanceAmountText(Intent.Reward.Amount);
                }
                else
                {
                    reward.amount.gameObject.SetActive(false);
                }
            }
        }

        private void OnCollectClicked()
        {
            CollectClicked.Invoke();
        }
    }
}
