/*
 * Relative server paths for solitaire games and onboarding, kept as constants; entries containing
 * {0} are format templates that need an argument filled in before use.
 */
namespace Core.Communication
{
    public static class SolitaireServerEndpoints
    {
        public const string JoinGame = "solitaire/game/join";
        public const string GetGameResults = "solitaire/game/{0}/membership"; // Tournament ID
        public const string UpdateGameResults = "solitaire/game/membership";
        public const string SubmitGameResults = "solitaire/game/submit";
        /// <summary>
        /// Shares its path string with PostUserOnboarding.
        /// </summary>
        public const string GetUserOnboarding = "solitaire/user/onboarding";
        public const string PostUserOnboarding = "solitaire/user/onboarding";
        public const string JoinWelcomeTournament = "solitaire/game/onboarding/?onboardingTournamentId={0}";
    }
}
