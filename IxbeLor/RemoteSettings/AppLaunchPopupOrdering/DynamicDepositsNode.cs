/*
 * Sequence node for dynamic deposit packages at app launch. It starts the dynamic-deposit floating
 * without awaiting it. When executing, it waits for the preload, pauses briefly, and then tries
 * the dynamic deposit popup. Both the pause and the popup go through the screen blocker with the
 * same timeout.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    [CreateAssetMenu(fileName = "DynamicDepositsNode", menuName = "AppLaunchSequenceNodes/DynamicDepositsNode")]
    public class DynamicDepositsNode : AppLaunchSequenceNode
    {
        /// <summary>
        /// Pause, in milliseconds, taken through the screen blocker before the dynamic deposit
        /// popup.
        /// </summary>
        private const int DelayBetweenOffersMils = 100;
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.DynamicDepositPackages;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            // The floating starts on every call, including when execute is false.
            DepositPackageManager.Instance
                .TryToShowDepositFloatingsStartup(DepositPackageOfferDataType.DynamicDeposit)
                .FireAndForget();
            var success = false;
            if (execute)
            {
                await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);
                await Task.Delay(DelayBetweenOffersMils).FireWithScreenBlocker(hideScreenTimeOutMils);
                // The popup's outcome decides whether the node's filters go into the result.
                success = await DepositPackageManager.Instance.DynamicDepositHelper
                    .TryToShowPopup()
                    .FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            // The first argument is always true. Filters are passed only when the popup showed;
            // they are null when execute is false or the popup did not show.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true,
                success ? filters : null);
        }
    }
}
