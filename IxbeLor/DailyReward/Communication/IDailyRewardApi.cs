/*
 * Async daily reward calls: fetch the reward state, then collect or cancel it; each call returns a
 * ServerResponseMessage.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.DailyReward.Communication
{
    public interface IDailyRewardApi
    {
        Task<ServerResponseMessage<DailyRewardResponse>> GetDailyRewardAsync();
        Task<ServerResponseMessage<BaseResponse>> CollectDailyRewardAsync();
        Task<ServerResponseMessage<BaseResponse>> CancelDailyRewardAsync();
    }
}
