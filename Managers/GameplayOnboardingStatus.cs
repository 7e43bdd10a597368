/*
 * Onboarding stages in order: undefined, tutorial tournament, welcome tournament, then completed.
 */
namespace Managers
{
    public enum GameplayOnboardingStatus
    {
        Undefined,
        TutorialTournament,
        WelcomeTournament,
        Completed
    }
}
