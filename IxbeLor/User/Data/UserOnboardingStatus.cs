/*
 * Onboarding statuses with explicit codes; LiveMetagamesUnlocked is 7, which places it after
 * OnboardingCompleted at 6.
 */
namespace IxbeLor.User.Data
{
    public enum UserOnboardingStatus
    {
        None = 0,
        TrophyRoyaleUnlocked = 1,
        CashBoxUnlocked = 2,
        ChallengeUnlocked = 3,
        LevelUpUnlocked = 4,
        QuestUnlocked = 5,
        OnboardingCompleted = 6,
        LiveMetagamesUnlocked = 7
    }
}
