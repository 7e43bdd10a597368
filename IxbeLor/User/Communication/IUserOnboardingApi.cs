/*
 * Declares one parameterless async call that returns the user's onboarding data.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.User.Communication
{
    public interface IUserOnboardingApi
    {
        Task<ServerResponseMessage<UserOnboardingResponse>> GetOnboardingAsync();
    }
}
