/*
 * Runs the invite-friends popup. Show stores the intent, logs a view event and builds the bonus
 * label, info line and flags it hands to the view. The four view button events are added in
 * SubscribeToEvents and removed in UnsubscribeFromEvents. Invite builds link data from the current
 * environment's referral settings and the user id, awaits a generated link and opens the native
 * share sheet only when generation succeeds. Closing awaits CloseAsync before completing with
 * true, and a closed event is logged once the view has unloaded.
 */
using System;
using IxbeLor.Configuration;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.AppsFlyer;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.InviteFriends.Views;
using IxbeLor.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.InviteFriends.Controllers
{
	public class InviteFriendsPopupController : NavViewControllerWithResult<InviteFriendsPopupView,
		InviteFriendsPopupControllerIntent, InviteFriendsPopupViewIntent,
		bool>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			View.ClosedClicked += OnClosedClicked;
			View.CopyCodeClicked += OnCopyCodeClicked;
			View.InviteClicked += OnInviteClicked;
			View.InfoClicked += OnInfoClicked;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();

			View.ClosedClicked -= OnClosedClicked;
			View.CopyCodeClicked -= OnCopyCodeClicked;
			View.InviteClicked -= OnInviteClicked;
			View.InfoClicked -= OnInfoClicked;
		}

		/// <summary>
		/// The closed event is logged after the base unload runs and carries the same reward amount
		/// and invite code fields as the viewed event.
		/// </summary>
		protected override void OnViewUnloadFinished()
		{
			base.OnViewUnloadFinished();
			Analytics.Instance.LogEvent(AnalyticsEvents.EventNames.Closed, AnalyticsEvents.Screens.InviteFriends,
				Intent.SourceForEvents, AnalyticsEvents.Elements.InviteFriends,
				value2: $"{Intent.InviteFriendsData.RewardAmount}",
				misc: $"{Analytics.ToKvpFormat(AnalyticsEvents.ExtraParamNames.InviteCode, Intent.InviteFriendsData.PromoCode)}");
		}

		private void OnInfoClicked()
		{
			AudioPlaybackManager.Instance.PlayClickToOpenPopup();
			// The info popup gets the same InviteFriendsData as this popup, so both show the same
			// reward and code.
			PopupNavManager.Instance.ShowPopup<InviteFriendsInfoPopupController>(
				new InviteFriendsInfoPopupControllerIntent
				{
					InviteFriendsData = Intent.InviteFriendsData
				});
		}

		/// <summary>
		/// The click is logged before link generation starts, so it is recorded even if generation
		/// later fails or throws.
		/// </summary>
		private async void OnInviteClicked()
		{
			Analytics.Instance.LogEvent(AnalyticsEvents.EventNames.Clicked, AnalyticsEvents.Elements.Invite, AnalyticsEvents.Screens.InviteFriends,
				AnalyticsEvents.Elements.InviteFriends,
				value2: $"{Intent.InviteFriendsData.RewardAmount}",
				misc: $"{Analytics.ToKvpFormat(AnalyticsEvents.ExtraParamNames.InviteCode, Intent.InviteFriendsData.PromoCode)}");
			
			try
			{
				var linkData = GetInviteLinkData();
				(bool success, string inviteLink) inviteLink = await BELTAREL.AppsFlyer.GenerateInviteLink(linkData);
				Debug.LogError($"IFD : {inviteLink.inviteLink}");

				var sdkConfiguration = GameServiceManager.Instance.SDKConfiguration;

				// When generation reports failure, nothing is shared and the user sees no message.
				if (inviteLink.success)
				{
					// The literal dollar sign sits before the reward, so a RewardAmount of 5 reads
					// "Here’s $5 for FREE".
					new NativeShare().SetText($"Play {sdkConfiguration.GetProductName(sdkConfiguration.CurrentEnvironment)} with me and win real money." +
					                          $" Here’s ${Intent.InviteFriendsData.RewardAmount} for FREE " +
					                          $"just register and get started! {inviteLink.inviteLink}").Share();
				}
			}
			catch (Exception e)
			{
				Debug.LogError($"Invite link generation exception : {e.Message}");
				// Because the method is async void, no caller awaits it, and the rethrown
				// exception goes to the synchronization context.
				throw;
			}
		}

		private void OnCopyCodeClicked()
		{
			// Copies the raw promo code to the system clipboard, with no link attached.
			GUIUtility.systemCopyBuffer = Intent.InviteFriendsData.PromoCode;
		}

		private void OnClosedClicked()
		{
			ClosePopupAsync();
		}

		/// <summary>
		/// Campaign and channel both come from the AppsFlyer referral data for the current
		/// environment. The user id is taken from UserManager, and the last argument is null.
		/// </summary>
		protected virtual AppsFlyerInviteLinkData GetInviteLinkData()
		{
			var configuration = GameServiceManager.Instance.SDKConfiguration;
			var campaign = configuration.ThirdPartyConfiguration
				.GetAppsFlyerData(configuration.CurrentEnvironment).ReferralData.Campaign;
			var channel = configuration.ThirdPartyConfiguration
				.GetAppsFlyerData(configuration.CurrentEnvironment).ReferralData.Channel;
			var linkData = new AppsFlyerInviteLinkData(
				Intent.InviteFriendsData.PromoCode,
				LazySingleton<UserManager>.Instance.UserData.UserId,
				campaign,
				channel,
				null);
			return linkData;
		}

		public override void Show(object intent)
		{
			// The intent must be set first because every later line reads Intent.
			SetControllerIntent(intent);
			Analytics.Instance.LogEvent(AnalyticsEvents.EventNames.Viewed, AnalyticsEvents.Screens.InviteFriends,
				Intent.SourceForEvents, AnalyticsEvents.Elements.InviteFriends,
				value2: $"{Intent.InviteFriendsData.RewardAmount}",
				misc: $"{Analytics.ToKvpFormat(AnalyticsEvents.ExtraParamNames.InviteCode, Intent.InviteFriendsData.PromoCode)}");
			var rewardAmount = Intent.InviteFriendsData.RewardAmount;
			var rewardType = Intent.InviteFriendsData.RewardType;
			var rewardedInvitesLeft = Intent.InviteFriendsData.RewardedInvitesLeft;
			var inviteCode = Intent.InviteFriendsData.PromoCode;

			// Both conditions must hold. For example, a reward of 5 with 0 invites left gives
			// false, which also hides the info button.
			var isAvailableBonus =
				rewardAmount > decimal.Zero && Intent.InviteFriendsData.RewardedInvitesLeft > 0;

			// Passes true for every reward type except Cash and BonusCash. The added space
			// separates the amount from the suffix, and any other type keeps the trailing space
			// with no suffix.
			var bonusCurrencyText = rewardType.GetHumanizedBalanceAmountText(rewardAmount,
				rewardType != RewardType.BonusCash && rewardType != RewardType.Cash) + " ";

			if (rewardType == RewardType.Cash)
			{
				bonusCurrencyText += "Cash";
			}
			else if (rewardType == RewardType.VirtualCurrency)
			{
				bonusCurrencyText += "Tokens";
			}
			else if (rewardType == RewardType.BonusCash)
			{
				bonusCurrencyText += "Bonus Cash";
			}
			else if (rewardType == RewardType.Xp)
			{
				bonusCurrencyText += "XP";
			}

			// A count of 1 gives "*Up to 1 invite per player", while 3 gives "*Up to 3 invites per
			// player".
			var infoDescriptionText = "*Up to " + rewardedInvitesLeft +
			                          (rewardedInvitesLeft == 1 ? " invite" : " invites") + " per player";

			ShowView(new InviteFriendsPopupViewIntent
			{
				BonusText = bonusCurrencyText.ToUpper(),
				InfoDescriptionText = infoDescriptionText,
				InviteCodeText = inviteCode,
				IsAvailableBonus = isAvailableBonus,
				IsInfoButtonActive = isAvailableBonus
			});
		}

		private async void ClosePopupAsync()
		{
			await CloseAsync();
			// Complete(true) runs only after the close has finished, so the caller gets its result
			// once the popup is gone.
			Complete(true);
		}
	}
}
