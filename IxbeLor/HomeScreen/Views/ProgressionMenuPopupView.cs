/*
 * Shows the progression popup with the next-reward text and one of two tooltips chosen by the
 * intent. Tapping the XP progress bar while the XP tooltip shows switches the intent to the
 * next-level tooltip and reruns Initialize. Any other tap on the bar, or a tap on the dimming
 * background, raises CloseClicked.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Views
{
    /// <summary>
    /// Supplies which tooltip to show first, plus the reward type and amount used for the
    /// next-reward label.
    /// </summary>
    public class ProgressionMenuPopupViewIntent
    {
        public ProgressionMenuPopupTooltip Tooltip;
        public RewardType RewardType;
        public decimal RewardAmount;
    }

    public class ProgressionMenuPopupView : NavView<ProgressionMenuPopupViewIntent>
    {
        public event Action CloseClicked = delegate {};

        [SerializeField] private Button dimmingBackgroundButton;
        [SerializeField] private TextMeshProUGUI xpToNextLevelText;
        [SerializeField] private Button xpProgressBarButton;

        [Header("Tooltips")]
        [SerializeField] private GameObject xpToNextLevelTooltip;
        [SerializeField] private GameObject xpTooltip;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            dimmingBackgroundButton.onClick.AddListener(OnClose);
            xpProgressBarButton.onClick.AddListener(OnClickXpProgressBar);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            dimmingBackgroundButton.onClick.RemoveListener(OnClose);
            xpProgressBarButton.onClick.RemoveListener(OnClickXpProgressBar);
        }

        public override void ResetState()
        {
            base.ResetState();
            // Both tooltips start hidden, and a Tooltip value that matches neither case in
            // Initialize leaves them hidden.
            xpToNextLevelTooltip.SetActive(false);
            xpTooltip.SetActive(false);
        }

        public override void Initialize()
        {
            // Puts a fixed label in front of the reward type's formatted amount. This runs again
            // on every Initialize, including the one triggered by a progress bar tap.
            xpToNextLevelText.text = "Next Reward: " + Intent.RewardType.GetHumanizedBalanceAmountText(Intent.RewardAmount);

            switch (Intent.Tooltip)
            {
                case ProgressionMenuPopupTooltip.NextLevelXp:
                    xpToNextLevelTooltip.SetActive(true);
                    xpTooltip.SetActive(false);
                    break;

                case ProgressionMenuPopupTooltip.XpTooltip:
                    xpToNextLevelTooltip.SetActive(false);
                    xpTooltip.SetActive(true);
                    break;
            }
        }

        private void OnClickXpProgressBar()
        {
            if (Intent.Tooltip == ProgressionMenuPopupTooltip.XpTooltip)
            {
                // Changes the shared intent, so a second tap sees NextLevelXp and closes the popup
                // instead of toggling again.
                Intent.Tooltip = ProgressionMenuPopupTooltip.NextLevelXp;
                Initialize();
            }
            else
            {
                OnClose();
            }
        }

        private void OnClose()
        {
            CloseClicked.Invoke();
        }
    }
}
