/*
 * Base type for out-of-cash popup nodes, binding the generic sequence node to out-of-cash popup
 * types, filters and results.
 */
using IxbeLor.RemoteSettings.PopupOrdering;

namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    public abstract class OutOfCashSequenceNode : SequenceNode<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>,
        SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>>
    {
    }
}
