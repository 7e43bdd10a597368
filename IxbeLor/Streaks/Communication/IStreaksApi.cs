/*
 * Declares async streak calls: fetching the active streaks and forfeiting a streak bonus, which
 * takes no arguments.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Streaks.Communication
{
    public interface IStreaksApi
    {
        Task<ServerResponseMessage<StreaksResponse>> GetActiveStreaks();

        Task<ServerResponseMessage<BaseResponse>> ForfeitStreakBonus();
    }
}
