/*
 * Sequence node for dynamic challenges at app launch. It first picks a challenge floating update
 * based on onboarding state and does not wait for it. When executing, it waits for the challenges
 * preload, then a short delay, then the challenges popup, with the delay and the popup each going
 * through the screen blocker.
 */
using System.Threading.Tasks;
using IxbeLor.Challenges.Managers;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    [CreateAssetMenu(fileName = "ChallengesNode", menuName = "AppLaunchSequenceNodes/ChallengesNode")]
    public class ChallengesNode : AppLaunchSequenceNode
    {
        /// <summary>
        /// Pause, in milliseconds, taken through the screen blocker before the challenges popup.
        /// </summary>
        private const int DelayBetweenChallengesMils = 100;
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.Challenges;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            // Completed onboarding starts the dynamic challenge floatings; otherwise the staged
            // onboarding icon is updated instead.
            if (UserOnboardingManager.Instance.IsOnboardingCompleted)
            {
                ChallengesManager.Instance.TryToShowDynamicChallengeFloatingsOnStartup().FireAndForget();
            }
            else
            {
                UserOnboardingManager.Instance.UpdateStagedChallengeFloatingIcon().FireAndForget();
            }

            // This starts as true, so a call with execute false still reports true.
            var success = true;

            if (execute)
            {
                await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);
                await Task.Delay(DelayBetweenChallengesMils).FireWithScreenBlocker(hideScreenTimeOutMils);
                success = await ChallengesManager.Instance.ShowDynamicChallengesAsync()
                    .FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            // Unlike the offer nodes, this result carries the popup's outcome and no filters, so a
            // popup that was not shown reports false.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(success);
        }
    }
}
