/*
 * Out-of-cash sequence node for the pick-one deposit offer. It can execute only when the pick-one
 * helper reports valid data. When execute is true, it tries the pick-one popup through the screen
 * blocker.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    [CreateAssetMenu(fileName = "PickOneOfferPackageNode", menuName = "OutOfCashSequenceNodes/PickOneOfferPackageNode")]
    public class PickOneOfferPackageNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.PickOneOffer;
        /// <summary>
        /// The value is read from the helper's HasValidData each time the property is accessed.
        /// </summary>
        public override bool CanExecute =>
            DepositPackageManager.Instance.PickOneDepositHelper.HasValidData;

        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            var success = false;
            // This node has no preload wait, unlike the app-launch offer nodes.
            if (execute)
                success = await DepositPackageManager.Instance.PickOneDepositHelper.TryToShowPopup()
                    .FireWithScreenBlocker(hideScreenTimeOutMils);

            // The first argument is always true. Filters are passed only when the popup showed;
            // they are null when execute is false or the popup did not show.
            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true,
                success ? filters : null);
        }
    }
}
