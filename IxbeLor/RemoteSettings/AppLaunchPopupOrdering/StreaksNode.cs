/*
 * Launch-sequence step for the streak bonus. The streaks floating icon is started without waiting
 * on every run. Only when execute is true does the step wait for preloading of its popup type and
 * then await the streaks popup behind a screen blocker using hideScreenTimeOutMils. It returns
 * true with no filters in both cases.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.Streaks.Managers;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
	[CreateAssetMenu(fileName = "StreaksNode", menuName = "AppLaunchSequenceNodes/StreaksNode")]
    public class StreaksNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.StreakBonus;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            LazySingleton<StreaksManager>.Instance.TryToShowStreaksFloatingOnStartup().FireAndForget();

            if (execute)
            {
                await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(PopupType);
                await LazySingleton<StreaksManager>.Instance.TryToShowStreaksPopup().FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true, null);
        }
    }
}
