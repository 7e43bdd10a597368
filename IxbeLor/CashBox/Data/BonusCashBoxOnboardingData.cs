/*
 * Carries the onboarding state for the cash box step, together with the smallest and largest
 * reward the box can give.
 */
using IxbeLor.User.Data;

namespace IxbeLor.CashBox.Data
{
    public class BonusCashBoxOnboardingData : BaseOnboardingData
    {
        public override UserOnboardingStep CurrentStep => UserOnboardingStep.CashBox;
        public decimal MinRewardValue { get; }
        public decimal MaxRewardValue { get; }

        public BonusCashBoxOnboardingData(int level, bool isLocked, bool isAvailable, decimal minRewardValue, decimal maxRewardValue, bool showUnlock = false) : base(level, isLocked, isAvailable, showUnlock)
        {
            MinRewardValue = minRewardValue;
            MaxRewardValue = maxRewardValue;
        }

        /// <summary>
        /// Returns an unavailable step: level 0, not locked, no unlock shown, and both reward
        /// bounds zero.
        /// </summary>
        public static BonusCashBoxOnboardingData NotAvailableData()
        {
            return new BonusCashBoxOnboardingData(0, false, false, decimal.Zero, decimal.Zero, false);
        }
    }
}
