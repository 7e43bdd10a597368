/*
 * Data passed to the invite friends popup: the invite data and the screen name reported as the
 * analytics source.
 */
using Firebase.Analytics;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Navigation;
using IxbeLor.InviteFriends.Data;
using IxbeLor.InviteFriends.Views;

namespace IxbeLor.InviteFriends.Controllers
{
    public class InviteFriendsPopupControllerIntent
    {
        public InviteFriendsData InviteFriendsData;
        public string SourceForEvents;
    }
}
