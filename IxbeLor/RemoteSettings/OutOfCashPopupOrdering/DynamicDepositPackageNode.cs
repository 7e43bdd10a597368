/*
 * Sequence node asset for the dynamic deposit package popup, relying on the DynamicDepositHelper
 * of DepositPackageManager. CanExecute is the helper's HasValidData, and the popup is tried only
 * when execute is true.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    using System.Threading.Tasks;
    using Core.Common;
    using DepositingCash.Managers;
    using PopupOrdering;
    using UnityEngine;

    [CreateAssetMenu(fileName = "DynamicDepositPackageNode", menuName = "OutOfCashSequenceNodes/DynamicDepositPackageNode")]
    public class DynamicDepositPackageNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.DynamicDepositPackage;
        public override bool CanExecute => LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper.HasValidData;

        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            var filtersActivation = false;
            if (execute)
            {
                filtersActivation = await LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper.TryToShowPopup();
            }

            // The run always continues past this node. Its serialized filters reach the manager
            // only when TryToShowPopup returned true, so a skipped or refused popup changes no
            // later entry.
            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, filtersActivation ? filters : null);
        }
    }
}
