/*
 * Launch-sequence step for the level-up popup, created as a ScriptableObject asset. When execute
 * is true it waits for preloading of its popup type, then awaits the progression reward check
 * behind a screen blocker using hideScreenTimeOutMils. When execute is false it does nothing.
 * Either way it returns true with no filters.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
	[CreateAssetMenu(fileName = "LevelUpNode", menuName = "AppLaunchSequenceNodes/LevelUpNode")]
    public class LevelUpNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.LevelUp;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            if (execute)
            {
                await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(PopupType);
                await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(true).FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true, null);
        }
    }
}
