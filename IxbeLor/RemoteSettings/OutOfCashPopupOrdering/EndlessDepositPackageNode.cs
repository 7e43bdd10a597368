/*
 * Sequence node asset for the endless deposit package popup, using the EndlessDepositHelper of
 * DepositPackageManager. CanExecute follows the helper's HasValidData, and Execute shows the popup
 * only on request.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    using System.Threading.Tasks;
    using Core.Common;
    using DepositingCash.Managers;
    using PopupOrdering;
    using UnityEngine;

    [CreateAssetMenu(fileName = "EndlessDepositPackageNode", menuName = "OutOfCashSequenceNodes/EndlessDepositPackageNode")]
    public class EndlessDepositPackageNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.EndlessDepositPackage;
        public override bool CanExecute => LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.HasValidData;
        
        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            var filtersActivation = false;
            if (execute)
            {
                filtersActivation = await LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.TryToShowPopup();
            }

            // ContinueSequence is fixed at true. The filters are passed back only after
            // TryToShowPopup succeeds, so only then can this node enable or disable popup types
            // that come later in the order.
            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, filtersActivation ? filters : null);
        }
    }
}
