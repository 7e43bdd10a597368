/*
 * Launch-sequence step for the pick-one deposit offer. The floating offer icon is started without
 * waiting on every run, whether or not execute is set; only with execute does the step wait for
 * preloading and try the popup behind a screen blocker.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Features.App;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
	[CreateAssetMenu(fileName = "PickOneOfferNode", menuName = "AppLaunchSequenceNodes/PickOneOfferNode")]
    public class PickOneOfferNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.PickOneOffer;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            LazySingleton<DepositPackageManager>.Instance.TryToShowDepositFloatingsStartup(DepositPackageOfferDataType.PickOne).FireAndForget();

            var popupWasShown = false;

            if (execute)
            {
                await LazySingleton<PreloadDataManager>.Instance.WaitUntilPreloading(PopupType);
                popupWasShown = await LazySingleton<DepositPackageManager>.Instance.PickOneDepositHelper.TryToShowPopup().FireWithScreenBlocker(hideScreenTimeOutMils);
            }

            // When the popup was shown the node's inherited filters go with the result; otherwise
            // none, as also when execute is false.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true, popupWasShown ? filters : null);
        }
    }
}
