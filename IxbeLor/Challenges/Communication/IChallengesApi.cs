/*
 * Declares one async call that fetches challenges for the ChallengeType values passed as a params
 * array.
 */
using System.Threading.Tasks;
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Communication;

namespace IxbeLor.Challenges.Communication
{
    public interface IChallengesApi
    {
        Task<ServerResponseMessage<GetChallengesResponse>>
            GetChallengesAsync(params ChallengeType[] challengeTypes);
    }
}
