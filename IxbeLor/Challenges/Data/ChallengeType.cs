/*
 * Enumerates challenge kinds; Undefined is the zero value, so an unset field reads as Undefined.
 */
namespace IxbeLor.Challenges.Data
{
    public enum ChallengeType
    {
        Undefined,
        WinXCash,
        Win1PlaceXTimes,
        WinTop3XTimes,
        WinXScoreXTimes,
        SolveGameXTimes,
        OnboardingFirst3xTimes,
        OnboardingSecond3xCashTimes
    }
}
