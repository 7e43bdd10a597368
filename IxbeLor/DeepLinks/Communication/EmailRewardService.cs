/*
 * Makes the two deep-link reward calls through the base service set up for the reward server: one
 * fetches a reward's state and one claims it. Neither call sends a body, and the reward id fills
 * the {0} slot of the path. The raw server message is returned so that callers can check its error
 * and its payload themselves.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.DeepLinks.Communication
{
    public class EmailRewardService : BaseService, IEmailRewardApi
    {
        public EmailRewardService(CancellationToken cancellationToken) : 
            base(ServerCommunicatorType.DeepLinkReward, cancellationToken)
        {
            
        }

        public async Task<ServerResponseMessage<EmailRewardResponse>> GetEmailReward(string rewardId)
        {
            var path = "rewards/deep-links/{0}";
            var response = await SendRequestAsync<BaseServerRequest, EmailRewardResponse>(
                null,
                path,
                HttpMethod.Get,
                rewardId);

            return response;
        }
        
        /// <summary>
        /// Uses POST on the claim subpath. The reply has the same shape as the fetch, so the caller
        /// reads the status after the claim from it.
        /// </summary>
        public async Task<ServerResponseMessage<EmailRewardResponse>> ClaimEmailReward(string rewardId)
        {
            var path = "rewards/deep-links/{0}/claim";
            var response = await SendRequestAsync<BaseServerRequest, EmailRewardResponse>(
                null,
                path,
                HttpMethod.Post,
                rewardId);

            return response;
        }
    }
}
