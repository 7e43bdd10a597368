/*
 * View model for one quest step in the progression popup. The state flags, step number and reward
 * are fixed at construction. The sprites and amount gradient have setters so the popup view can
 * fill or override them from its own serialized assets just before handing the item to
 * QuestItem.Init.
 */
using TMPro;
using UnityEngine;

namespace IxbeLor.Quests.Data
{
    public class QuestItemData
    {
        public bool IsCurrentQuest { get; }
        public bool IsCollectedQuest { get; }
        public int Number { get; }
        public Sprite NumberSprite { get; set; }
        public Sprite ItemBackgroundSprite { get; set; }
        /// <summary>
        /// Both reward fields are nullable and stay null when the constructor arguments are
        /// omitted. The popup treats a null RewardType like any non-cash type and gives it the
        /// default gradient.
        /// </summary>
        public decimal? RewardAmount { get; }
        public Tournaments.Data.RewardType? RewardType { get; }
        public Sprite NumberLightSprite { get; set; }
        public Sprite CollectedImageSprite { get; set; }
        public Sprite LockImageSprite { get; set; }
        public TMP_ColorGradient AmountColorGradient { get; set; }
        
        public QuestItemData(bool isCurrentQuest, bool isCollectedQuest, int number, Sprite numberSprite = null, Sprite itemBackgroundSprite = null,
            decimal? rewardAmount = null, Tournaments.Data.RewardType? rewardType = null, TMP_ColorGradient amountColorGradient = null,
            Sprite numberLightSprite = null, Sprite collectedImageSprite = null, Sprite lockImageSprite = null)
        {
            IsCurrentQuest = isCurrentQuest;
            IsCollectedQuest = isCollectedQuest;
            Number = number;
            NumberSprite = numberSprite;
            ItemBackgroundSprite = itemBackgroundSprite;
            RewardAmount = rewardAmount;
            RewardType = rewardType;
            NumberLightSprite = numberLightSprite;
            CollectedImageSprite = collectedImageSprite;
            LockImageSprite = lockImageSprite;
            AmountColorGradient = amountColorGradient;
        }
    }
}
