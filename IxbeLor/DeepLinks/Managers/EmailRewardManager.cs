/*
 * Turns email attribution data from AppsFlyer into an in-app reward popup. Both AppsFlyer
 * callbacks pass their data to TryToHandleData. That method either checks the reward at once or,
 * while the launch sequence is still running, stores its id in Preferences for CheckSavedReward to
 * pick up later. A check fetches the reward and shows the popup only when the reward is pending.
 * ClaimReward posts the claim and refreshes the wallet, and also progression when XP was granted.
 * Init must run first, because it creates the service that every fetch and claim uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.AppsFlyer;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DeepLinks.Communication;
using IxbeLor.DeepLinks.Controllers;
using IxbeLor.DeepLinks.Data;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.DeepLinks.Managers
{
    public class EmailRewardManager : LazySingleton<EmailRewardManager>, IAppsFlyerConversionDataHandler
    {
        private const string EmailRewardPrefsKey = "EmailRewardFileName.txt";
        
        /// <summary>
        /// Data is handled only when media_source equals Email exactly and deep_link_sub1 is
        /// present; the value of deep_link_sub1 is the reward id.
        /// </summary>
        private const string AppsFlyerMediaSourceKey = "media_source";
        private const string EmailMediaSource = "Email";
        private const string PrizeIdAppsFlyerKey = "deep_link_sub1";

        private EmailRewardService _emailRewardService;

        private string _emailRewardId;
        
        #region IGameManager

        /// <summary>
        /// Registering this handler routes conversion and app-open attribution data into
        /// TryToHandleData.
        /// </summary>
        public void Init(CancellationToken token)
        {
            _emailRewardService = new EmailRewardService(token);
            
            BELTAREL.AppsFlyer.RegisterDataHandler(this);
        }

        /// <summary>
        /// Drops both the in-memory id and the stored id, so a later CheckSavedReward finds nothing
        /// to check.
        /// </summary>
        public void Clear()
        {
            _emailRewardId = null;
            Preferences.Instance.EmailRewardId = null;
        }
        
        #endregion
        
        #region IAppsFlyerConversionDataHandler

        public void OnConversionDataReceived(Dictionary<string, object> data)
        {
            TryToHandleData(data);
        }
        
        public void OnAppOpenAttribution(Dictionary<string, object> data)
        {
            TryToHandleData(data);
        }

        /// <summary>
        /// Returns true when the data is recognised as an email reward, whether it is checked now
        /// or stored for later. For example, media_source Email with deep_link_sub1 set gives true,
        /// and any other media source, or a missing sub1, gives false. The values are compared
        /// through ToString.
        /// </summary>
        public bool TryToHandleData(Dictionary<string, object> data)
        {
            if (data.TryGetValue(AppsFlyerMediaSourceKey, out var mediaSource)
                && mediaSource.ToString() == EmailMediaSource
                && data.TryGetValue(PrizeIdAppsFlyerKey, out var prizeId))
            {
                // Until the launch sequence has finished, the id is only stored, and
                // CheckSavedReward consumes it later.
                if (AppStartupManager.Instance.IsShowAppLaunchSequenceFinished)
                {
                    // Not awaited, so the AppsFlyer callback returns while the fetch and popup run
                    // on their own.
                    CheckReward(prizeId.ToString()).FireAndForget("no name");
                }
                else
                {
                    SaveToPrefs(prizeId.ToString());
                }
                
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// LoadFromPrefs clears the stored id as soon as it reads it, so each saved id is checked
        /// at most once, even if that check ends in an error.
        /// </summary>
        public async Task CheckSavedReward()
        {
            LoadFromPrefs();
            if (!_emailRewardId.IsNullOrEmpty())
            {
                await CheckReward(_emailRewardId);
                _emailRewardId = null;
            }
        }

        /// <summary>
        /// Returns true only when the server reports the reward as Collected. An internal error
        /// goes to the error handler and gives false, as do any other status and a missing payload.
        /// </summary>
        public async Task<bool> ClaimReward(string rewardId)
        {
            LoadingHUDManager.Instance.Show();
            var response = await _emailRewardService.ClaimEmailReward(rewardId);
            LoadingHUDManager.Instance.Hide();

            if (response.InternalError != null)
            {
                ErrorHandler.HandleError(response.InternalError.Value, sourceForEvents: "email_reward");
                return false;
            }

            if (response.Response?.Data?.Status == RewardProgressStatus.Collected)
            {
                // If any item is XP, the wallet and progression are refreshed together and
                // progression rewards are checked; otherwise only the wallet is refreshed.
                if (response.Response.Data.Rewards.Any(r => r.RewardType == RewardType.Xp))
                {
                    await UserWalletManager.Instance.UpdateUserWalletAndProgression(true, "invite_friends");
                    await ProgressionManager.Instance.CheckProgressionRewards(false);
                }
                else
                {
                    await UserWalletManager.Instance.UpdateUserWallet(true, "invite_friends");
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Gives back the payload only for a pending reward and null in every other case. The
        /// loading HUD covers just the network call.
        /// </summary>
        private async Task<EmailRewardResponse.CommonData> GetReward(string rewardId)
        {
            LoadingHUDManager.Instance.Show();
            var response = await _emailRewardService.GetEmailReward(rewardId);
            LoadingHUDManager.Instance.Hide();
            
            if (response.InternalError != null)
            {
                // Holds the method open until the error handler calls one of its two callbacks, so
                // the caller continues only after the error has been dealt with.
                var tcs = new TaskCompletionSource<bool>();

                ErrorHandler.HandleError(response.InternalError.Value, () =>
                {
                    tcs.SetResult(true);
                }, () =>
                {
                    tcs.SetResult(false);
                }, "email_reward");
                
                await tcs.Task;

                return null;
            }

            // A reply with no data is shown to the user as a prize that is no longer available.
            if (response.Response.Data == null)
            {
                PopupNavManager.Instance.ShowInfoPopup("Oops...", 
                    "The prize is no longer available.", 
                    "Continue", () => { });
                return null;
            }

            // Collected and any other non-pending status return null without a popup.
            if (response.Response.Data.Status == RewardProgressStatus.Pending)
            {
                return response.Response.Data;
            }

            return null;
        }

        /// <summary>
        /// Only the first reward item's type and amount go to the popup. The popup's result is
        /// awaited so this task finishes only after the popup closes.
        /// </summary>
        private async Task CheckReward(string rewardId)
        {
            var reward = await GetReward(rewardId);
            if (reward != null)
            {
                var intent = new EmailRewardPopupControllerIntent
                {
                    RewardId = rewardId,
                    Reward = (reward.Rewards[0].RewardType, reward.Rewards[0].Amount)
                };
                
                await 
                    PopupNavManager.Instance.ShowPopupAndWaitResultAsync<EmailRewardPopupController, bool>(intent);
            }
        }

        private void SaveToPrefs(string rewardId)
        {
            Preferences.Instance.EmailRewardId = rewardId;
        }
        
        /// <summary>
        /// Removes the id from Preferences after reading it, so it is consumed once. A null or
        /// empty stored value leaves Preferences as it was.
        /// </summary>
        private void LoadFromPrefs()
        {
            _emailRewardId = Preferences.Instance.EmailRewardId;
            if (!_emailRewardId.IsNullOrEmpty())
            {
                Preferences.Instance.EmailRewardId = null;
            }
        }
    }
}
