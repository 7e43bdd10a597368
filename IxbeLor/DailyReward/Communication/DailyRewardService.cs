/*
 * Calls the progressive daily reward endpoint through BaseService, using three HTTP verbs on one
 * path: GET fetches the reward data, POST collects it and DELETE cancels it. All three pass a null
 * request body. Only the GET call parses a DailyRewardResponse; the others return a plain
 * BaseResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.DailyReward.Communication
{
    public class DailyRewardService : BaseService, IDailyRewardApi
    {
        /// <summary>
        /// Passes the token to the base service together with the DailyReward communicator type.
        /// </summary>
        public DailyRewardService(CancellationToken cancellationToken) : base(
            ServerCommunicatorType.DailyReward, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<DailyRewardResponse>> GetDailyRewardAsync()
        {
            return await SendRequestAsync<BaseServerRequest, DailyRewardResponse>(
                request: null,
                "rewards/progressive-daily",
                System.Net.Http.HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<BaseResponse>> CollectDailyRewardAsync()
        {
            return await SendRequestAsync<BaseServerRequest, BaseResponse>(
                null,
                "rewards/progressive-daily",
                System.Net.Http.HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<BaseResponse>> CancelDailyRewardAsync()
        {
            return await SendRequestAsync<BaseServerRequest, BaseResponse>(
                null,
                "rewards/progressive-daily",
                System.Net.Http.HttpMethod.Delete);
        }
    }
}
