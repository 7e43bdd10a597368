/*
 * Launch-sequence step for Trophy Royale. The trophy floating icon is started without waiting,
 * regardless of execute, and before any await, so it starts even while preloading is pending. With
 * execute set, the step waits for preloading of its popup type, then awaits the reveal check,
 * called with true, behind a screen blocker using hideScreenTimeOutMils. Either way it returns
 * true with no filters.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.TrophyRoyale.Managers;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
	[CreateAssetMenu(fileName = "TrophyRoyaleNode", menuName = "AppLaunchSequenceNodes/TrophyRoyaleNode")]
    public class TrophyRoyaleNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.TrophyRoyale;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            LazySingleton<TrophyRoyaleManager>.Instance.TryToShowTrophyFloatingOnStartup().FireAndForget();

            if (execute)
            {
                await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(PopupType);
                await LazySingleton<TrophyRoyaleManager>.Instance.CheckAndRevealIfNeed(true).FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true, null);
        }
    }
}
