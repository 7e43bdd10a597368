/*
 * Shows the prize state of one tournament result row. It finds the reward for the user's rank,
 * switches among the in-progress, no-prize, to-collect and collected markers, and formats the
 * amount of that reward's first inner reward in a cash or virtual-currency style.
 */
using System.Linq;
using IxbeLor.Core.Extensions;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;

namespace IxbeLor.HomeScreen.Results.UI
{
    public class ResultElementPrizeView : MonoBehaviour
    {
        private const string CashPrize = "${0}";
        private const string VirtualPrize = "V{0}";

        [SerializeField] private GameObject inProgress;
        [SerializeField] private GameObject noPrize;
        [SerializeField] private GameObject toCollect;
        [SerializeField] private GameObject collected;
        [SerializeField] private TextMeshProUGUI amountText;
        [SerializeField] private TMP_ColorGradient cashColorGradient;
        [SerializeField] private TMP_ColorGradient virtualColorGradient;

        public void Initialize(ResultElementViewModel vm)
        {
            // Rewards are matched by rank. If none matches, reward is null and the row shows no
            // amount.
            var reward = vm.Rewards.FirstOrDefault(r => r.Rank == vm.UserRank);
            inProgress.SetActive(!vm.FinishedAt.HasValue);
            // For example, a finished result with nothing to claim and no inner rewards for its
            // rank shows only the no-prize marker.
            noPrize.SetActive(vm.FinishedAt.HasValue && !vm.NeedToClaimReward && (reward?.InnerRewards == null ||
                              reward.InnerRewards.Count == 0));
            toCollect.SetActive(vm.NeedToClaimReward);
            collected.SetActive(!vm.NeedToClaimReward && vm.FinishedAt.HasValue &&
                                reward?.InnerRewards != null && reward?.InnerRewards.Count > 0);
            var winnerReward = reward?.InnerRewards?.FirstOrDefault();

            amountText.gameObject.SetActive(winnerReward != null && (vm.NeedToClaimReward ||
                                                       !vm.NeedToClaimReward && vm.FinishedAt.HasValue));
            if (winnerReward == null) return;
            // Any reward type other than Cash is formatted and coloured as virtual currency.
            amountText.text = winnerReward.RewardType == RewardType.Cash ? RewardType.Cash.GetHumanizedBalanceAmountText(winnerReward.Amount) : RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(winnerReward.Amount, true);
            amountText.colorGradientPreset = winnerReward.RewardType == RewardType.Cash ? cashColorGradient : virtualColorGradient;
        }
    }
}
