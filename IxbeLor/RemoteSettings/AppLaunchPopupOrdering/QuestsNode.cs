/*
 * Launch-sequence step for quests. Which floating icon is refreshed depends on whether onboarding
 * is complete, and neither call is awaited. The preloading wait and the quest reward check run
 * even when execute is false; only the startup quest popup depends on execute. It returns true
 * with no filters.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.Quests.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
	[CreateAssetMenu(fileName = "QuestsNode", menuName = "AppLaunchSequenceNodes/QuestsNode")]
    public class QuestsNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.Quests;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            if (LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted)
            {
                LazySingleton<QuestsManager>.Instance.TryToShowQuestFloatingOnStartup().FireAndForget();
            }
            else
            {
                LazySingleton<UserOnboardingManager>.Instance.UpdateStagedQuestFloatingIcon().FireAndForget();
            }

            await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(PopupType);
            // Awaited before the startup quest popup, so the reward check finishes first; the
            // screen blocker uses hideScreenTimeOutMils.
            await LazySingleton<QuestsManager>.Instance.CheckProgressionForRewards().FireWithScreenBlocker(hideScreenTimeOutMils);

            if (execute)
            {
                await LazySingleton<QuestsManager>.Instance.TryToShowQuestOnStartup().FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true, null);
        }
    }
}
