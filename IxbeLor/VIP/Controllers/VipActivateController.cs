/*
 * Drives the VIP unlocked pop-up. A tap on activate asks the server to activate VIP, refreshes
 * trophy royale status and user info, and then closes the pop-up whether or not activation
 * succeeded. The caller waits on the intent's completion source, which is set only once the view
 * has fully unloaded.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.User.Managers;
using IxbeLor.VIP.Communication;
using IxbeLor.VIP.Managers;
using IxbeLor.VIP.Views;

namespace IxbeLor.VIP.Controllers
{
	public class VipActivateControllerIntent
	{
		/// <summary>
		/// Completed with true when the view finishes unloading, whatever the activation outcome.
		/// </summary>
		public TaskCompletionSource<bool> Tcs;
	}

	public class VipActivateController : NavViewController<VipActivateView, VipActivateControllerIntent, EmptyIntent>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();
			View.ActivateClicked += OnActivateClicked;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			View.ActivateClicked -= OnActivateClicked;
		}

		protected override void OnViewLoadStarted()
		{
			Analytics.Instance.LogEvent("viewed", "pop_up", "home", "vip_unlocked");
			base.OnViewLoadStarted();
		}

		protected override void OnViewUnloadFinished()
		{
			base.OnViewUnloadFinished();
			Intent.Tcs.SetResult(true);
		}

		private void OnActivateClicked()
		{
			Analytics.Instance.LogEvent("clicked", "activate", "home", "vip_unlocked");
			ActivateVip().FireAndForget();
		}

		private async Task ActivateVip()
		{
			// Input stays blocked across the server calls. Failures are only logged, so the
			// blocker is released and the pop-up closed in every case.
			View.SetInputBlockerState(true);
			try
			{
				VipResponse result = await VipManager.Instance.ActivateVipStatusAsync();
				await TrophyRoyaleManager.Instance.UpdateTrophyRoyaleStatus(false);
				// A missing response payload counts as not VIP.
				VipManager.Instance.VipStatusActivated(result.Data?.IsVip ?? false);
				Analytics.Instance.LogEvent("activated_vip");
				UserManager.Instance.GetUserInfoAsync(false).FireAndForget();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(e);
			}

			View.SetInputBlockerState(false);
			CloseAsync().FireAndForget();
		}
	}
}
