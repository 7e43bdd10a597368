/*
 * Sequence node for the level-up bonus at app launch. It first updates a level-up floating based
 * on onboarding state and does not wait for it. When execute is true, it waits for the preload and
 * then for the level-up bonus popup through the screen blocker.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    [CreateAssetMenu(fileName = "LevelUpBonusNode", menuName = "AppLaunchSequenceNodes/LevelUpBonusNode")]
    public class LevelUpBonusNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.LevelUpBonusMetagame;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            // After onboarding is completed, the startup floating is tried; before that, the
            // staged onboarding icon is refreshed instead.
            if (UserOnboardingManager.Instance.IsOnboardingCompleted)
            {
                LevelUpBonusManager.Instance.TryToShowLevelUpBonusFloatingOnStartup().FireAndForget();
            }
            else
            {
                UserOnboardingManager.Instance.UpdateStagedLevelUpBonusFloatingIcon().FireAndForget();
            }

            if (execute)
            {
                await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);
                // The popup's outcome is awaited but not read, so it does not change the result.
                await LevelUpBonusManager.Instance.TryToShowLevelUpBonusPopup()
                    .FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            // The result is always true with no filters, whether or not execute was set.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true);
        }
    }
}
