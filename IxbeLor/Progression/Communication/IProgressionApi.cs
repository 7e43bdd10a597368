/*
 * Declares async progression calls: reading the user's progression, reading its rewards, and
 * posting rewards, which takes no arguments and yields only a BaseResponse.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Progression.Communication
{
    public interface IProgressionApi
    {
        Task<ServerResponseMessage<UserProgressionResponse>> GetProgression();

        Task<ServerResponseMessage<UserProgressionRewardsResponse>> GetProgressionRewards();

        Task<ServerResponseMessage<BaseResponse>> PostProgressionRewards();
    }
}
