/*
 * Launch-sequence step for the starter pack. It starts the starter-pack floating icon without
 * waiting on every run, and when execute is set it awaits the starter-pack deposit flow behind a
 * screen blocker using hideScreenTimeOutMils. No preloading wait comes before that flow. It
 * returns true with no filters.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;
using IxbeLor.Core.Extensions;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
	[CreateAssetMenu(fileName = "StarterPackNode", menuName = "AppLaunchSequenceNodes/StarterPackNode")]
    public class StarterPackNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.StarterPack;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            LazySingleton<DepositPackageManager>.Instance.TryToShowStarterPackFloating().FireAndForget();

            if (execute)
            {
                await LazySingleton<DepositPackageManager>.Instance
                    .TryToShowStarterPackDepositFlow(false, null, null)
                    .FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true, null);
        }
    }
}
