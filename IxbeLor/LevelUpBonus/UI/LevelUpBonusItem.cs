/*
 * Fills one reward node of the level-up bonus track from a node view model and a reward model,
 * then activates the node. Initialize passes the progress values to the fireworks animation node.
 * It then writes the level number, the collected checkmark and the formatted amount, and picks the
 * background sprite and text gradient from the reward type.
 */
using IxbeLor.Core.Extensions;
using IxbeLor.LevelUpBonus.Communication;
using IxbeLor.LevelUpBonus.Controllers;
using IxbeLor.LevelUpBonus.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.LevelUpBonus.UI
{
    public class LevelUpBonusItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI levelText;
        [Space, Header("Reward"), SerializeField] private Image rewardImageForNext;
        [SerializeField] private TextMeshProUGUI rewardAmountText;
        [SerializeField] private GameObject checkmarkObject;
        [Space, Header("LuckyMan"), SerializeField] private Transform luckyManObjectRoot;

        [Space, Header("Res")]
        [SerializeField]private Sprite tokenRewardBackgroundSprite;
        [SerializeField]private Sprite cashRewardBackgroundSprite;
        [SerializeField]private TMP_ColorGradient tokenRewardGradient;
        [SerializeField]private TMP_ColorGradient cashRewardGradient;

        [Space, Header("Fireworks Animation"), SerializeField] private LevelUpBonusAnimationNode animationNode;

        /// <summary>
        /// This is not serialized; it holds the caller's image passed to Initialize and stays null
        /// until Initialize runs.
        /// </summary>
        private Image _rewardBackgroundImage;

        /// <summary>
        /// These are exposed so callers can drive the progress animation and position the lucky man
        /// and the next-reward image.
        /// </summary>
        public LevelUpBonusAnimationNode ProgressAnimationNode => animationNode;
        public Transform LuckyManObjectRoot => luckyManObjectRoot;
        public Image RewardImageForNext => rewardImageForNext;

        public void Initialize(NodeViewModel vm, LevelUpBonusResponse.LevelUpRewardModel rewardModel, Image rewardImage)
        {
            _rewardBackgroundImage = rewardImage;
            animationNode.Initialize(vm.StartProgress, vm.FinalProgress, vm.IsLastProgressNode);
            
            levelText.text = rewardModel.Level.ToString();
            checkmarkObject.SetActive(vm.IsCollected);
            // The amount text is formatted by the reward type, so the same Amount can display
            // differently for cash and for tokens.
            rewardAmountText.text = rewardModel.Reward.RewardType.GetHumanizedBalanceAmountText(rewardModel.Reward.Amount);

            // Cash and BonusCash share the cash style. VirtualCurrency and every other type fall
            // back to the token style.
            switch (rewardModel.Reward.RewardType)
            {
                case RewardType.Cash:
                case RewardType.BonusCash:
                    rewardAmountText.colorGradientPreset = cashRewardGradient;
                    _rewardBackgroundImage.sprite = cashRewardBackgroundSprite;
                    break;
                case RewardType.VirtualCurrency:
                    rewardAmountText.colorGradientPreset = tokenRewardGradient;
                    _rewardBackgroundImage.sprite = tokenRewardBackgroundSprite;
                    break;
                default:
                    rewardAmountText.colorGradientPreset = tokenRewardGradient;
                    _rewardBackgroundImage.sprite = tokenRewardBackgroundSprite;
                    break;
            }
            gameObject.SetActive(true);
        }
    }
}
