/*
 * Shows the pop-up telling the user the VIP battle pass has finished, with their avatar and name;
 * continue closes it. Show waits for the avatar to load before showing the view, so the pop-up
 * appears only after that load completes. The load is cancelled only on app close.
 */
using IxbeLor.Content;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.User.Managers;
using IxbeLor.VIP.Views;

namespace IxbeLor.VIP.Controllers
{
    public class VipBattlePassFinishedController : NavViewController<VipBattlePassFinishedView, EmptyIntent, VipBattlePassFinishedViewIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnContinueClick += OnContinueClick;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnContinueClick -= OnContinueClick;
        }

        public override async void Show(object intent)
        {
            SetControllerIntent(intent);

            var avatar = await AvatarAssetsProvider.Instance.GetUserAvatarAsync(UserManager.Instance.UserData.Avatar,
                UserManager.Instance.UserData.AvatarId, GameServiceManager.Instance.AppCloseCT);
            ShowView(new VipBattlePassFinishedViewIntent()
            {
                UserAvatar = avatar,
                UserName = UserManager.Instance.UserData.UserName
            });
        }

        private void OnContinueClick()
        {
            Close();
        }
    }
}
