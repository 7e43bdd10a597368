/*
 * Sequence node asset for the buy-to-unlock deposit package popup, backed by the
 * BuyToUnlockDepositHelper of DepositPackageManager. CanExecute mirrors the helper's HasValidData,
 * and Execute asks the helper to show its popup only when the sequence passes execute as true.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    using System.Threading.Tasks;
    using Core.Common;
    using DepositingCash.Managers;
    using PopupOrdering;
    using UnityEngine;

    [CreateAssetMenu(fileName = "BuyToUnlockPackageNode", menuName = "OutOfCashSequenceNodes/BuyToUnlockPackageNode")]
    public class BuyToUnlockPackageNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.BuyToUnlockPackage;
        public override bool CanExecute => LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.HasValidData;

        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            var filtersActivation = false;
            if (execute)
            {
                filtersActivation = await LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.TryToShowPopup();
            }

            // ContinueSequence is always true, so the sequence never stops here. The node's
            // configured filters are returned only when TryToShowPopup reports true, and only then
            // do they affect later popup types.
            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, filtersActivation ? filters : null);
        }
    }
}
