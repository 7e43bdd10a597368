/*
 * Sequence node for the daily reward at app launch. When execute is true, it waits for the daily
 * reward preload and then for the reward popup through the screen blocker; when execute is false,
 * it does nothing.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DailyReward.Managers;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    [CreateAssetMenu(fileName = "DailyRewardNode", menuName = "AppLaunchSequenceNodes/DailyRewardNode")]
    public class DailyRewardNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.DailyReward;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            if (execute)
            {
                await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);
                // The awaited result is not read, so whether the reward showed does not affect the
                // node's result.
                await DailyRewardManager.Instance.ShowDailyReward()
                    .FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            // The result is always true with no filters, whether or not execute was set.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true);
        }
    }
}
