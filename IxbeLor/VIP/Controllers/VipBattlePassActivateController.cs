/*
 * Shows the VIP battle pass purchase pop-up. It returns true only when the user taps continue;
 * closing or timer expiry returns false. Show prepares a cancellation source for the decorative
 * animations, which start once the view loads and stop on unload or after a purchase. The pass id
 * is reported to the app launch pop-up ordering on each showing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Content;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.User.Managers;
using IxbeLor.VIP.Managers;
using IxbeLor.VIP.Views;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.VIP.Controllers
{
	public class VipBattlePassActivateControllerIntent
	{
		public DateTime EndTime { get; set; }
		public decimal Price { get; set; }
		public string PassId { get; set; }
	}

	public class VipBattlePassActivateController :
		NavViewControllerWithResult<VipBattlePassActivateView, VipBattlePassActivateControllerIntent, VipBattlePassActivateViewIntent, bool>,
		IAppLaunchFloatingStatusUpdateTrigger
	{
		/// <summary>
		/// Linked to the app close token, so the animations stop on unload, on a successful
		/// purchase or on app close. Show must run before the view finishes loading, because the
		/// load handler reads its token.
		/// </summary>
		private CancellationTokenSource _animationCts = null;

		public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.VipBattlePass;

		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();
			View.OnActionClicked += OnActivateClicked;
			View.OnCloseClicked += OnCloseClicked;
			View.OnContinueClicked += OnContinueClicked;
			View.OnTimerEnded += OnTimerEnded;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			View.OnActionClicked -= OnActivateClicked;
			View.OnCloseClicked -= OnCloseClicked;
			View.OnContinueClicked -= OnContinueClicked;
			View.OnTimerEnded -= OnTimerEnded;
		}

		protected override void OnViewLoadFinished()
		{
			base.OnViewLoadFinished();

			Task.WhenAll(View.ShowActivateButtonShineAnimation(), View.ShowGlowingStarsAnimation(_animationCts.Token)).FireAndForget();
		}

		protected override void OnViewUnloadStarted()
		{
			base.OnViewUnloadStarted();
			_animationCts.Cancel();
			_animationCts = null;
		}

		public override void Show(object intent)
		{
			// A source left from an earlier showing is cancelled before it is replaced, so its
			// animations stop.
			if (_animationCts != null && !_animationCts.IsCancellationRequested)
			{
				_animationCts.Cancel();
			}

			var localCts = new CancellationTokenSource();
			_animationCts =
				CancellationTokenSource.CreateLinkedTokenSource(localCts.Token, GameServiceManager.Instance.AppCloseCT);

			SetControllerIntent(intent);
			NotifyAppLaunchFloatingStatusChanged(Intent.PassId);
			ShowView(new VipBattlePassActivateViewIntent
			{
				EndTime = Intent.EndTime,
				Price = Intent.Price,
				UserName = UserManager.Instance.UserData.UserName,
			});
			SetUserAvatar().FireAndForget();
			View.SetActionButtonEnabled(true);
		}

		private async Task SetUserAvatar()
		{
			var avatar = await AvatarAssetsProvider.Instance.GetUserAvatarAsync(UserManager.Instance.UserData.Avatar,
				UserManager.Instance.UserData.AvatarId, GameServiceManager.Instance.AppCloseCT);
			View.SetUserAvatar(avatar);
		}

		private async void OnActivateClicked()
		{
			// The button stays disabled while the request runs, which blocks repeat taps. A false
			// result re-enables it so the user can retry.
			View.SetActionButtonEnabled(false);
			var result = await VipManager.Instance.ActivateVipBattlePassAsync();
			if (!result)
			{
				View.SetActionButtonEnabled(true);
				return;
			}

			UserWalletManager.Instance.UpdateUserWallet(false, "pop_up").FireAndForget();
			View.ShowCongratulations();
			// Stops the glowing stars animation once the congratulations state is shown.
			_animationCts.Cancel();
			View.SetActionButtonEnabled(true);
		}
		
		/// <summary>
		/// Each close handler awaits the close before completing, so the awaiting caller resumes
		/// only after the pop-up is gone.
		/// </summary>
		private async void OnCloseClicked()
		{
			await CloseAsync();
			Complete(false);
		}

		private async void OnContinueClicked()
		{
			await CloseAsync();
			Complete(true);
		}

		private async void OnTimerEnded()
		{
			await CloseAsync();
			Complete(false);
		}
		
		public void NotifyAppLaunchFloatingStatusChanged(string id)
		{
			AppLaunchPopupOrderingManager.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
		}
	}
}
