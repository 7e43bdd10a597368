/*
 * Keeps the user's active stamp card in memory and in Preferences, and fetches it from the server
 * through StampsService. Init must run before any fetch, because every request goes through the
 * service it creates. TryToShowStampsPopup fetches fresh data and stores it, which keeps the
 * previous snapshot for comparison. When the collected count changed, it shows the info and stamps
 * popups, then hands over to TryToShowRevealStampsPopup. That method shows the reward reveal once
 * the card is Completed, and every store raises ActiveStampsUpdated.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.Controllers;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.Stamps.Managers
{
    public class StampsManager : LazySingleton<StampsManager>
    {
        /// <summary>
        /// Events start with empty handlers, so they can be invoked without null checks.
        /// </summary>
        public event Action<ActiveUserStampsData> ActiveStampsUpdated = data => { };
        public event Action StampsPopupShowRequested = () => { };
        public event Action StampsPopupClosed = () => { };
        
        private bool _bonusStampRequested;

        private StampsService _stampsService;

        private ActiveUserStampsData _activeStampsData;
        /// <summary>
        /// Snapshot from before the last store, used to detect how many stamps were just collected.
        /// </summary>
        private ActiveUserStampsData _prevActiveStampsData;

        #region property

        public ActiveUserStampsData ActiveStampsData
        {
            // Lazily loads from Preferences on first read; a null result is looked up again on the
            // next read.
            get => _activeStampsData ?? (_activeStampsData = Preferences.Instance.ActiveStampsData);
            private set
            {
                // Falls back to the persisted value when nothing is cached, so the first store in
                // a session still compares against the saved card.
                _prevActiveStampsData = _activeStampsData ?? Preferences.Instance.ActiveStampsData;
                _activeStampsData = value;
                Preferences.Instance.ActiveStampsData = value;
                ActiveStampsUpdated.Invoke(_activeStampsData);
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Wipes the cached, previous and persisted data without raising ActiveStampsUpdated.
        /// </summary>
        public void Clear()
        {
            Preferences.Instance.ActiveStampsData = null;
            _activeStampsData = null;
            _prevActiveStampsData = null;
        }

        public void Init(CancellationToken cancellationToken)
        {
            _stampsService = new StampsService(cancellationToken);
        }
        public async Task<ActiveUserStampsData> UpdateActiveUserStamps()
        {
            ActiveStampsData = await GetActiveUserStamps();
            return ActiveStampsData;
        }
        
        public async Task TryToShowStampsPopup(string depositPackageName, bool isBonusStamp = false)
        {
            var activeUserData = await GetActiveUserStamps();

            if (activeUserData == null)
            {
                //protection. If active user data is null - user not has tournament. It happens when creating a tournament, then the reference is torn off from the server. Then the client side needs to clear the local repository.
                Clear();
                return;
            }
            
            ActiveStampsData = activeUserData;
            
            // Lifted int arithmetic: with no previous snapshot the difference is null and the test
            // is false. Example: previous 3 and current 5 give 2 > 1, so a bonus stamp is assumed.
            _bonusStampRequested = ActiveStampsData.CollectedStamps - _prevActiveStampsData?.CollectedStamps > 1;

            //handle to new stamps for user. Another client device user
            if (_prevActiveStampsData != null && !activeUserData.StampId.Equals(_prevActiveStampsData.StampId))
            {
                // A different card id means a new card. Storing again makes the previous snapshot
                // equal this data, and no popup is shown.
                ActiveStampsData = activeUserData;
                return;
            }

            switch (activeUserData.Status)
            {
                case StampMetagameStatus.InProgress:
                case StampMetagameStatus.Completed:
                    // Only CollectedStamps is compared, so a change in the total count alone shows
                    // nothing.
                    if (_prevActiveStampsData != null && IsStampsCountChanged(_prevActiveStampsData, activeUserData))
                    {
          
                        if (_bonusStampRequested)
                        {                      
                            // For a bonus, the info popup appears first and its result is ignored;
                            // the stamps popup follows either way.
                            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StampsInfoPopupController, bool>(new
                                    StampsInfoPopupControllerIntent { TimerEndDate = ActiveStampsData.EndAt });
                        }

                        StampsPopupShowRequested();
                        // StampsPopupShowRequested and StampsPopupClosed bracket the awaited
                        // popup, so listeners receive both only when it is actually shown.
                        await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StampsPopupController, bool>(new
                                StampsPopupControllerIntent
                                    { ActiveUserStampsData = activeUserData,PreviousActiveUserStampsData = _prevActiveStampsData, DepositPackageName = depositPackageName, BonusStampRequested = _bonusStampRequested});
                        StampsPopupClosed();
                    }

                    // Marks the reveal as pending for TryToShowRevealStampsPopup even when no
                    // popup was shown above; the reveal itself still requires Completed status.
                    Preferences.Instance.StampsCollectPopupRequested = true;
                    Preferences.Instance.StampId = activeUserData.StampId;
                    
                    await TryToShowRevealStampsPopup(depositPackageName, activeUserData);
                    break;
                // These statuses show nothing and leave the pending flag and stored id untouched.
                case StampMetagameStatus.Revealed:
                    break;
                case StampMetagameStatus.Expired:
                    break;
                case StampMetagameStatus.Created:
                    break;
                default:
                    break;
            }
        }

        public async Task TryToShowRevealStampsPopup(string depositPackageName = null, ActiveUserStampsData activeUserStampsData = null)
        {
            // Reuses data passed in, which avoids a second pair of server requests.
            var activeUserData = activeUserStampsData ?? await GetActiveUserStamps();

            if (activeUserData == null || activeUserData.Status != StampMetagameStatus.Completed)
            {
                return;
            }

            if (Preferences.Instance.StampsCollectPopupRequested)
            {
                
                // Only the first reward is stored and shown; with no rewards this is the default
                // value.
                Preferences.Instance.StampReward = activeUserData.Rewards.FirstOrDefault();
                if (await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StampsRevealPopupController, bool>(
                        new StampsRevealPopupControllerIntent
                        {
                            StampId = Preferences.Instance.StampId,
                            Reward = Preferences.Instance.StampReward,
                            DepositPackageName = depositPackageName,
                            CollectedStamps = activeUserData.CollectedStamps
                        }))
                {
                    // The wallet is refreshed only when the reveal popup returns true.
                    await UserWalletManager.Instance.UpdateUserWallet(true);
                }

                // Runs whatever the popup returned, which stores the card again and raises
                // ActiveStampsUpdated.
                await UpdateActiveUserStamps();
            }
        }
        
        public async Task ShowStampsInfoPopup()
        {
            // Uses cached or persisted data and shows nothing when neither exists.
            if (ActiveStampsData != null)
            {
                await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StampsInfoPopupController, bool>(new
                        StampsInfoPopupControllerIntent { TimerEndDate = ActiveStampsData.EndAt });
            }
        }
        #endregion

        #region private methods

        private async Task<ActiveUserStampsData> GetActiveUserStamps()
        {
            // Two requests are made in turn: the active card, then this user's progress on it.
            ServerResponseMessage<StampsResponse> activeStampsResponse = await _stampsService.GetActiveStampsAsync();

            StampsResponse.CommonData activeStamps = activeStampsResponse.Response?.Data;

            // No active card id yields null, which TryToShowStampsPopup treats as no card and
            // clears local data.
            if (activeStamps?.StampId == null)
            {
                return null;
            }

            var userProgressResponse = await GetStampsUserProgress(activeStamps.StampId);
            
            if (userProgressResponse?.Error != null || userProgressResponse?.Data?.UserProgress == null)
            {
                return null;
            }

            // StampId comes from the progress response while the dates come from the active-card
            // response; a missing reward list becomes empty.
            return new ActiveUserStampsData
            {
                StampId = userProgressResponse.Data.StampId,
                StartAt = activeStamps.StartAt,
                EndAt = activeStamps.EndAt,
                CountOfStamps = userProgressResponse.Data.UserProgress.CountOfStamps,
                CollectedStamps = userProgressResponse.Data.UserProgress.CollectedStamps,
                Rewards = userProgressResponse.Data.UserProgress.Rewards ?? new(),
                Status = userProgressResponse.Data.UserProgress.Status,

            };
        }

        public async Task<ServerResponseMessage<BaseResponse>> RevealStamp(string stampId)
        {
            // Passes the server response back unchanged, so callers inspect it for errors.
            ServerResponseMessage<BaseResponse> activeStampsResponse = await _stampsService.RevealStampAsync(stampId);

            return activeStampsResponse;
        }

        private async Task<UserStampsResponse> GetStampsUserProgress(string stampId)
        {
            ServerResponseMessage<UserStampsResponse> activeStampsResponse;


            // An empty or null id returns null without sending a request.
            if (stampId.IsNullOrEmpty())
            {
                return null;
            }

            activeStampsResponse = await _stampsService.GetUserProgressAsync(stampId);

            return activeStampsResponse.Response;
        }

        #endregion
        
       
        
        #region helpers

        /// <summary>
        /// Compares collected counts only; the total and the status are ignored.
        /// </summary>
        private bool IsStampsCountChanged(ActiveUserStampsData prevData, ActiveUserStampsData actualData)
        {
            return !(prevData.CollectedStamps == actualData.CollectedStamps);
        }
        #endregion
    }
}
