/*
 * Declares async bonus calls. There are status reads and result posts for both the daily bonus and
 * the daily ad, which share the same status and result response types. There are also calls to
 * fetch bonus gifts for several types at once and to claim one type.
 */
using System.Threading.Tasks;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Data;
using IxbeLor.Core.Communication;
using IxbeLor.DailyBonus.Communication;

namespace IxbeLor.Bonuses.Communication
{
    public interface IBonusApi
    {
        Task<ServerResponseMessage<DailyBonusStatusResponse>> GetDailyBonusStatus();
        Task<ServerResponseMessage<DailyBonusResultResponse>> PostDailyBonus();
        Task<ServerResponseMessage<DailyBonusStatusResponse>> GetDailyAdStatus();
        Task<ServerResponseMessage<DailyBonusResultResponse>> PostDailyAd();
        Task<ServerResponseMessage<BonusGiftsResponse>> GetBonusGifts(BonusGiftType[] types);
        Task<ServerResponseMessage<BonusGiftRewardsResponse>> PostBonusGiftsClaim(BonusGiftType type);
    }
}
