/*
 * Out-of-cash sequence node for the VIP battle pass. It can execute only when a VIP progression
 * exists. When executing, and if the pass is not yet activated, it runs the activation flow, then
 * shows the pass popup, and returns filters only after a successful activation.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.RemoteSettings.PopupOrdering;
using IxbeLor.VIP.Managers;
using UnityEngine;

namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    [CreateAssetMenu(fileName = "VipBattlePassNode", menuName = "OutOfCashSequenceNodes/VipBattlePassNode")]
    public class VipBattlePassNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.VipBattlePassNode;
        /// <summary>
        /// Execute checks Progression again for null, so a call made without checking CanExecute
        /// does not dereference null.
        /// </summary>
        public override bool CanExecute => VipManager.Instance.Progression != null;
        
        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            var purchased = false;

            // The node returns early when execute is false, when there is no progression, or when
            // the pass is already activated. At that point purchased is still false, so the
            // filters are null.
            if (!execute || VipManager.Instance.Progression == null ||
                VipManager.Instance.Progression.IsActivated) 
                return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, purchased ? filters : null);

            // A failed activation flow ends the node with no filters and skips the pass popup.
            if (!await VipManager.Instance.TryToStartVipBattlePassActivationFlowAsync())
                return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, null);

            purchased = true;

            // The popup's result is ignored; filters are returned as soon as activation succeeded.
            await VipManager.Instance.TryToShowVipBattlePassPopupWithoutPreloadAsync();

            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, purchased ? filters : null);
        } 
    }
}
