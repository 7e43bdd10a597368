/*
 * Steps 1 to 5 share codes with the matching UserOnboardingStatus unlock values.
 */
namespace IxbeLor.User.Data
{
    public enum UserOnboardingStep
    {
        None = 0,
        TrophyRoyale = 1,
        CashBox = 2,
        Challenge = 3,
        LevelUp = 4,
        Quest = 5,
        Completed = 6
    }
}
