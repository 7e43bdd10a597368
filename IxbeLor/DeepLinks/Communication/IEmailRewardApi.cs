/*
 * Gets or claims an email reward by rewardId; both calls return an EmailRewardResponse.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.DeepLinks.Communication
{
    public interface IEmailRewardApi
    {
        Task<ServerResponseMessage<EmailRewardResponse>> GetEmailReward(string rewardId);
        
        Task<ServerResponseMessage<EmailRewardResponse>> ClaimEmailReward(string rewardId);
    }
}
