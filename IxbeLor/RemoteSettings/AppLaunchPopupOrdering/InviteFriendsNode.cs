/*
 * Sequence node for invite-friends popups at app launch. It always waits for the preload and tries
 * the congrats popup through the screen blocker. The invite popup is shown only when execute is
 * set.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Features.App;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    [CreateAssetMenu(fileName = "InviteFriendsNode", menuName = "AppLaunchSequenceNodes/InviteFriendsNode")]
    public class InviteFriendsNode : AppLaunchSequenceNode
    {
        public override AppLaunchPopupType PopupType => AppLaunchPopupType.InviteFriends;

        public override async Task<SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>>
            Execute(bool execute, int hideScreenTimeOutMils)
        {
            // Unlike the other app-launch nodes, the preload wait and the congrats popup run even
            // when execute is false.
            await PreloadDataManager.Instance.WaitUntilPreloading(PopupType);
            await InviteFriendsManager.Instance.TryToShowCongratsPopup("home")
                .FireWithScreenBlocker(hideScreenTimeOutMils);
            if (execute)
            {
                // This call is not wrapped in the screen blocker, and its result is not read.
                await InviteFriendsManager.Instance.ShowInviteFriendPopupIfNeed();
            }

            // The result is always true with no filters, whatever either popup did.
            return new SequenceNodeResult<AppLaunchPopupType, SequenceNodeFilter<AppLaunchPopupType>>(true);
        }
    }
}
