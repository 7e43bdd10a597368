/*
 * Sends the stamp requests through BaseService's SendRequestAsync, each with a null request body.
 * Two GETs read the active stamp and the user's progress on one stamp, and one POST reveals a
 * stamp's rewards.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Stamps.Communication
{
    public class StampsService : BaseService, IStampsService
    {
        public StampsService(CancellationToken cancellationToken) : base(ServerCommunicatorType.Stamps, cancellationToken)
        {
        }

        /// <summary>
        /// stampId is passed to fill the {0} placeholder in the path.
        /// </summary>
        public async Task<ServerResponseMessage<UserStampsResponse>> GetUserProgressAsync(string stampId)
        {
            return await SendRequestAsync<BaseServerRequest, UserStampsResponse>(
                null, "stamps/{0}/user-progress", HttpMethod.Get, stampId);
        }

        public async Task<ServerResponseMessage<StampsResponse>> GetActiveStampsAsync()
        {
            return await SendRequestAsync<BaseServerRequest, StampsResponse>(
                null, "stamps/active", HttpMethod.Get);
        }

        /// <summary>
        /// Only the base response fields come back from the reveal POST; no data object is typed
        /// for it.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> RevealStampAsync(string stampId)
        {
            return await SendRequestAsync<BaseServerRequest, BaseResponse>(
                null, "stamps/{0}/rewards", HttpMethod.Post, stampId);
        }
    }
}
