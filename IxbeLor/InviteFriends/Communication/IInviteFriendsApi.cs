/*
 * Async invite calls: read the user's status, claim rewards with an isSelfClaim flag, or apply a
 * promo code. The last two return BaseResponse.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.InviteFriends.Communication
{
    public interface IInviteFriendsApi
    {
        Task<ServerResponseMessage<InviteFriendsResponse>> GetInviteFriendsUserStatusAsync();

        Task<ServerResponseMessage<BaseResponse>> PostInviteFriendsClaimRewardsAsync(bool isSelfClaim);

        Task<ServerResponseMessage<BaseResponse>> PostInviteFriendsPromoCodeAsync(string promoCode);
    }
}
