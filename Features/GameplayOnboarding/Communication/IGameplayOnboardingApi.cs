/*
 * Server calls for onboarding: read the user's onboarding state, report whether onboarding was
 * passed along with its rewards, and join a welcome tournament by ID, which returns the gameplay
 * join response type.
 */
using System.Threading.Tasks;
using Features.Gameplay.Communication;
using IxbeLor.Core.Communication;

namespace Features.GameplayOnboarding.Communication
{
    public interface IGameplayOnboardingApi
    {
        Task<ServerResponseMessage<GetUserOnboardingResponse>> GetUserOnboarding();
        Task<ServerResponseMessage<BaseResponse>> FinishUserOnboarding(bool isPassedOnboarding,
            System.Collections.Generic.List<GetUserOnboardingResponse.Reward> rewards);

        Task<ServerResponseMessage<JoinGameResponse>> JoinWelcomeTournament(string tournamentId);
    }
}
