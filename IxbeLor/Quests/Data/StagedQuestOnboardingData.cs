/*
 * Onboarding state for the quest step, which adds the quest end time to the base data.
 * NotAvailableData builds the fallback value: unavailable, locked, level 0, no unlock, ending now.
 */
using System;
using IxbeLor.User.Data;

namespace IxbeLor.Quests.Data
{
    public class StagedQuestOnboardingData : BaseOnboardingData
    {
        public override UserOnboardingStep CurrentStep => UserOnboardingStep.Quest;
        public DateTime EndAt { get; }

        /// <summary>
        /// The arguments reach the base constructor in a different order than they are taken here.
        /// </summary>
        public StagedQuestOnboardingData(bool isAvailable, bool isLocked, int level, DateTime endAt, bool showUnlock) : 
            base(level, isLocked, isAvailable, showUnlock)
        {
            EndAt = endAt;
        }

        public static StagedQuestOnboardingData NotAvailableData()
        {
            return new StagedQuestOnboardingData(false, true, 0, DateTime.UtcNow, false);
        }
    }
}
