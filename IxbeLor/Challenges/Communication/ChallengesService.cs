/*
 * Wraps the challenge endpoints as typed async calls, each going through the inherited
 * SendRequestAsync with a null request body and a relative path. The progress query can be
 * narrowed by challenge type through repeated query parameters. The claim and unlock calls both
 * take a challenge id, which is passed separately from the path template.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using Newtonsoft.Json;

namespace IxbeLor.Challenges.Communication
{
    public class ChallengesService : BaseService, IChallengesApi
    {
        public ChallengesService(CancellationToken cancellationToken) : base(
            ServerCommunicatorType.Challenges, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<GetChallengesResponse>> GetChallengesAsync(
            params ChallengeType[] challengeTypes)
        {
            // With no types given, the path carries no query string at all.
            if (challengeTypes.IsNullOrEmpty())
                return await
                    SendRequestAsync<BaseServerRequest, GetChallengesResponse>(null, "challenges/user-progress",
                        HttpMethod.Get);

            // Each enum is sent as its integer value under a repeated key, so types with values 1
            // and 3 give "types=1&types=3"; a repeated type is sent twice.
            var queryParams = string.Join("&",
                challengeTypes.ToList().ConvertAll(item => (int) item)
                    .Select(item => $"types={item}"));

            return await
                SendRequestAsync<BaseServerRequest, GetChallengesResponse>(null,
                    $"challenges/user-progress?{queryParams}",
                    HttpMethod.Get);
        }
        
        public async Task<ServerResponseMessage<BaseResponse>> ClaimChallengesRewards(string challengeId)
        {
            // The doubled braces make the interpolated string yield a literal "{0}", and
            // challengeId goes to SendRequestAsync as a separate trailing argument.
            return await
                SendRequestAsync<BaseServerRequest, BaseResponse>(null,
                    $"challenges/{{0}}/rewards",
                    HttpMethod.Post, challengeId);
        }
        
        
        
        public async Task<ServerResponseMessage<GetChallengesResponse>> GetStagedChallengeAsync()
        {
            return await
                SendRequestAsync<BaseServerRequest, GetChallengesResponse>(null,
                    $"challenges/onboarding",
                    HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<BaseResponse>> UnlockStagedChallenge(string challengeId)
        {
            return await
                SendRequestAsync<BaseServerRequest, BaseResponse>(null,
                    $"challenges/{{0}}/onboarding/unlock",
                    HttpMethod.Post, challengeId);
        }
    }
}
