/*
 * Drives the challenge popup. Show turns the intent's challenge data into title pieces, a progress
 * fraction and text, and reward totals, logs a view event, tells the app-launch popup ordering
 * manager about the popup and hands a view intent to the view. The view's play and close events,
 * plus the timer-end action, route back into this controller. Play either starts the challenge's
 * tournament or, for a completed challenge, claims its reward and refreshes the wallet. Reward
 * totals are kept in fields because the close, click and collect analytics events reuse what Show
 * computed.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.Challenges.Communication;
using IxbeLor.RemoteSettings;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Challenges.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxbeLor.Challenges.Controllers
{
	/// <summary>
	/// The bool result is set through Complete: false only when an in-progress challenge's
	/// tournament is started, and true on close, on collect and when play throws.
	/// </summary>
	public class ChallengePopupController : NavViewControllerWithResult<ChallengePopupView, ChallengeControllerIntent, ChallengePopupViewIntent, bool>, IAppLaunchFloatingStatusUpdateTrigger
	{
		/// <summary>
		/// default(decimal) is 0; this is the start value for the three reward totals, which Show
		/// resets before summing.
		/// </summary>
		private static decimal defaultAmountValue = default(decimal);
		private static string defaultTextValue = "";

		private bool _isPlayButtonClicked;
		/// <summary>
		/// Lower bound for a nonzero progress value sent to the view; see the clamp in Show.
		/// </summary>
		private decimal _minAllowedProgressValue = 0.06m;
		/// <summary>
		/// Filled by Show and read later by OnViewUnloadFinished and the play and collect
		/// analytics, so they reflect the last challenge shown.
		/// </summary>
		private decimal _bonusCashAmount = defaultAmountValue;
		private decimal _tokensAmount = defaultAmountValue;
		private decimal _xpAmount = defaultAmountValue;
		/// <summary>
		/// These readonly fields keep their empty initial value, because Show builds its title
		/// pieces in locals. The mission text logged on close, play and collect therefore holds
		/// only separators and the challenge name.
		/// </summary>
		private readonly string _challengeTitlePreAmountText = defaultTextValue;
		private readonly string _challengeTitleAmountText = defaultTextValue;
		private readonly string _challengeTitlePostAmountText = defaultTextValue;
		private string _progressText = defaultTextValue;

		public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.Challenges;
		
		
		/// <summary>
		/// Paired with UnsubscribeFromEvents; any view event added here needs the matching removal
		/// there.
		/// </summary>
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			View.OnCloseClick += OnCloseClick;
			View.OnPlayClick += OnPlayClick;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();

			View.OnCloseClick -= OnCloseClick;
			View.OnPlayClick -= OnPlayClick;
		}

		/// <summary>
		/// Logs the Closed event after the view has unloaded, using the totals stored by Show.
		/// Counts fall back to 1 total and 0 completed when the metagame objects are null.
		/// </summary>
		protected override void OnViewUnloadFinished()
		{
			base.OnViewUnloadFinished();
			
			Analytics analytics = MonoSingleton<Analytics>.Instance;

			analytics.LogEvent(AnalyticsEventName.Closed,AnalyticsParameterName.Challenge,AnalyticsParameterValue.Home,AnalyticsParameterValue.Challenge,
			                   null,null,null,null,_bonusCashAmount.ToString(),_tokensAmount.ToString(),_xpAmount.ToString(),
			                   misc: new StringBuilder("")
				                                         .Append(Analytics.ToKvpFormat(AnalyticsParameterName.TotalChallengeCount, Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1))
				                                         .Append(Analytics.ToKvpFormat(AnalyticsParameterName.CompletedChallengeCount, Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0))
				                                         .Append(Analytics.ToKvpFormat(AnalyticsParameterName.ChallengeMission, _challengeTitlePreAmountText + " " + _challengeTitleAmountText + " " + _challengeTitlePostAmountText + " " + Intent.ChallengeData.Name))
				                                         .Append(Analytics.ToKvpFormat(AnalyticsParameterName.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
				                                         .ToString());
		}

		public override void Show(object intent)
		{
			// Intent is read throughout the rest of Show, so it is set before anything else.
			SetControllerIntent(intent);

			var progressCountdownText = defaultTextValue;
			var titlePreText = defaultTextValue;
			var titleCounterText = defaultTextValue;
			var titlePostText = defaultTextValue;
			var progress = 0m;

			// Only these five types fill the locals; any other type leaves the title pieces and
			// progress text empty and progress at 0.
			switch (Intent.ChallengeData.Type)
			{
				case ChallengeType.WinXCash:
					titlePreText = "Win";
					titleCounterText = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.ChallengeData.Metagame?.Amount ?? 0);
					titlePostText = "in";
					var currentAmount = Intent.ChallengeData.UserProgressMetagame?.Amount ?? 0;
					var totalAmount = Intent.ChallengeData.Metagame?.Amount ?? 0;
					// Both amounts are humanized cash text with the dollar sign stripped, joined
					// as current/total.
					progressCountdownText =
						$"{CurrencyType.Cash.GetHumanizedBalanceAmountText(currentAmount).Replace("$", "")}" +
						$"/{CurrencyType.Cash.GetHumanizedBalanceAmountText(totalAmount).Replace("$", "")}";
					// When current is 0 the divisor becomes 1, so progress is 0 without dividing
					// by total. Otherwise progress is current/total, e.g. 5 of 20 gives 0.25.
					progress = currentAmount / (currentAmount != 0 ? totalAmount : 1);
					break;

				case ChallengeType.Win1PlaceXTimes:
					titlePreText = "Win";
					// Ordinal text for 1 from DisplayWithSuffix, uppercased.
					titleCounterText = 1.DisplayWithSuffix().ToUpper();
					titlePostText = $"{Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault()}x in";
					// Counts are cast to int for display as completed/total; a null count shows as
					// 0.
					progressCountdownText =
						$"{decimal.ToInt32(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0)}/" +
						$"{decimal.ToInt32(Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0)}";
					// A null total counts as 1; e.g. 3 completed of 10 gives 0.3.
					progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) / (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
					break;

				case ChallengeType.WinTop3XTimes:
					titlePreText = "Win";
					titleCounterText = "TOP " + 3.ToString();
					titlePostText = $"{Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault()}x in";
					progressCountdownText =
						$"{decimal.ToInt32(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0)}/" +
						$"{decimal.ToInt32(Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0)}";
					progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) / (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
					break;

				case ChallengeType.WinXScoreXTimes:
					titlePreText = "Score";
					titleCounterText = $"{decimal.ToInt32(Intent.ChallengeData.Metagame.Amount ?? 0)}";
					titlePostText = $"{Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault()}x in";
					progressCountdownText =
						$"{decimal.ToInt32(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0)}/" +
						$"{decimal.ToInt32(Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0)}";
					progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) / (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
					break;

				case ChallengeType.SolveGameXTimes:
					titlePreText = "Get";
					titleCounterText = "FULL HOUSE";
					titlePostText = $"{Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault()}x in";
					progressCountdownText =
						$"{decimal.ToInt32(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0)}/" +
						$"{decimal.ToInt32(Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0)}";
					progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) / (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
					break;
			}
			
			// A nonzero progress below 0.06 is raised to 0.06, e.g. 1 of 20 (0.05) shows as 0.06.
			// Exactly 0 stays 0 and larger values are unchanged.
			if (progress < _minAllowedProgressValue && progress > 0)
			{
				progress = _minAllowedProgressValue;
			}

			// Reset before summing so a repeated Show does not add onto the previous challenge's
			// totals.
			_bonusCashAmount = defaultAmountValue;
			_tokensAmount = defaultAmountValue;
			_xpAmount = defaultAmountValue;
			foreach (Challenges.Communication.GetChallengesResponse.Reward reward in Intent.ChallengeData.Rewards)
			{
				// Rewards of the same type add up, e.g. BonusCash rewards of 5 and 10 give 15;
				// other reward types are not counted.
				switch (reward.Type)
				{
					case RewardType.VirtualCurrency:
						_tokensAmount += reward.Amount;
						break;
					case RewardType.BonusCash:
						_bonusCashAmount += reward.Amount;
						break;
					case RewardType.Xp:
						_xpAmount += reward.Amount;
						break;
				}
			}
			
			// Unlike the other events, the mission text here uses the locals just built, so it
			// includes the title pieces.
			Analytics analytics = MonoSingleton<Analytics>.Instance;
			
			analytics.LogEvent(AnalyticsEventName.Viewed,AnalyticsParameterName.Challenge,AnalyticsParameterValue.Home,AnalyticsParameterValue.Challenge,
			                   null,null,null,null,_bonusCashAmount.ToString(),_tokensAmount.ToString(),_xpAmount.ToString(),
			                   misc: new StringBuilder("")
				                   .Append(Analytics.ToKvpFormat(AnalyticsParameterName.TotalChallengeCount, Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1))
				                   .Append(Analytics.ToKvpFormat(AnalyticsParameterName.CompletedChallengeCount, Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0))
				                   .Append(Analytics.ToKvpFormat(AnalyticsParameterName.ChallengeMission, titlePreText + " " + titleCounterText + " " + titlePostText + " " + Intent.ChallengeData.Name))
				                   .Append(Analytics.ToKvpFormat(AnalyticsParameterName.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
				                   .ToString());

			// Reports the popup type and challenge id to the ordering manager before the view is
			// shown.
			NotifyAppLaunchFloatingStatusChanged(Intent.ChallengeData.ChallengeId);
			
			// Progress is narrowed to float for the view. When the challenge timer ends,
			// TimerEndedAction runs the same close path as the close button.
			ShowView(new ChallengePopupViewIntent
			{
				BonusCashAmount = _bonusCashAmount,
				ChallengeTitleAmountText = titleCounterText,
				ChallengeTitlePostAmountText = titlePostText,
				ChallengeTitlePreAmountText = titlePreText,
				Name = Intent.ChallengeData.Name,
				PopupBackground = Intent.ChallengeData.PopupSprite,
				Progress = (float)progress,
				ProgressText = progressCountdownText,
				TokensAmount = _tokensAmount,
				XpAmount = _xpAmount,
				UserProgressStatus = Intent.ChallengeData.UserProgressStatus,
				ChestIconSprite = Intent.ChallengeData.ChestIconSprite,
				TimerEndDate = Intent.ChallengeData.EndDate,
				TimerEndedAction = OnCloseClick
			});
		}

		/// <summary>
		/// Debounces play: a click while the flag is set is ignored. OnPlayButtonClicked is async
		/// void and not awaited, so the flag clears 1.5 seconds after the click whether or not that
		/// work has finished.
		/// </summary>
		private async void OnPlayClick()
		{
			try
			{
				if (!_isPlayButtonClicked)
				{
					_isPlayButtonClicked = true;
					OnPlayButtonClicked();
					await Task.Delay(1500);
					_isPlayButtonClicked = false;
				}			}
			catch (Exception e)
			{
				Debug.LogError("Exception on click play button on challenge popup : " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// A challenge without a tournament id is just closed. Statuses other than InProgress and
		/// Completed do nothing beyond the click event.
		/// </summary>
		private async void OnPlayButtonClicked()
		{
			try
			{
				if (!Intent.ChallengeData.TournamentId.IsNullOrEmpty())
				{
					MonoSingleton<Analytics>.Instance.LogEvent(AnalyticsEventName.Clicked, AnalyticsParameterName.PlayNow, AnalyticsParameterValue.Home, AnalyticsParameterValue.Challenge,
					                                           null,null,Intent.ChallengeData.TournamentId,null,_bonusCashAmount.ToString(),_tokensAmount.ToString(),_xpAmount.ToString(), misc: 
					                                           new StringBuilder("")
						                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.TotalChallengeCount, Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1))
						                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.CompletedChallengeCount, Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0))
						                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.ChallengeMission, _challengeTitlePreAmountText + " " + _challengeTitleAmountText + " " + _challengeTitlePostAmountText + " " + Intent.ChallengeData.Name))
						                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
						                                           .ToString());

					if (Intent.ChallengeData.UserProgressStatus == ChallengeStatus.InProgress)
					{
						// The popup closes with a false result before the OnPlay callback and the
						// manager start the tournament.
						await CloseChallengePopup(false);
						Intent.OnPlay?.Invoke(Intent.ChallengeData.TournamentId);
						LazySingleton<ChallengesManager>.Instance.TournamentPlay(Intent.ChallengeData.TournamentId);
					}
					else if (Intent.ChallengeData.UserProgressStatus == ChallengeStatus.Completed)
					{
						ServerResponseMessage<BaseResponse> collectResult = await LazySingleton<ChallengesManager>.Instance.ClaimChallengesReward(Intent.ChallengeData.ChallengeId);
						if (collectResult.InternalError.HasValue)
						{
							// On an internal error the handler gets OnPlayClick as its follow-up
							// action, and the popup stays open with no result set.
							ErrorHandler.HandleError(collectResult.InternalError.Value, OnPlayClick);
							return;
						}

						MonoSingleton<Analytics>.Instance.LogEvent(AnalyticsEventName.CompletedChallengeMetagame);
						// Here CloseAsync runs before OnClose is invoked, the reverse of
						// CloseChallengePopup.
						await CloseAsync();

						MonoSingleton<Analytics>.Instance.LogEvent(AnalyticsEventName.Collected,AnalyticsParameterName.Challenge,AnalyticsParameterValue.Home,AnalyticsParameterValue.Challenge,
						                                           null,AnalyticsParameterValue.Credit,null,null,_bonusCashAmount.ToString(),_tokensAmount.ToString(),_xpAmount.ToString(), misc: 
						                                           new StringBuilder("")
							                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.TotalChallengeCount, Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1))
							                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.CompletedChallengeCount, Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0))
							                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.ChallengeMission, _challengeTitlePreAmountText + " " + _challengeTitleAmountText + " " + _challengeTitlePostAmountText + " " + Intent.ChallengeData.Name))
							                                           .Append(Analytics.ToKvpFormat(AnalyticsParameterName.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
							                                           .ToString());
						
						// XP rewards also refresh progression and check its rewards; otherwise
						// only the wallet is refreshed.
						if (Intent.ChallengeData.Rewards.Any(x => x.Type == RewardType.Xp))
						{
							await LazySingleton<UserWalletManager>.Instance.UpdateUserWalletAndProgression(true, "pop_up");
							await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(false);
						}
						else
						{
							await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "pop_up");
						}

						Intent.OnClose?.Invoke();
						Complete(true);
						// The claim is reported to the manager only after OnClose has run and the
						// result is set.
						LazySingleton<ChallengesManager>.Instance.ChallengeClaimed(Intent.ChallengeData.TournamentId, Intent.ChallengeData.ChallengeId);
					}
				}
				else
				{
					OnCloseClick();
				}
			}
			catch (Exception e)
			{
				// Sets a true result even on failure, then logs and rethrows. Since this method is
				// async void, the rethrow goes to the synchronization context, not back to
				// OnPlayClick.
				Complete(true);
				Debug.LogError("Exception on challenge collect : " + e.Message);
				throw;
			}
		}

		private async void OnCloseClick()
		{
			try
			{
				// Completes with true. This path is shared by the close button, the timer end and
				// play on a challenge without a tournament id.
				await CloseChallengePopup(true);
			}
			catch (Exception e)
			{
				Debug.LogError("Exception on close challenge popup : " + e.Message);
				throw;
			}
		}

		private async Task CloseChallengePopup(bool isContinueSequence)
		{
			// OnClose fires before the view closes; the result is set only after CloseAsync
			// completes.
			Intent.OnClose?.Invoke(); 
			await CloseAsync();
			Complete(isContinueSequence);
		}
		
		/// <summary>
		/// Show calls this with the challenge id, and it passes TypeToNotify alongside that id.
		/// </summary>
		public void NotifyAppLaunchFloatingStatusChanged(string id)
		{
			LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
		}
	}
}
