/*
 * Reads level up bonus data, optionally the onboarding variant, and claims rewards by levelUpId.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.LevelUpBonus.Communication
{
    public interface ILevelUpBonusApi
    {
        Task<ServerResponseMessage<LevelUpBonusResponse>> GetLevelUpBonusData(bool isOnboarding = false);

        Task<ServerResponseMessage<LevelUpBonusResponse>> ClaimLevelUpBonusRewards(string levelUpId);
    }
}
