/*
 * Sequence node for the buy-to-unlock deposit offer at app launch. It starts the startup floating
 * for that offer type without waiting for it. The popup step runs only when execute is true: the
 * node waits for that popup's preload and then tries to show the popup.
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
    [CreateAssetMenu(fileName = "BuyToUnlockOfferNode", menuName = "AppLaunchSequenceNodes/BuyToUnlockOfferNode")]
    public class BuyToUnlockOfferNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.BuyToUnlockOffer;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            // The floating is started on every call, including when execute is false, and is not
            // awaited.
            DepositPackageManager.Instance
                .TryToShowDepositFloatingsStartup(DepositPackageOfferDataType.BuyToUnlock)
                .FireAndForget();
            var success = false;
            if (execute)
            {
                await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);
                // This call is not wrapped in the screen blocker, so hideScreenTimeOutMils is not
                // used by this node.
                success = await DepositPackageManager.Instance.BuyToUnlockDepositHelper.TryToShowPopup();
            }

            // The first argument is true in every case. The node's filters are passed only when
            // the popup was shown; they are null when execute is false or the popup did not show.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true,
                success ? filters : null);
        }
    }
}
