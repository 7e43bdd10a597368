/*
 * Carries the state of the challenge onboarding step, adding the end date, challenge type, staged
 * challenge data and display flags to the base onboarding fields. NotAvailableData builds the
 * value used when there is no staged challenge.
 */
using System;
using IxbeLor.Challenges.Communication;
using IxbeLor.User.Data;

namespace IxbeLor.Challenges.Data
{
    public class StagedChallengeOnboardingData : BaseOnboardingData
    {
        public override UserOnboardingStep CurrentStep => UserOnboardingStep.Challenge;

        public DateTime EndDate { get; }

        public ChallengeType ChallengeType { get; }

        public StagedChallengeData StagedChallengeData { get; }
        
        public bool IsFirstAppearance { get; }
        
        public bool ShowComplete { get; }

        /// <summary>
        /// The base constructor takes its arguments in a different order (level, isLocked,
        /// isAvailable, showUnlock) from this constructor, so keep them matched when editing.
        /// </summary>
        public StagedChallengeOnboardingData(bool isAvailable, bool isLocked, int level, DateTime endDate,
            ChallengeType type, StagedChallengeData stagedChallengeData, bool showUnlock, bool isFirstAppearance = false, bool showComplete = false) : base(level, isLocked, isAvailable, showUnlock)
        {
            EndDate = endDate;
            ChallengeType = type;
            StagedChallengeData = stagedChallengeData;
            IsFirstAppearance = isFirstAppearance;
            ShowComplete = showComplete;
        }
        
        /// <summary>
        /// Not available and locked, with level 0, DateTime.MinValue, an Undefined type and null
        /// StagedChallengeData, so callers must check availability before reading the challenge.
        /// </summary>
        public static StagedChallengeOnboardingData NotAvailableData()
        {
            return new StagedChallengeOnboardingData(false, true, 0, DateTime.MinValue, ChallengeType.Undefined, null, false, false, false);
        }
    }
}
