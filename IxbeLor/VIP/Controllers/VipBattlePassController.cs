/*
 * Runs the VIP battle pass screen: progress cells, activation, info and prize collection. When
 * update data is present, progress animates from the previous state. Collecting sends a request,
 * routes server errors, refreshes the wallet and then reloads pass data, replacing the intent and
 * reinitializing the view in place. The result is set when the view starts unloading and tells the
 * caller whether any reward was collected during that showing. Input is blocked during each server
 * round trip, and the VIP manager's collect-in-progress flag is cleared when a flow ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.VIP.Communication;
using IxbeLor.VIP.Data;
using IxbeLor.VIP.Managers;
using IxbeLor.VIP.UI;
using IxbeLor.VIP.Views;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using ErrorHandler = IxbeLor.Managers.ErrorHandler;

namespace IxbeLor.VIP.Controllers
{
	public class VipBattlePassControllerIntent
	{
		public VipBattlePassUserProgressData ActiveBattlePassUserProgress;
		public VipBattlePassUserProgressData PrevBattlePassUserProgress;
		public DateTime EndAt;
		public CancellationToken Ct;
		public Vector3? OpenPopupWorldPosition;
		public VipBattlePassUpdateData UpdateData;
	}

	public class VipBattlePassController : 
		NavViewControllerWithResult<VipBattlePassView, VipBattlePassControllerIntent, bool>,
		IAppLaunchFloatingStatusUpdateTrigger
	{
		/// <summary>
		/// Scrolling happens only when the current game number is greater than this.
		/// </summary>
		private const int StartScrollOfProgressItemNumber = 1;
		/// <summary>
		/// Set once any collection succeeds during this showing, and reported as the result on
		/// unload.
		/// </summary>
		private bool _isRewardCollected = false;

		public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.VipBattlePass;

		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();
			View.OnActionClicked += OnActionClicked;
			View.OnCloseClicked += OnCloseClicked;
			View.OnTimerEnded += OnTimerEnded;
			View.OnCollectClicked += CollectClicked;
			View.OnInfoClicked += InfoClicked;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			View.OnActionClicked -= OnActionClicked;
			View.OnCloseClicked -= OnCloseClicked;
			View.OnTimerEnded -= OnTimerEnded;
			View.OnCollectClicked -= CollectClicked;
			View.OnInfoClicked -= InfoClicked;
		}
		
		protected override void OnViewLoadFinished()
		{
			base.OnViewLoadFinished();
			TryShowInfo();
			ShowItemsContent().FireAndForget();
		}

		protected override void OnViewUnloadStarted()
		{
			base.OnViewUnloadStarted();
			Complete(_isRewardCollected);
		}

		public override void Show(object intent)
		{
			VipManager.Instance.IsVipCellCollectInProgress = false;
			_isRewardCollected = false;
			
			SetControllerIntent(intent);
			NotifyAppLaunchFloatingStatusChanged(Intent.ActiveBattlePassUserProgress.PassId);
			ShowView(Intent);
		}

		private async Task ShowItemsContent()
		{
			// With update data, the items first show the previous progress so the animations can
			// move to the active progress. A missing previous progress falls back to the active
			// one.
			var data = Intent.UpdateData != null ? Intent.PrevBattlePassUserProgress : Intent.ActiveBattlePassUserProgress;

			data ??= Intent.ActiveBattlePassUserProgress;
			
			try
			{
				if (data.GameNumber > StartScrollOfProgressItemNumber)
				{
					await ScrollToCurrentMetaGame(data);
				}

				// Order matters: the content appears, the bar and items animate, and only then is
				// the view updated to the active progress.
				await View.ShowItemsContent();
				await View.TryToAnimateProgressBarAsync();
				await View.TryToAnimateItemsProgressAsync();
				View.UpdateContent(Intent.ActiveBattlePassUserProgress);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		private async Task ScrollToCurrentMetaGame(VipBattlePassUserProgressData data)
		{
			// Scrolls only for an index inside the progress list and above zero. Example: with 10
			// entries, game number 9 is the last index and scrolls to 11, while game number 4
			// scrolls to 4.
			if (data.GameNumber < data.PassProgress.Count && data.GameNumber > 0)
			{
				int realGameProgressIndex = data.GameNumber;
				if (data.GameNumber == data.PassProgress.Count - 1)
				{
					// Extra two to reach the last prize cell.
					realGameProgressIndex += 2;
				}

				await View.ScrollDownAsync(realGameProgressIndex);
			}
		}

		private void OnTimerEnded()
		{
			Close();
		}

		/// <summary>
		/// Used when the server reports the pass as expired or deleted. The screen closes, the
		/// finished pop-up opens and pass data refreshes in the background.
		/// </summary>
		private void BattlePassFinished()
		{
			Close();
			PopupNavManager.Instance.ShowPopup<VipBattlePassFinishedController>();
			VipManager.Instance.UpdateBattlePassData(true).FireAndForget();
		}

		private async Task ReloadData()
		{
			ScreenInputBlocker.Instance.SetActive(true);
			bool success = await VipManager.Instance.UpdateBattlePassData(true);

			if (success)
			{
				var args = new VipBattlePassControllerIntent
				{
					ActiveBattlePassUserProgress = VipManager.Instance.Progression,
					EndAt = VipManager.Instance.ActiveVipBattlePassData.EndDate,	
				};
				
				// When every cell and the grand prize are revealed, the screen closes instead of
				// redrawing.
				if (args.ActiveBattlePassUserProgress.AllCollected)
				{
					ScreenInputBlocker.Instance.SetActive(false);
					Close();
					return;
				}

				SetControllerIntent(args);
				View.SetIntent(args);
				View.Initialize();

				VipManager.Instance.IsVipCellCollectInProgress = false;
			}
			else
			{
				CloseAsync().FireAndForget();
			}

			ScreenInputBlocker.Instance.SetActive(false);
		}
		
		private void TryShowInfo()
		{
			// The info panel opens by itself only on the first visit. The stored flag suppresses
			// it afterwards, though the info button still opens it.
			if (Preferences.Instance.VipBattlePassInfoShown == false)
			{
				View.ShowVipBattlePassInfo();
				Preferences.Instance.VipBattlePassInfoShown = true;
			}
		}
		
		private async void OnCloseClicked()
		{
			await CloseAsync();
		}
		
		private async void OnActionClicked()
		{
			MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
			// After a successful activation, the unlock animation runs with the intent's token
			// before the data reload redraws the screen.
			var success = await VipManager.Instance.TryToStartVipBattlePassActivationFlowAsync();
			if (success)
			{
				await View.ShowUnlockAnimation(Intent.Ct);
				await ReloadData();
			}
		}

		private async void CollectClicked(VipBattlePassItemType type, int? metagameNumber)
		{
			ScreenInputBlocker.Instance.SetActive(true);
			try
			{
				// A null game number means the grand prize, sent as VipSafe. Other item types
				// throw into the catch, which releases input, clears the flag and closes.
				var prizeType = metagameNumber is null 
					? BattlePassRewardType.VipSafe 
					: type switch
					{
						VipBattlePassItemType.Free => BattlePassRewardType.Free,
						VipBattlePassItemType.Vip => BattlePassRewardType.Vip,
						_ => throw new ArgumentOutOfRangeException("Unsupported $" + nameof(VipBattlePassItemType))
					};

				var result = await VipManager.Instance.CollectVipBattlePass(prizeType, metagameNumber);

				if (result.InternalError is not null)
				{
					ScreenInputBlocker.Instance.SetActive(false);

					// An expired or deleted pass goes to the finished flow. Other errors go to the
					// shared handler, whose close action refreshes pass data and closes this
					// screen.
					if (result.InternalError.Value.ErrorCode == VipManager.BattlePassExpiredOrDeleted)
					{
						BattlePassFinished();
						return;
					}
					
					ErrorHandler.HandleError(result.InternalError.Value, null, closeAction: () =>
					{
						VipManager.Instance.UpdateBattlePassData(true).FireAndForget();
						Close();
					}, sourceForEvents: nameof(VipBattlePassController));

					return;
				}

				// Tracked before the reload, so the reward is read from the progress as it was
				// before collection.
				TrackCollectBattlePassPrize(prizeType, metagameNumber);

				if (prizeType == BattlePassRewardType.VipSafe)
				{
					// For the grand prize, the wallet and progression refresh runs from the prize
					// pop-up when it closes. Other prizes refresh here directly.
					await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<VipBattlePassPrizeCollectPopupController, bool>(new VipBattlePassPrizeCollectPopupControllerIntent()
					{
						OnRewardDisplayed = async () =>
						{
							await UserWalletManager.Instance.UpdateUserWalletAndProgression(true, nameof(VipBattlePassController)); 
						},
					
					});
				}
				else
				{
					await UserWalletManager.Instance.UpdateUserWalletAndProgression(true, nameof(VipBattlePassController));
				}
				
				_isRewardCollected = true;
				await ReloadData();

				VipManager.Instance.IsVipCellCollectInProgress = false;
				
				ScreenInputBlocker.Instance.SetActive(false);
			}
			catch (Exception e)
			{
				ScreenInputBlocker.Instance.SetActive(false);
				VipManager.Instance.IsVipCellCollectInProgress = false;
				Debug.LogError(e);
				await CloseAsync();
			}
		}

		private void TrackCollectBattlePassPrize(BattlePassRewardType prizeType, int? metagameNumber)
		{
			var rewardTypeName = prizeType switch
			{
				BattlePassRewardType.Free => "free_pass",
				BattlePassRewardType.Vip => "vip_pass",
				_ => string.Empty,
			};

			// The game number is used directly as an index into the progress list.
			var reward = metagameNumber is not null
				? prizeType == BattlePassRewardType.Free
					? Intent.ActiveBattlePassUserProgress.PassProgress[metagameNumber.Value].FreeReward.Reward 
					: Intent.ActiveBattlePassUserProgress.PassProgress[metagameNumber.Value].VipReward.Reward
				: Intent.ActiveBattlePassUserProgress.GrandPrize.Reward;

			decimal cashAmount = 0;
			decimal virtualCurrencyAmount = 0;
			decimal experience = 0;

			// Only one amount is filled, chosen by reward type; any other type leaves all three at
			// zero. Example: a bonus cash reward of 5 logs 5, 0 and 0.
			switch (reward.Type)
			{
				case RewardType.BonusCash:
					cashAmount = reward.Amount;
					break;
				case RewardType.VirtualCurrency:
					virtualCurrencyAmount = reward.Amount;
					break;
				case RewardType.Xp:
					experience = reward.Amount;
					break;
			}

			// Cell prizes log a collected event, while the grand prize logs a completed event
			// tagged safe.
			if (metagameNumber is not null)
			{
				Analytics.Instance.LogEvent("collected", "vip_battle_pass_prize", "vip_battle_pass", rewardTypeName, null,  "credit", null, null, $"{cashAmount}", $"{virtualCurrencyAmount}", $"{experience}");
			}
			else
			{
				Analytics.Instance.LogEvent("completed", "vip_battle_pass", "vip_battle_pass", rewardTypeName, "safe",  "credit", null, null, $"{cashAmount}", $"{virtualCurrencyAmount}", $"{experience}");
			}
		}

		private void InfoClicked()
		{
			HapticManager.Instance.Haptic(Lofelt.NiceVibrations.HapticPatterns.PresetType.LightImpact);
			MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
			View.ShowVipBattlePassInfo();
		}
		
		public void NotifyAppLaunchFloatingStatusChanged(string id)
		{
			AppLaunchPopupOrderingManager.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
		}
	}
}
