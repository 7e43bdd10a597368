/*
 * Client for the streaks server, built on BaseService with the Streaks communicator type and a
 * cancellation token fixed at construction. It offers three calls: read the active streak, forfeit
 * it, or collect a streak's rewards. None of them sends a request body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Streaks.Communication
{
    public class StreaksService : BaseService, IStreaksApi
    {
        public StreaksService(CancellationToken cancellationToken) : base(ServerCommunicatorType.Streaks, cancellationToken)
        {
        }
        
        public async Task<ServerResponseMessage<StreaksResponse>> GetActiveStreaks()
        {
            return await SendRequestAsync<BaseServerRequest, StreaksResponse>(
                null,
                "streaks/active",
                HttpMethod.Get);
        }
        
        public async Task<ServerResponseMessage<BaseResponse>> ForfeitStreakBonus()
        {
            return await SendRequestAsync<BaseServerRequest, BaseResponse>(
                null,
                "streaks/forfeit",
                HttpMethod.Post);
        }
        
        public async Task<ServerResponseMessage<BaseResponse>> CollectStreakBonus(string streakId)
        {
            // The {0} in the path is paired with streakId, passed as the trailing argument.
            return await SendRequestAsync<BaseServerRequest, BaseResponse>(
                null,
                "streaks/{0}/rewards",
                HttpMethod.Post,
                streakId);
        }
    }
}
