/*
 * Describes a deposit wheel offer: the deposit it belongs to, when it ends, the required amount
 * and the wheel sections. Each section has a number, a bonus cash prize and a color. The offer
 * also carries the action token, whether the wheel was spun and the reward won. All values are set
 * once through the constructors.
 */
using System;
using System.Collections.Generic;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.Features.DepositWheelOffer.Data
{
    public class DepositWheelItemData
    {
        public int Number { get; }
        public decimal BonusCashPrize { get; }
        public DepositWheelSectionColor Color { get; }
        
        /// <summary>
        /// The prize parameter is stored as BonusCashPrize.
        /// </summary>
        public DepositWheelItemData(int number, decimal prize, DepositWheelSectionColor color)
        {
            Number = number;
            BonusCashPrize = prize;
            Color = color;
        }
    }

    public class DepositWheelOfferData
    {
        public string DepositId { get; }
        public DateTime EndAt { get; }
        public decimal DepositAmount { get; }
        public List<DepositWheelItemData> Items { get; }
        public bool IsSpinned { get; }
        public decimal RewardAmount { get; }
        
        public string ActionToken { get; }
        
        /// <summary>
        /// actionToken, isSpinned and rewardAmount are optional: a new offer defaults to an empty
        /// token, not spun and a zero reward.
        /// </summary>
        public DepositWheelOfferData(string depositId, DateTime endAt, decimal depositAmount, List<DepositWheelItemData> items, string actionToken = "", bool isSpinned = false, decimal rewardAmount = 0)
        {
            DepositId = depositId;
            EndAt = endAt;
            DepositAmount = depositAmount;
            Items = items;
            ActionToken = actionToken;
            IsSpinned = isSpinned;
            RewardAmount = rewardAmount;
        }
    }
}
