/*
 * Declares async VIP calls: getting and posting VIP status, both returning VipResponse; reading
 * the battle pass; and reading, activating or collecting battle pass user progress, all three of
 * which return VipBattlePassUserProgressResponse. Collecting takes a BattlePassRewardType and an
 * optional number.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.VIP.Communication
{
   public interface IVipApi
    {
        Task<ServerResponseMessage<VipResponse>> GetVipStatusAsync();
        Task<ServerResponseMessage<VipResponse>> PostVipStatusAsync();

        Task<ServerResponseMessage<VipBattlePassResponse>> GetVipBattlePassAsync();
        Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> GetVipBattleUserProgressAsync();
        Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> PostVipBattlePassActivateAsync();
        Task<ServerResponseMessage<VipBattlePassUserProgressResponse>> PostVipBattleCollectAsync(BattlePassRewardType prizeType,int? number);
    }
}
