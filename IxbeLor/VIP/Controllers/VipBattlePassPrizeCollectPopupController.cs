/*
 * Pop-up shown after a grand prize collect. On close it awaits the intent's callback, then closes
 * and completes with true, the only result it gives.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;
using IxbeLor.VIP.Views;

namespace IxbeLor.VIP.Controllers
{
	public class VipBattlePassPrizeCollectPopupControllerIntent
	{
		/// <summary>
		/// Must be set, since OnClose calls it without a null check.
		/// </summary>
		public Func<Task> OnRewardDisplayed;
	}

	public class VipBattlePassPrizeCollectPopupController :
		NavViewControllerWithResult<VipBattlePassPrizeCollectPopupView, VipBattlePassPrizeCollectPopupControllerIntent, EmptyIntent, bool>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();
			View.OnClose += OnClose;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			View.OnClose -= OnClose;
		}

		private async void OnClose()
		{
			await Intent.OnRewardDisplayed();
			await CloseAsync();
			Complete(true);
		}
	}
}
