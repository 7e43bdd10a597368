/*
 * Declares VIP manager operations: asynchronously activating VIP status or the battle pass,
 * reporting activation, and attempting popups, one of them at an optional world position.
 */
using System.Threading.Tasks;
using IxbeLor.VIP.Communication;
using UnityEngine;

namespace IxbeLor.VIP.Interfaces
{
    public interface IVipManager
    {
        Task<VipResponse> ActivateVipStatusAsync();
        Task TryToShowVipActivatingAsync();
        void VipStatusActivated(bool isVip);
        Task<bool> TryToShowVipBattlePassPopupAsync(Vector3? openPopupWorldPosition);
        Task<bool> ActivateVipBattlePassAsync();
    }
}
