/*
 * Shows the reward a player collects after a round. Initialize chooses between two layouts. The
 * consolation layout shows only the consolation object. The placed layout shows a rank badge
 * colored through GetGradientForRank and a formatted prize amount. The collect button is forwarded
 * as CollectClicked, and ResetState clears the amount text.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Results.UI;
using IxbeLor.Tournaments.Data;
using static IxbeLor.Tournaments.Data.Reward;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleCollectViewIntent
    {
        /// <summary>
        /// Read only when IsConsolationPrize is false.
        /// </summary>
        public InnerReward Reward;
        public int Rank;
        public bool IsConsolationPrize;
    }

    public class TrophyRoyaleCollectView : NavView<TrophyRoyaleCollectViewIntent>
    {
        public event Action CollectClicked = () => { };

        [SerializeField]
        private ResultElementPlaceView placeView;

        [SerializeField]
        private Button collectButton;

        [SerializeField]
        private TextMeshProUGUI prizeAmountText;

        [SerializeField]
        private TextMeshProUGUI bonusCashRewardText;

        [SerializeField]
        private GameObject consolationPrize;

        /// <summary>
        /// Gradients are indexed by rank minus one, so element 0 colors first place.
        /// </summary>
        [Header("Text Colours")]
        [SerializeField]
        private TMP_ColorGradient[] textColours;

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
            // The consolation layout hides every placed-rank element and returns early, so Rank
            // and Reward are never read on this path.
            if (Intent.IsConsolationPrize)
            {
                placeView.gameObject.SetActive(false);
                prizeAmountText.gameObject.SetActive(false);
                bonusCashRewardText.gameObject.SetActive(false);
                consolationPrize.SetActive(true);
                return;
            }

            // Each element is turned back on explicitly because a reused view may still show the
            // consolation layout from an earlier Initialize.
            placeView.gameObject.SetActive(true);
            prizeAmountText.gameObject.SetActive(true);
            bonusCashRewardText.gameObject.SetActive(true);
            consolationPrize.SetActive(false);

            // Passes the gradient picker as a callback, so the place view asks for a color by rank
            // rather than receiving one.
            placeView.Initialize(Intent.Rank, GetGradientForRank);

            switch (Intent.Reward.RewardType)
            {
                // BonusCash is formatted with the Cash type, so both reward types render in the
                // same currency style.
                case RewardType.Cash:
                case RewardType.BonusCash:
                    prizeAmountText.text =
                        CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash,
                            Intent.Reward.Amount);
                    break;
                case RewardType.VirtualCurrency:
                    prizeAmountText.text =
                        CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.VirtualCurrency,
                            Intent.Reward.Amount);
                    break;
                default:
                    // An unrecognized reward type shows a placeholder instead of throwing.
                    prizeAmountText.text = "???";
                    break;
            }
        }

        private TMP_ColorGradient GetGradientForRank(int userRank)
        {
            // Rank 2 reads textColours[1], while any rank above the array length reads
            // textColours[3].
            if (userRank > textColours.Length)
            {
                return textColours[3];
            }

            return textColours[userRank - 1];
        }

        public override void ResetState()
        {
            // Only the amount text is cleared here; element visibility is set again on the next
            // Initialize.
            prizeAmountText.text = string.Empty;
        }

        private void OnCollectClicked()
        {
            CollectClicked();
        }
    }
}
