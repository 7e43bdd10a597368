/*
 * Wraps the progression HTTP endpoints on the communicator chosen by
 * ServerCommunicatorType.ProgressionService. Each method sends a request with no body through the
 * base SendRequestAsync and returns the typed response envelope. ProgressionManager creates the
 * one instance it uses in its Init.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Progression.Communication
{
    public class ProgressionService : BaseService, IProgressionApi
    {
        /// <summary>
        /// The cancellation token is handed to the base service and applies to every request this
        /// instance sends.
        /// </summary>
        public ProgressionService(CancellationToken cancellationToken)
            : base(ServerCommunicatorType.ProgressionService, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<UserProgressionResponse>> GetProgression()
            => await SendRequestAsync<BaseServerRequest, UserProgressionResponse>(null, "progression",
                HttpMethod.Get);
        
        public async Task<ServerResponseMessage<UserProgressionRewardsResponse>> GetProgressionRewards()
            => await SendRequestAsync<BaseServerRequest, UserProgressionRewardsResponse>(null, "progression/rewards",
                HttpMethod.Get);
        
        /// <summary>
        /// Uses the same path as GetProgressionRewards but with POST. LevelUpPopupController calls
        /// it through the manager to claim the pending rewards. Only the error field of the plain
        /// BaseResponse is read.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> PostProgressionRewards()
            => await SendRequestAsync<BaseServerRequest, BaseResponse>(null, "progression/rewards",
                HttpMethod.Post);
    }
}
