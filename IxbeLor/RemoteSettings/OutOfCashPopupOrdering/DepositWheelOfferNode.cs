/*
 * Sequence node asset for the deposit wheel offer popup, driven by the DepositWheelHelper of
 * DepositPackageManager. CanExecute reflects the helper's HasValidData. Execute tries the popup
 * only when the manager passes execute as true.
 */
namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    using System.Threading.Tasks;
    using Core.Common;
    using DepositingCash.Managers;
    using PopupOrdering;
    using UnityEngine;

    [CreateAssetMenu(fileName = "DepositWheelOfferNode", menuName = "OutOfCashSequenceNodes/DepositWheelOfferNode")]
    public class DepositWheelOfferNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.DepositWheelOffer;
        public override bool CanExecute => LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.HasValidData;

        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            var filtersActivation = false;
            // When execute is false, no popup is attempted and null filters are returned. The
            // sequence still moves on, because ContinueSequence is always true here.
            if (execute)
            {
                filtersActivation = await LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.TryToShowPopup();
            }

            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, filtersActivation ? filters : null);
        }
        
    }
}
