/*
 * Base type for app-launch popup nodes, binding the generic sequence node to app-launch popup
 * types, filters and results.
 */
using IxbeLor.RemoteSettings.PopupOrdering;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    public abstract class AppLaunchSequenceNode : SequenceNode<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>,
        SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
    {
    }
}
