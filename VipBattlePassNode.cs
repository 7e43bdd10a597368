/*
 * A launch-sequence node for the VIP battle pass. It always preloads VIP data and starts the
 * floating VIP display. When asked to execute, it waits for this popup's preloaded data; if a
 * progression exists and is not yet activated, it runs the activation flow and shows the popup
 * only when that flow returns true. It always returns a result built with true.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.VIP.Managers;
using UnityEngine;

/// <summary>
/// Adds a menu entry for creating this node as an asset.
/// </summary>
[CreateAssetMenu(fileName = "VipBattlePassNode", menuName = "AppLaunchSequenceNodes/VipBattlePassNode")]
public class VipBattlePassNode : AppLaunchSequenceNode
{
    public override AppLaunchPopupType PopupType => AppLaunchPopupType.VipBattlePass;

    public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
    {
        await VipManager.Instance.Preload();
        
        // Not awaited, so the floating display starts whether or not execute is set.
        VipManager.Instance.TryToShowFloatingOnStartup().FireAndForget();
        
        if (execute)
        {
            await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);

            if (VipManager.Instance.Progression != null && VipManager.Instance.Progression.IsActivated == false)
            {
                if (await VipManager.Instance.TryToStartVipBattlePassActivationFlowAsync())
                {
                    await VipManager.Instance.TryToShowVipBattlePassPopupWithoutPreloadAsync(null);
                }
            }
        }
        
        return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true);
    }
}
