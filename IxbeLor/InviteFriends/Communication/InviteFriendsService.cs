/*
 * Sends the invite-friends requests through BaseService on the InviteFriends communicator, using
 * the cancellation token given at construction. It fetches the user's invite status, submits a
 * promo code and claims pending rewards. Each call returns the server response message as
 * received.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.InviteFriends.Communication
{
    public class InviteFriendsService : BaseService, IInviteFriendsApi
    {
        public InviteFriendsService(CancellationToken cancellationToken) :
            base(ServerCommunicatorType.InviteFriends, cancellationToken) { }
        
        public async Task<ServerResponseMessage<InviteFriendsResponse>> GetInviteFriendsUserStatusAsync()
        {
            // The status request is a GET with no request body.
            var response = await SendRequestAsync<BaseServerRequest, InviteFriendsResponse>(
                request: null,
                endpoint: "user-invite/status",
                httpMethod: HttpMethod.Get);

            return response;
        }

        public async Task<ServerResponseMessage<BaseResponse>> PostInviteFriendsPromoCodeAsync(string promoCode)
        {
            var request = new SubmitPromoCodeRequest(promoCode);
            var response = await SendRequestAsync<SubmitPromoCodeRequest, BaseResponse>(
                request: request,
                endpoint: "user-invite/apply-code",
                httpMethod: HttpMethod.Post);

            return response;
        }

        public async Task<ServerResponseMessage<BaseResponse>> PostInviteFriendsClaimRewardsAsync(bool isSelfClaim)
        {
            var request = new BaseServerRequest();
            // The flag picks the reward list through a query parameter: true claims
            // referrer_rewards and false claims referrals_rewards. The body is an empty base
            // request.
            var typeOfRewards = isSelfClaim ? "referrer_rewards" : "referrals_rewards"; 
            var apiMethodName = $"user-invite/rewards?typeOfRewardToClaim={typeOfRewards}";
            
            var response = await SendRequestAsync<BaseServerRequest, BaseResponse>(
                request: request,
                endpoint: apiMethodName,
                httpMethod: HttpMethod.Post);

            return response;
        }
    }
}
