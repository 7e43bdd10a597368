/*
 * Drives the gifts tab of the home screen. On each load it asks the daily-bonus, ad-bonus and
 * invite-friends managers for their status in parallel and pushes the results into the view. It
 * also turns view clicks into reward claims, popups and analytics events. The watch-ad path spans
 * several methods: a click shows a rewarded ad under a fixed placement, and the SDK callbacks for
 * that placement claim the ad bonus through the same server call used when no ad is ready. A flag
 * shared by the click handler and the callbacks stops a second ad from starting while one is in
 * flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.DailyBonus.Communication;
using IxbeLor.DailyBonus.Managers;
using IxbeLor.FollowUs.Controllers;
using IxbeLor.InviteFriends.Communication;
using IxbeLor.InviteFriends.Controllers;
using IxbeLor.InviteFriends.Data;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Gifts.View;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.HomeScreen.Gifts.Controllers
{
    /// <summary>
    /// Uses EmptyTabIntent, whose IsEqual always returns false, so the base class treats every
    /// normal update as new content and re-initializes or re-shows the view each time.
    /// </summary>
    public class GiftsTabController : HomeScreenTabViewController<GiftsTabView, EmptyTabIntent>
    {
        /// <summary>
        /// Placement tag passed to ShowRewardedAd; the display-failed and reward callbacks compare
        /// against it so they act only on ads started from this tab.
        /// </summary>
        private const string BonusAdPlacement = "BonusAdPlacement";
        
        /// <summary>
        /// Set when a watch-ad click starts the flow and cleared on reward, display failure, load
        /// failure, an unready ad or a tab reload; while true, further clicks are ignored.
        /// </summary>
        private bool _isWatchAdFlowStarted = false;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.WatchAdClicked += OnWatchAdClicked;
            View.CollectDailyBonusClicked += GetDailyBonus;
            View.InviteFriendsClicked += OnInviteFriendsClicked;
            View.PromoCodeClicked += OnPromoCodeClicked;
            View.FanPageClicked += OnFanPageClicked;
            
            // The ad callbacks are global SDK events, so they are attached together with the view
            // events and must be removed in UnsubscribeFromEvents; the base call also hooks login
            // updates.
            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent += OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.Rewarded.OnAdReceivedRewardEvent += RewardedOnOnAdReceivedRewardEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent += OnRewardedAdLoadFailedEvent;
        }

        /// <summary>
        /// Must remove exactly the handlers added in SubscribeToEvents, because the base class
        /// calls SubscribeToEvents again when a hidden tab becomes visible, and a handler left
        /// attached would then be attached twice.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.WatchAdClicked -= OnWatchAdClicked;
            View.CollectDailyBonusClicked -= GetDailyBonus;
            View.InviteFriendsClicked -= OnInviteFriendsClicked;
            View.PromoCodeClicked -= OnPromoCodeClicked;
            View.FanPageClicked -= OnFanPageClicked;

            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent -= OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.Rewarded.OnAdReceivedRewardEvent -= RewardedOnOnAdReceivedRewardEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent -= OnRewardedAdLoadFailedEvent;
        }

        protected override async Task<EmptyTabIntent> LoadTabContent(bool isStartupFlow)
        {
            // Clearing the flag on every load means a reload always lets the watch-ad click start
            // a flow again.
            _isWatchAdFlowStarted = false;
            // The three status requests run concurrently; if one throws a LoadTabException,
            // awaiting Task.WhenAll rethrows it and the base class shows the error with a retry.
            await Task.WhenAll(UpdateDailyBonusStatus(), 
                UpdateDailyAdBonusStatus(),
                UpdateInviteFriendsUserStatus(isStartupFlow));
            return new EmptyTabIntent();
        }
        
        private void OnRewardedAdFailedToDisplayEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo, MaxSdkBase.AdInfo adInfo)
        {
            // The bonus is still claimed when the ad cannot be displayed, but with isUserWatchedAd
            // false, so no "collected" analytics event is sent.
            if (adInfo.Placement == BonusAdPlacement)
            {
                _isWatchAdFlowStarted = false;
                GetAdBonus(false);
            }
        }
        
        private void RewardedOnOnAdReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward, MaxSdkBase.AdInfo adInfo)
        {
            // Fires when the ad grants its reward. It logs completion, frees the flow for another
            // click and claims the bonus as watched.
            if (adInfo.Placement == BonusAdPlacement)
            {
                Analytics.Instance.LogEvent(
                    "completed",
                    "watch_ad",
                    "gift");
                
                _isWatchAdFlowStarted = false;
                GetAdBonus(true);
            }
        }

        /// <summary>
        /// This callback receives no AdInfo, so it clears the flag and logs the unfilled event for
        /// any rewarded ad unit, with no placement check.
        /// </summary>
        private void OnRewardedAdLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo)
        {
            _isWatchAdFlowStarted = false;
            
            Analytics.Instance.LogEvent(
                "not_filled",
                "ad",
                "gift");
        }

        /// <summary>
        /// Throws LoadTabException when the manager reports an internal error or the response has
        /// no data, so during a tab load the base class's error-and-retry handling applies. The
        /// view gets NextIn together with ReinitDailyBonusOnTimerEnd as a callback.
        /// </summary>
        private async Task UpdateDailyBonusStatus()
        {
            ServerResponseMessage<DailyBonusStatusResponse> dailyBonusStatusMessage = await DailyBonusManager.Instance.GetDailyBonusStatus();
            if (dailyBonusStatusMessage.InternalError.HasValue)
            {
                throw new LoadTabException(dailyBonusStatusMessage.InternalError.Value, "gift");
            }
            if (dailyBonusStatusMessage.Response.Data == null)
            {
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(-1), "gift");
            }

            View.SetDataForDailyBonus(GetBonusText(dailyBonusStatusMessage.Response.Data.Bonuses), 
                dailyBonusStatusMessage.Response.Data.IsAvailable, 
                dailyBonusStatusMessage.Response.Data.NextIn, 
                ReinitDailyBonusOnTimerEnd);
        }

        /// <summary>
        /// Reloads only the daily bonus section behind the loading HUD. The HUD is hidden on both
        /// paths before any exception is logged and rethrown.
        /// </summary>
        private async void ReinitDailyBonusOnTimerEnd()
        {
            try
            {
                LoadingHUDManager.Instance.Show();
                await UpdateDailyBonusStatus();
                LoadingHUDManager.Instance.Hide();
            }
            catch (Exception e)
            {
                LoadingHUDManager.Instance.Hide();
                Debug.LogError(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Same checks as UpdateDailyBonusStatus, but for the ad bonus; the view gets only the text
        /// and availability, with no timer or callback.
        /// </summary>
        private async Task UpdateDailyAdBonusStatus()
        {
            ServerResponseMessage<DailyBonusStatusResponse> dailyBonusStatusMessage = await DailyBonusManager.Instance.GetDailyAdStatus();
            if (dailyBonusStatusMessage.InternalError.HasValue)
            {
                throw new LoadTabException(dailyBonusStatusMessage.InternalError.Value, "gift");
            }
            if (dailyBonusStatusMessage.Response.Data == null)
            {
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(-1), "gift");
            }

            View.SetDataForAdBonus(GetBonusText(dailyBonusStatusMessage.Response.Data.Bonuses), 
                dailyBonusStatusMessage.Response.Data.IsAvailable);
        }

        /// <summary>
        /// isStartupFlow is forwarded unchanged to the manager. The reward text uses a 60-unit icon
        /// size, and the invite entry is available only while RewardedInvitesLeft is above zero:
        /// for example, 0 left gives false.
        /// </summary>
        private async Task UpdateInviteFriendsUserStatus(bool isStartupFlow = false)
        {
            ServerResponseMessage<InviteFriendsResponse> inviteFriendsResponseMessage = await InviteFriendsManager.Instance.UpdateInviteFriendsUserStatusAsync(isStartupFlow);
            if (inviteFriendsResponseMessage.InternalError.HasValue)
            {
                throw new LoadTabException(inviteFriendsResponseMessage.InternalError.Value, "gift");
            }

            if (inviteFriendsResponseMessage.Response.Data == null)
            {
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(-1), "gift");
            }
            InviteFriendsData inviteFriendsData = InviteFriendsManager.Instance.GetInviteFriendsData(inviteFriendsResponseMessage.Response.Data);

            float iconSize = 60;
            string bonusText = CurrencyExtensions.GetHumanizedBalanceAmountText(inviteFriendsData.RewardType, inviteFriendsData.RewardAmount, true, iconSize, true);
            
            bool isInviteAvailable = inviteFriendsData.RewardedInvitesLeft > 0;
            View.SetDataForInviteFriends(bonusText, isInviteAvailable);
        }
        
        private void OnWatchAdClicked()
        {
            // Returns at once while a flow is running; otherwise it marks the flow started before
            // the ad is shown, so repeat clicks cannot open a second ad.
            if (_isWatchAdFlowStarted)
                return;

            _isWatchAdFlowStarted = true;
                
            Analytics.Instance.LogEvent(
                "clicked",
                "watch_ad",
                "gift");

            // The ad unit id depends on the current environment in the SDK configuration. When no
            // ad is ready for it, the flag is reset and the bonus is claimed without an ad.
            string adUnitId = GameServiceManager.Instance.SDKConfiguration.ThirdPartyConfiguration.GetApplovinMaxRewardedAdUnitId(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment);
            if (MaxSdkAndroid.IsRewardedAdReady(adUnitId))
            {
                MaxSdkAndroid.ShowRewardedAd(adUnitId, BonusAdPlacement);
            }
            else
            {
                _isWatchAdFlowStarted = false;
                GetAdBonus(false);
            }
        }

        /// <summary>
        /// Claims the ad bonus from the server; isUserWatchedAd only decides whether the
        /// "collected" event is sent with the first non-null bonus amount. The HUD is hidden before
        /// any result is checked, so every path after the await runs without it.
        /// </summary>
        private async void GetAdBonus(bool isUserWatchedAd)
        {
            try
            {
                LoadingHUDManager.Instance.Show();
                ServerResponseMessage<DailyBonusResultResponse> dailyBonusResultResponseMessage = await DailyBonusManager.Instance.PostDailyAd();
                LoadingHUDManager.Instance.Hide();
                
                if (dailyBonusResultResponseMessage.InternalError.HasValue)
                {
                    // The retry runs the whole claim again with the same isUserWatchedAd value.
                    ErrorHandler.HandleError(dailyBonusResultResponseMessage.InternalError.Value, () =>
                    {
                        GetAdBonus(isUserWatchedAd);
                    }, null, "gift");
                    return;
                }

                if (dailyBonusResultResponseMessage.Response.Data != null)
                {
                    if (isUserWatchedAd)
                    {
                        Analytics.Instance.LogEvent(
                            "collected",
                            "watch_ad",
                            "gift",
                            null,
                            null,
                            "credit",
                            null, null, null, 
                            $"{dailyBonusResultResponseMessage.Response.Data.Bonuses.FirstOrDefault(b => b != null)?.Amount}");
                    }
                    
                    // The wallet refresh is not awaited, but the ad status reload after it is. A
                    // LoadTabException from that reload lands in the catch below, which only hides
                    // the HUD and logs.
                    UserWalletManager.Instance.UpdateUserWallet(true, "gift").FireAndForget("no name");

                    await UpdateDailyAdBonusStatus();
                }
                else
                {
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), () =>
                    {
                        GetAdBonus(isUserWatchedAd);
                    }, null, "gift");
                }
            }
            catch (Exception e)
            {
                LoadingHUDManager.Instance.Hide();
                Debug.LogError(e.Message);
            }
        }
        
        /// <summary>
        /// Same shape as GetAdBonus, but for the daily bonus. It claims the bonus and hides the
        /// HUD, then offers a retry of itself through ErrorHandler on an error or missing data. On
        /// success it logs two analytics events, refreshes the wallet without waiting and reloads
        /// the daily bonus status.
        /// </summary>
        private async void GetDailyBonus()
        {
            try
            {
                LoadingHUDManager.Instance.Show();
                
                ServerResponseMessage<DailyBonusResultResponse> dailyBonusResultResponseMessage = await DailyBonusManager.Instance.PostDailyBonus();
                
                LoadingHUDManager.Instance.Hide();

                if (dailyBonusResultResponseMessage.InternalError.HasValue)
                {
                    ErrorHandler.HandleError(dailyBonusResultResponseMessage.InternalError.Value, GetDailyBonus, null, "gift");
                    return;
                }

                if (dailyBonusResultResponseMessage.Response.Data != null)
                {
                    Analytics.Instance.LogEvent(
                        "collected",
                        "bonus",
                        "gift",
                        null,
                        null,
                        "credit",
                        null, null, null, 
                        $"{dailyBonusResultResponseMessage.Response.Data.Bonuses.FirstOrDefault(b => b != null)?.Amount}");

                    Analytics.Instance.LogEvent(
                        "collected_daily_bonus");
                    UserWalletManager.Instance.UpdateUserWallet(true, "gift").FireAndForget("no name");

                    await UpdateDailyBonusStatus();
                }
                else
                {
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), GetDailyBonus, null, "gift");
                }
            }
            catch (Exception exception)
            {
                LoadingHUDManager.Instance.Hide();
                Debug.LogError(exception.Message);
            }
        }

        /// <summary>
        /// Formats only the first non-null bonus with a 60-unit icon and ignores later entries. An
        /// empty or all-null list gives an empty string.
        /// </summary>
        private string GetBonusText(List<Bonus> bonuses)
        {
            float iconSize = 60;
            Bonus bonus = bonuses.FirstOrDefault(b => b != null);

            if (bonus != null)
            {
                return CurrencyExtensions.GetHumanizedBalanceAmountText(bonus.CurrencyType, bonus.Amount, true, iconSize);
            }

            return "";
        }

        /// <summary>
        /// Logs the click with the user's VIP flag in key-value form, then opens the follow-us
        /// popup.
        /// </summary>
        private void OnFanPageClicked()
        {
            AudioPlaybackManager.Instance.PlayClickToOpenPopup();
            Analytics.Instance.LogEvent(
                "clicked",
                "fan_page",
                "gift",
                "fan_page",
                null,
                null,
                null, null, null, null, null,
                new StringBuilder("").Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip)).ToString(), null);

            PopupNavManager.Instance.ShowPopup<FollowUsPopupController>();
        }
        
        private async void OnPromoCodeClicked()
        {
            // The analytics event and click sound below fire even when this fetch fails; only the
            // popups are skipped on null data.
            InviteFriendsData inviteFriendsData = await GetInviteFriendsData(true, OnPromoCodeClicked);

            Analytics.Instance.LogEvent(
                "clicked",
                "promo_code",
                "gift",
                "promo_code");
            
            AudioPlaybackManager.Instance.PlayClickToOpenPopup();
            
            if (inviteFriendsData == null)
                return;

            // With no referrer promo code, the entry popup opens and gets this handler as its
            // OnSignedInUserAlreadyUsedPromoCode callback. With a code, unregistered users start
            // registration with it and registered users see it in a popup.
            if (inviteFriendsData.ReferrerPromoCode.IsNullOrEmpty())
            {
                PopupNavManager.Instance.ShowPopup<EnteringPromoCodeController>(new EnteringPromoCodeControllerIntent
                {
                    OnSignedInUserAlreadyUsedPromoCode = OnPromoCodeClicked
                });
            }
            else
            {
                if (!UserManager.Instance.UserData.IsRegistered)
                {
                    InviteFriendsManager.Instance.StartRegistrationFlow(inviteFriendsData.ReferrerPromoCode, null, "gift");
                }
                else
                {
                    InviteFriendsManager.Instance.ShowPopupWithEnteredPromoCode(inviteFriendsData.ReferrerPromoCode);
                }
            }
        }
        
        private async void OnInviteFriendsClicked()
        {
            // As in OnPromoCodeClicked, the event and sound happen before the null check. The
            // popup receives the fetched data and "gift" as its event source.
            InviteFriendsData inviteFriendsData = await GetInviteFriendsData(true, OnInviteFriendsClicked);

            Analytics.Instance.LogEvent(
                "clicked",
                "invite",
                "gift",
                "invite_friends");
            
            AudioPlaybackManager.Instance.PlayClickToOpenPopup();
            
            if (inviteFriendsData == null)
                return;

            PopupNavManager.Instance.ShowPopup<InviteFriendsPopupController>(new InviteFriendsPopupControllerIntent
            {
                InviteFriendsData = inviteFriendsData,
                SourceForEvents = "gift"
            });
        }

        /// <summary>
        /// Shared by the two click handlers. It passes isLoadedFromCache in the same argument where
        /// LoadTabContent passes isStartupFlow. It returns null after an error (offering
        /// retryAction through ErrorHandler) or on missing data, and hides the HUD before handling
        /// the error.
        /// </summary>
        private async Task<InviteFriendsData> GetInviteFriendsData(bool isLoadedFromCache, Action retryAction)
        {
            LoadingHUDManager.Instance.Show();
            ServerResponseMessage<InviteFriendsResponse> inviteFriendsResponseMessage =
                await InviteFriendsManager.Instance.UpdateInviteFriendsUserStatusAsync(isLoadedFromCache);
            
            if (inviteFriendsResponseMessage.InternalError.HasValue)
            {
                LoadingHUDManager.Instance.Hide();
                ErrorHandler.HandleError(inviteFriendsResponseMessage.InternalError.Value, retryAction, null, "gift");
                return null;
            }
            
            LoadingHUDManager.Instance.Hide();

            if (inviteFriendsResponseMessage.Response.Data == null)
                return null;

            return InviteFriendsManager.Instance.GetInviteFriendsData(inviteFriendsResponseMessage.Response.Data);
        }
    }
}
