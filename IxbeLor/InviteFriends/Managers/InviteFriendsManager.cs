/*
 * Runs an invite-and-promo-code feature. It fetches the user's invite status through
 * InviteFriendsService, keeps the last response as a cache, and derives reward totals from it to
 * drive the daily invite popup, the congrats popup and the registration prompts. Promo codes
 * arrive in AppsFlyer conversion or app-open data. They are submitted at once when the launch
 * sequence has finished; otherwise they are written to a file that TrySubmitInvitePromoCode reads
 * later. Init must run first, because every server call goes through the service it creates. Calls
 * with isLoadFromCache false refresh the shared cache that the other methods read.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using IxbeLor.Auth.Controllers;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.AppsFlyer;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Utils;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using IxbeLor.InviteFriends.Controllers;
using IxbeLor.InviteFriends.Communication;
using IxbeLor.InviteFriends.Data;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.InviteFriends.Managers
{
    /// <summary>
    /// Works both as a preloadable singleton, whose PreloadData warms the status cache, and as the
    /// AppsFlyer handler that receives the deep-link dictionaries.
    /// </summary>
    public class InviteFriendsManager : PreloadableSingleton<InviteFriendsManager>, IAppsFlyerConversionDataHandler
    {
        private const string AppsFlyerMediaSourceKey = "media_source";
        /// <summary>
        /// The media_source value that marks incoming AppsFlyer data as an invite; any other source
        /// is ignored by TryToHandleData.
        /// </summary>
        private const string InviteFriendMediaSource = "af_app_invites";
        /// <summary>
        /// The AppsFlyer key whose value is read as the promo code once the media source matches.
        /// </summary>
        private const string PromoCodeAppsFlyerKey = "deep_link_sub1";
        private const string PromoCodeFileName = "PromoCode.txt";

        /// <summary>
        /// Holds a code read by LoadFromFile until TrySubmitInvitePromoCode submits it and sets it
        /// back to null.
        /// </summary>
        private string _promoCode;
        /// <summary>
        /// Lives under persistentDataPath, so a saved code survives an app restart until it is
        /// read.
        /// </summary>
        private string FilePath => Path.Combine(Application.persistentDataPath, PromoCodeFileName);

        private InviteFriendsService _service;
        /// <summary>
        /// Replaced by every non-cached fetch that returns without throwing, even when that
        /// response carries an InternalError; Clear resets it to null.
        /// </summary>
        private ServerResponseMessage<InviteFriendsResponse> _cacheServerResponse;

        public void Init(CancellationToken cancellationToken)
        {
            // _service is null until this runs, so any fetch or post made before Init throws and
            // ends up in the callers' catch blocks.
            _service = new InviteFriendsService(cancellationToken);
            BELTAREL.AppsFlyer.RegisterDataHandler(this);
        }

        public void OnConversionDataReceived(Dictionary<string, object> data)
        {
            // Both AppsFlyer callbacks share one path, and the bool result of TryToHandleData is
            // discarded.
            TryToHandleData(data);
        }

        public void OnAppOpenAttribution(Dictionary<string, object> data)
        {
            TryToHandleData(data);
        }

        /// <summary>
        /// Returns the cache only when the caller asks for it and it holds data with no
        /// InternalError; otherwise it fetches. For example, with isLoadFromCache true but a cached
        /// response whose InternalError is set, it goes to the server again. If the fetch throws,
        /// the error is logged and the previous cache (possibly null) is returned, so callers can
        /// receive older data.
        /// </summary>
        public async Task<ServerResponseMessage<InviteFriendsResponse>> UpdateInviteFriendsUserStatusAsync(bool isLoadFromCache = false)
        {
            if (isLoadFromCache 
                && _cacheServerResponse != null
                && _cacheServerResponse.Response?.Data != null
                && _cacheServerResponse.InternalError == null)
            {
                return _cacheServerResponse;
            }

            try
            {
                var serverResponse = await _service.GetInviteFriendsUserStatusAsync();
                _cacheServerResponse = serverResponse;
            }
            catch (Exception e)
            {
                Debug.LogError(e); 
            }

            return _cacheServerResponse;
        }

        /// <summary>
        /// Warms the cache with a fresh fetch, so later isLoadFromCache reads can be served without
        /// a request.
        /// </summary>
        protected override async Task PreloadData()
        {
            try
            {
                await UpdateInviteFriendsUserStatusAsync(false);
            }
            catch (Exception e)
            {
                Debug.LogError(e); 
            }
        }

        /// <summary>
        /// Posts the claim and then refreshes the cache so pending amounts reflect it. Any
        /// exception, including one thrown by the refresh after a successful post, makes this
        /// return null.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> ClaimRewardsAsync(bool isSelfClaim)
        {
            try
            {
                var response = await _service.PostInviteFriendsClaimRewardsAsync(isSelfClaim);
                await UpdateInviteFriendsUserStatusAsync(false);
                
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }
        
        public async Task ShowInviteFriendPopupIfNeed()
        {
            DateTime currentDate = DateTime.UtcNow;
            DateTime dayBeforePopupShown = LazySingleton<Preferences>.Instance.InviteFriendsPopupShownDate;
            // Works in UTC minutes. If the popup was shown at 10:00 UTC, then at 09:59 the next
            // day only 1439 minutes have passed and nothing happens.
            double minutesPassed = (currentDate - dayBeforePopupShown).TotalMinutes;
            double cooldownMinutes = 1440;
            if (minutesPassed >= cooldownMinutes) // 24 Hours
            {
                try
                {
                    // To show popup we use cached data, because we allow to show popup once a day
                    var serverResponse = await UpdateInviteFriendsUserStatusAsync(true);
                    var data = GetInviteFriendsData(serverResponse.Response.Data);

                    // GetInviteFriendsData never returns null, so in practice RewardedInvitesLeft
                    // decides. Returning here leaves the stored date unchanged, so the next call
                    // checks again.
                    if (data == null || data.RewardedInvitesLeft <= 0) 
                    {
                        return;
                    }

                    // Stored before the popup is awaited, so the 24-hour cooldown starts even if
                    // the popup is never answered.
                    LazySingleton<Preferences>.Instance.InviteFriendsPopupShownDate = currentDate;
                    await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<InviteFriendsPopupController, bool>(new InviteFriendsPopupControllerIntent
                    {
                        InviteFriendsData = data,
                        SourceForEvents = "home"
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// First checks referrer-side pending rewards against a fresh fetch, then referral-side
        /// rewards against the cache that fetch just filled. Neither call shows the error popup, so
        /// zero amounts pass silently.
        /// </summary>
        public async Task TryToShowCongratsPopup(string sourceForEvents)
        {
            await ShowCongratsPopup(true, false, false, sourceForEvents);
            await ShowCongratsPopup(false, true, false, sourceForEvents);
        }
        
        /// <summary>
        /// Returns true only when the congrats popup was shown. A zero or negative amount returns
        /// false, and shows a generic error (humanized code 2) when showErrorPopup is set; any
        /// exception is logged and returns false.
        /// </summary>
        public async Task<bool> ShowCongratsPopup(bool isSelfClaimed, bool isLoadFromCache, bool showErrorPopup, string sourceForEvents)
        {
            try
            {
                var serverResponse = await UpdateInviteFriendsUserStatusAsync(isLoadFromCache);
                var data = GetInviteFriendsData(serverResponse.Response.Data);

                // With isSelfClaimed true and ReferrerPendingAmount 5, the popup shows 5.
                // countOfInvites is the referral pending count in both cases.
                decimal rewardAmount = isSelfClaimed ? data.ReferrerPendingAmount : data.ReferralPendingAmount;

                if (rewardAmount <= 0)
                {
                    if (!showErrorPopup)
                    {
                        return false;
                    }
                    
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(2, null), null, null, "invite_friends");
                    return false;
                }
                
                await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<InviteFriendsCongratsPopupController, bool>(new InviteFriendsCongratsPopupControllerIntent
                {
                    isSelfClaim = isSelfClaimed,
                    countOfInvites = data.ReferralPendingCount,
                    RewardAmount = rewardAmount,
                    RewardType = data.RewardType,
                    PromoCode = data.PromoCode,
                    SourceForEvents = sourceForEvents,
                    ReferrerPromoCode = data.ReferrerPromoCode
                    
                });
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Thin wrapper that turns any exception from the service into a logged null.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> PostInviteFriendsPromoCodeAsync(string promoCode)
        {
            try
            {
                return await _service.PostInviteFriendsPromoCodeAsync(promoCode);              
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Declared async void, so callers learn the outcome only through parentTcs, which may be
        /// null, as on the deep-link path. The rethrow at the end does not reach the caller as a
        /// faulted task.
        /// </summary>
        public async void SubmitPromoCode(string promoCode, TaskCompletionSource<bool> parentTcs, string sourceForEvents)
        {
            try
            {
                ServerResponseMessage<InviteFriendsResponse> serverResponse = await UpdateInviteFriendsUserStatusAsync(true);
                var data = GetInviteFriendsData(serverResponse.Response.Data);         
                // When a referrer code is already on record, that code is shown to the user and no
                // new code is posted.
                if (!data.ReferrerPromoCode.IsNullOrEmpty())
                {
                    ShowPopupWithEnteredPromoCode(data.ReferrerPromoCode);
                    return;
                }
                
                ServerResponseMessage<BaseResponse> responseMessage = await PostInviteFriendsPromoCodeAsync(promoCode);
                // Refreshes after the post, whatever its outcome, so the cache picks up a newly
                // accepted referrer code before the congrats popup reads it.
                await UpdateInviteFriendsUserStatusAsync(false);
                if (responseMessage == null)
                {
                    parentTcs?.TrySetResult(false);
                    return;
                }
                // A server-side rejection logs a viewed event, then a closed event from the error
                // popup's close callback, with the error message as payload.
                if (responseMessage.InternalError.HasValue)
                {
                    MonoSingleton<IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("viewed", "invalid_promo_code", "gift", "promo_code",
                        null, null, null, null, null, null, null, responseMessage.InternalError.Value.Message ?? "", null);
                    ErrorHandler.HandleError(responseMessage.InternalError.Value, null, () =>
                    {
                        MonoSingleton<IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("closed", "invalid_promo_code", "gift", "promo_code",
                            null, null, null, null, null, null, null, responseMessage.InternalError.Value.Message ?? "", null);
                    }, "invite_friends");
                    parentTcs?.TrySetResult(false);
                    return;
                }
                
                // Registered users get the congrats popup right away, with the error popup when
                // nothing is pending. Unregistered users go through the registration flow, which
                // completes parentTcs later.
                if (LazySingleton<UserManager>.Instance.UserData.IsRegistered)
                {
                    bool isShown = await ShowCongratsPopup(true, false, true, sourceForEvents);
                    parentTcs?.SetResult(isShown);
                }
                else
                {
                    StartRegistrationFlow(promoCode, parentTcs, sourceForEvents);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception on submit promo code: {e.Message}");
                throw;
            }
           
        }

        public void Clear()
        {
            // After this, even isLoadFromCache calls go to the server, because the cache check
            // needs a non-null response.
            _cacheServerResponse = null;
        }

        /// <summary>
        /// Shows the last-step alert: closing completes parentTcs with false, and accepting opens
        /// the registration popup, which then decides the result.
        /// </summary>
        public void StartRegistrationFlow(string promoCode, TaskCompletionSource<bool> parentTcs, string sourceForEvents)
        {
            MonoSingleton<IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("viewed", "last_step", sourceForEvents, "promo_code",
                null, null, null, null, null, null, null, IxbeLor.Core.Analytics.Analytics.ToKvpFormat("invite_code", promoCode) ?? "", null);

            PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
            {
                TitleText = "Last step",
                DescriptionText = "You must register to receive\nyour referral bonus!",
                AcceptButtonText = "Register Now",
                CloseClicked = () =>
                {
                    MonoSingleton<IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("closed", "last_step", sourceForEvents, "promo_code",
                        null, null, null, null, null, null, null, IxbeLor.Core.Analytics.Analytics.ToKvpFormat("invite_code", promoCode) ?? "", null);
                    parentTcs?.TrySetResult(false);
                },
                AcceptClicked = () =>
                {
                    MonoSingleton<IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("clicked", "register_now", sourceForEvents, "promo_code",
                        null, null, null, null, null, null, null, IxbeLor.Core.Analytics.Analytics.ToKvpFormat("invite_code", promoCode) ?? "", null);
                    ShowRegistrationPopup(parentTcs);
                },
            });
        }
        
        /// <summary>
        /// Only informs the user; it takes no completion source and changes no state.
        /// </summary>
        public void ShowPopupWithEnteredPromoCode(string promoCode)
        {
            PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
            {
                TitleText = "Oops...",
                DescriptionText = $"You already entered\npromo code: {promoCode}",
                AcceptButtonText = "Continue"
            });
        }

        /// <summary>
        /// Consumes a code saved by SaveToFile. The file is deleted as soon as it is read, so a
        /// code is picked up from disk only once. If an exception is thrown after loading,
        /// _promoCode stays set and a later call in the same session retries it from memory.
        /// </summary>
        public async Task TrySubmitInvitePromoCode(bool isNeedShowPopups)
        {
            try
            {
                LoadFromFile();
                if (!_promoCode.IsNullOrEmpty())
                {
                    ServerResponseMessage<InviteFriendsResponse> serverResponse = await UpdateInviteFriendsUserStatusAsync(false);
                    var data = GetInviteFriendsData(serverResponse.Response.Data);
                    // Checked against freshly fetched status, so a code that the server already
                    // linked is dropped without any popup.
                    if (!data.ReferrerPromoCode.IsNullOrEmpty())
                    {
                        return;
                    }
                    if (isNeedShowPopups)
                    {
                        var tcs = new TaskCompletionSource<bool>();
                        SubmitPromoCode(_promoCode, tcs, "promo_code");
                        // Waits until SubmitPromoCode or one of the registration callbacks
                        // completes the source.
                        await tcs.Task;
                    }
                    else
                    {
                        // The silent path posts the code and does not refresh the cache or show
                        // anything.
                        await PostInviteFriendsPromoCodeAsync(_promoCode);
                    }

                    _promoCode = null;
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }
        
        public bool TryToHandleData(Dictionary<string, object> data)
        {
            // Returns true only for invite-sourced data. The promo code is read with the
            // dictionary indexer, so a missing deep_link_sub1 key throws KeyNotFoundException.
            if (data.TryGetValue(AppsFlyerMediaSourceKey, out object mediaSource) && mediaSource.ToString() == InviteFriendMediaSource)
            {
                string promoCode = data[PromoCodeAppsFlyerKey].ToString();
                // Once the launch sequence has finished, the code is submitted at once with no
                // completion source. Before that, it is parked on disk for
                // TrySubmitInvitePromoCode.
                if (LazySingleton<AppStartupManager>.Instance.IsShowAppLaunchSequenceFinished)
                {
                    SubmitPromoCode(promoCode, null, "promo_code");
                }
                else
                {
                    SaveToFile(promoCode);
                }
                return true;
            }

            return false;
        }
        
        protected void SaveToFile(string promoCode)
        {
            // WriteAllText replaces the file, so a second code saved before it is read overwrites
            // the first.
            File.WriteAllText(FilePath, promoCode);
        }
        
        protected void LoadFromFile()
        {
            // When no file exists, _promoCode keeps its current value.
            if (File.Exists(FilePath))
            {
                _promoCode = File.ReadAllText(FilePath);
                File.Delete(FilePath);
            }
        }

        #region Helpers

        /// <summary>
        /// Each exit of the registration popup completes parentTcs differently: close gives true,
        /// sign-in goes through OnUserSignedIn (false), and registration gives the result of the
        /// congrats popup.
        /// </summary>
        private async void ShowRegistrationPopup(TaskCompletionSource<bool> parentTcs)
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            PopupNavManager.Instance.ShowPopup<RegistrationPopupController>(new RegistrationPopupControllerIntent
            {
                ShowCloseButton = true,
                OnCloseTouched = () =>
                {
                    PopupNavManager.Instance.ClosePopup<RegistrationPopupController>();
                    parentTcs?.TrySetResult(true);
                }, 
                OnUserSignedIn = () => 
                {
                    OnUserSignedIn(parentTcs);
                }, 
                OnUserRegistered = async () =>
                {
                    try
                    {
                        bool isShown = await ShowCongratsPopup(true, false, true, "registration");
                        parentTcs?.SetResult(isShown);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        throw;
                    }
                }, 
                SourceForEvents = "invite"
            });
        }
        
        private async void OnUserSignedIn(TaskCompletionSource<bool> parentTcs)
        {
            try
            {
                // The loading HUD covers only the status refresh. Wallet and progression updates
                // are started without being awaited, and the home tab is asked to refresh.
                LazySingleton<LoadingHUDManager>.Instance.Show();

                await UpdateInviteFriendsUserStatusAsync(false);

                LazySingleton<LoadingHUDManager>.Instance.Hide();

                LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "profile").FireAndForget("no name");
                LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(false, "profile").FireAndForget("no name");
                HomeTabController.UpdateHomeTabRequestedExternally.Invoke();

                // A sign-in always resolves the flow as false, even though the status was
                // refreshed.
                parentTcs?.TrySetResult(false);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                parentTcs?.TrySetResult(false);
            }
        }
        
        /// <summary>
        /// Never returns null: when the model or its InviteSettings is null, it returns an empty
        /// promo code, zero counts and amounts, and a null referrer code. Only BonusCash rewards
        /// are counted in any total.
        /// </summary>
        public InviteFriendsData GetInviteFriendsData(InviteFriendsUserStatusModel statusModel)
        {
            decimal rewardAmount = default, pendingReferrerRewardAmount = default, pendingReferralRewardAmount = default;
            int pendingReferralRewardCount = 0;
            string promoCode = "";
            int rewardedInvitesLeftCount = default;
            RewardType rewardType = RewardType.BonusCash;
            string referrerPromoCode = default;
            if (statusModel != null && statusModel.InviteSettings != null)
            {
                promoCode = statusModel.PromoCode;
                rewardedInvitesLeftCount = statusModel.RewardedInvitesLeft;
                referrerPromoCode = statusModel.ReferrerPromoCode;
                if (!statusModel.InviteSettings.InviteRewards.IsNullOrEmpty())
                {
                    // Sums every BonusCash entry in the invite settings, for example entries of 3
                    // and 2 give a reward amount of 5.
                    rewardAmount = statusModel.InviteSettings.InviteRewards
                        .Where(item => item.Type == rewardType).Sum(item => item.Amount);
                }

                if (!statusModel.ReferralPendingRewards.IsNullOrEmpty())
                {
                    // Flattens the reward lists of all pending referrals, skipping null lists. The
                    // count is of reward entries, not referrals. For example, lists [BonusCash 5,
                    // other 2] and [BonusCash 5] give a count of 2 and an amount of 10.
                    var pendingReferralRewards = statusModel.ReferralPendingRewards.Select(item => item.Rewards).Where(item => item != null).ToList();
                    List<InviteFriendsUserStatusModel.Reward> flattenedList = new List<InviteFriendsUserStatusModel.Reward>();
                    foreach (var list in pendingReferralRewards)
                    {
                        flattenedList.AddRange(list);
                    }

                    var referralRewardsByType = flattenedList.Where(item =>item.Type == rewardType);
                    pendingReferralRewardCount = referralRewardsByType.Count();
                    pendingReferralRewardAmount = referralRewardsByType.Sum(item => item.Amount);
                }

                if (!statusModel.ReferrerPendingRewards.IsNullOrEmpty())
                {
                    var pendingReferrerRewards = statusModel.ReferrerPendingRewards.Select(item => item.Rewards).Where(item => item != null).ToList();
                    List<InviteFriendsUserStatusModel.Reward> flattenedList = new List<InviteFriendsUserStatusModel.Reward>();
                    foreach (var list in pendingReferrerRewards)
                    {
                        flattenedList.AddRange(list);
                    }
                    
                    // Flattens referrer-side rewards the same way but keeps only their BonusCash
                    // sum, with no count.
                    pendingReferrerRewardAmount = flattenedList.Where(item => item.Type == rewardType).Sum(item => item.Amount);
                }
            }

            return new InviteFriendsData(promoCode, rewardedInvitesLeftCount, rewardType, rewardAmount, referrerPromoCode, pendingReferrerRewardAmount, pendingReferralRewardAmount, pendingReferralRewardCount);
        }

        #endregion
    }
}
