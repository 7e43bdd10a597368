/*
 * Tracks the player's trophy royale event state on the client. Status is fetched through a
 * service, kept in the preloaded data object as a cache, and published through the
 * TrophyRoyaleStatus setter, which raises OnTrophyRoyaleStatusUpdated with the previous and
 * current values. Init must run first, because it creates the service that every server call uses.
 * The reveal, inactive, pending, booster and win-points flows each pick a popup or animation from
 * fields of the fetched status data, and send failures to ErrorHandler. Booster data and unclaimed
 * points are kept in Preferences, with the points keyed by the current event id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Interfaces;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Controllers;
using IxbeLor.TrophyRoyale.Data;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.TrophyRoyale.Managers
{
    public class TrophyRoyaleManager : PreloadableSingleton<TrophyRoyaleManager>, IDataPreloadHandler<TrophyRoyaleStatusResponse.CommonData>
    {
        /// <summary>
        /// Created in Init. Every server call goes through this field, so those calls depend on
        /// Init having run.
        /// </summary>
        private TrophyRoyaleService _trophyRoyaleService;
            /// <summary>
            /// TrophyRoyaleBoosterDataCheck asks the server only when this is false, that is, when
            /// no booster is stored.
            /// </summary>
            private bool HasTrophyRoyaleBoosterData => 
        LazySingleton<Preferences>.Instance.TrophyRoyaleBooster != null;

        /// <summary>
        /// Raised by the TrophyRoyaleStatus setter on every assignment, including the same object
        /// or null. The empty default handler lets Invoke run safely with no subscribers.
        /// </summary>
        public event Action<(TrophyRoyaleStatus PrevStatus, TrophyRoyaleStatus CurrentStatus)>
            OnTrophyRoyaleStatusUpdated =
                (valueTuple) => { };

        /// <summary>
        /// Carries the booster end time. It is raised after TrophyRoyaleBoosterDataCheck or
        /// ActivateTrophyRoyaleBooster stores a booster.
        /// </summary>
        public event Action<DateTime>
            OnTrophyRoyaleBoosterActivated =
                (endedTime) => { };

        public TrophyRoyaleStatus TrophyRoyaleStatus
        {
            get => _currentStatus;
            set
            {
                // The old value moves into _prevStatus before the overwrite, so subscribers
                // receive both.
                _prevStatus = _currentStatus;
                _currentStatus = value;

                OnTrophyRoyaleStatusUpdated.Invoke((_prevStatus, _currentStatus));
            }
        }

        private TrophyRoyaleStatus _prevStatus;
        private TrophyRoyaleStatus _currentStatus;


        /// <summary>
        /// Writes the backing fields directly, so no update event fires. It leaves the cached
        /// status data in place.
        /// </summary>
        public void Init(CancellationToken cancellationToken)
        {
            _trophyRoyaleService = new TrophyRoyaleService(cancellationToken);
            _prevStatus = null;
            _currentStatus = null;
        }

        /// <summary>
        /// Unlike Init, this also clears the cache, so the next non-forced GetTrophyRoyaleStatus
        /// has to call the server.
        /// </summary>
        public void Clear()
        {
            StatusDataPreloader.PreloadedDataObject = null;
            _prevStatus = null;
            _currentStatus = null;
        }


        # region Preload Data

        protected override async Task PreloadData()
        {
            await StatusDataPreloader.PreloadDataObject();
        }

        /// <summary>
        /// Casts this to the interface so the explicitly implemented members can be reached. The
        /// cached property is the status cache shared by the whole class.
        /// </summary>
        private IDataPreloadHandler<TrophyRoyaleStatusResponse.CommonData> StatusDataPreloader => this;

        TrophyRoyaleStatusResponse.CommonData IDataPreloadHandler<TrophyRoyaleStatusResponse.CommonData>.
            PreloadedDataObject { get; set; }

        /// <summary>
        /// Always forces a server request. Exceptions are logged and swallowed so preloading
        /// completes, and the cache keeps whatever it held before.
        /// </summary>
        async Task IDataPreloadHandler<TrophyRoyaleStatusResponse.CommonData>.PreloadDataObject()
        {
            try
            {
                var response =
                    await TrophyRoyaleManager.Instance.GetTrophyRoyaleStatus(isForceRequest: true);
                // GetTrophyRoyaleStatus has already cached this on success, so this line only
                // repeats that store.
                if (!response.InternalError.HasValue && response.Response.Data != null)
                    StatusDataPreloader.PreloadedDataObject = response.Response.Data;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Waits for preloading, then publishes the cached status without an unlock source. When a
        /// reveal is pending, the status is left unset here.
        /// </summary>
        public async Task TryToShowTrophyFloatingOnStartup()
        {
            await WaitUntilPreloading();
            var trophyRoyalStatusData = StatusDataPreloader.PreloadedDataObject;
            if (trophyRoyalStatusData != null && !trophyRoyalStatusData.IsNeedToReveal)
            {
                TrophyRoyaleStatus = new TrophyRoyaleStatus(trophyRoyalStatusData, null);
            }
        }
        
        #endregion


        /// <summary>
        /// In the startup flow it reads the cache and never publishes a status. Otherwise it
        /// fetches from the server and publishes the status when no reveal is needed.
        /// </summary>
        public async Task CheckAndRevealIfNeed(bool isStartupFlow = false)
        {
            try
            {
                TrophyRoyaleStatusResponse.CommonData trophyRoyaleStatus = null;
                if (isStartupFlow)
                    trophyRoyaleStatus = StatusDataPreloader.PreloadedDataObject;
                else
                {
                    var response = await _trophyRoyaleService.GetTrophyRoyaleStatusAsync();
                    // Server errors end the call silently, with no ErrorHandler report.
                    if (response.InternalError.HasValue)
                    {
                        return;
                    }
                    
                    trophyRoyaleStatus = response.Response.Data;
                }
                
                if (trophyRoyaleStatus == null)
                    return;

                // A pending reveal shows the reveal popup and waits for it. The popup's bool
                // result is discarded.
                if (trophyRoyaleStatus.IsNeedToReveal)
                {
                    var intent = new TrophyRoyaleBaseControllerIntent()
                        { IsVip = trophyRoyaleStatus.IsVip };

                    await PopupNavManager.Instance
                        .ShowPopupAndWaitResultAsync<TrophyRoyaleRevealPopupController, bool>(intent);
                }
                else if (!isStartupFlow)
                    TrophyRoyaleStatus = new TrophyRoyaleStatus(trophyRoyaleStatus, null);


            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }


        /// <summary>
        /// Fetches fresh status, caches it, and publishes a status that carries a completion
        /// source. This task does not finish until some handler of that status completes the
        /// source.
        /// </summary>
        public async Task UpdateTrophyRoyaleStatus(bool isRelaunch = false)
        {
            try
            {
                var trophyRoyalStatusResult = await _trophyRoyaleService.GetTrophyRoyaleStatusAsync();

                if (trophyRoyalStatusResult.InternalError.HasValue)
                {
                    ErrorHandler.HandleError(
                        error: trophyRoyalStatusResult.InternalError.Value,
                        retryAction: default,
                        sourceForEvents: "trophy_royale");
                    return;
                }

                // A successful response with no data is reported through ErrorHandler, using the
                // humanized error built from -1.
                if (trophyRoyalStatusResult.Response.Data == null)
                {
                    ErrorHandler.HandleError(
                        error: ErrorCodeHelper.GetHumanizedInternalError(-1),
                        retryAction: default,
                        sourceForEvents: "trophy_royale");
                    return;
                }

                StatusDataPreloader.PreloadedDataObject = trophyRoyalStatusResult.Response.Data;

                var unlockTcs = new TaskCompletionSource<bool>();
                TrophyRoyaleStatus = new TrophyRoyaleStatus(
                    trophyRoyalStatusResult.Response.Data,
                    unlockTcs);

                // On relaunch the booster check runs after publishing and before the wait on the
                // unlock source.
                if (isRelaunch)
                    await TrophyRoyaleBoosterDataCheck();
                await unlockTcs.Task;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }


        /// <summary>
        /// Adds points per event id. The current id is empty when no status exists. For example,
        /// stored ("a", 5), current id "a" and 3 points give ("a", 8); current id "b" gives ("b",
        /// 3) and the old points are dropped.
        /// </summary>
        public void SetUnclaimedPoints(int points)
        {
            var bingoGameId = TrophyRoyaleStatus?.TrophyRoyaleId ?? string.Empty;
            var (unclaimedBingoId, unclaimedPoints) = LazySingleton<Preferences>.Instance.UnclaimedTrophyRoyale;

            LazySingleton<Preferences>.Instance.UnclaimedTrophyRoyale = unclaimedBingoId == bingoGameId
                ? (bingoGameId, unclaimedPoints + points)
                : (bingoGameId, points);
        }

        /// <summary>
        /// Reads and resets in one call. The result counts only when the stored id matches the
        /// current one, and the stored pair is always reset to (empty, 0). A second call with no
        /// points added in between returns 0.
        /// </summary>
        public int GetUnclaimedPoints()
        {
            var bingoGameId = TrophyRoyaleStatus?.TrophyRoyaleId ?? string.Empty;
            var (unclaimedBingoId, unclaimedPoints) = LazySingleton<Preferences>.Instance.UnclaimedTrophyRoyale;
            var result = unclaimedBingoId == bingoGameId ? unclaimedPoints : 0;

            LazySingleton<Preferences>.Instance.UnclaimedTrophyRoyale = (string.Empty, 0);

            return result;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. It returns at once when the reveal or
        /// collect popup is already visible. A forced reveal uses the passed VIP flag. Otherwise it
        /// fetches fresh status and follows the server's flags.
        /// </summary>
        public async void TryToReveal(bool isNeedToForceReveal, bool isVip)
        {
            if (PopupNavManager.Instance.IsPopupVisibleOnScreen<TrophyRoyaleRevealPopupController>()
                || PopupNavManager.Instance.IsPopupVisibleOnScreen<TrophyRoyaleCollectController>())
                return;
            
            try
            {
                if (isNeedToForceReveal)
                {
                    var intent = new TrophyRoyaleBaseControllerIntent()
                        { IsVip = isVip };
                    
                    await PopupNavManager.Instance
                        .ShowPopupAndWaitResultAsync<TrophyRoyaleRevealPopupController, bool>(intent);
                }
                else
                {
                    var getStatusResult = await GetTrophyRoyaleStatus(isForceRequest: true);
                    // The retry re-enters the unforced path and keeps the same isVip.
                    if (getStatusResult.InternalError.HasValue)
                    {
                        ErrorHandler.HandleError(
                            error: getStatusResult.InternalError.Value,
                            retryAction: () => TryToReveal(isNeedToForceReveal: false, isVip: isVip),
                            sourceForEvents: "trophy_royale");
                        return;
                    }

                    if (getStatusResult.Response.Data != null)
                    {
                        if (getStatusResult.Response.Data.IsNeedToReveal)
                        {
                            var intent = new TrophyRoyaleBaseControllerIntent()
                                { IsVip = getStatusResult.Response.Data.IsVip };
                        
                            await PopupNavManager.Instance
                                .ShowPopupAndWaitResultAsync<TrophyRoyaleRevealPopupController, bool>(intent);
                            return;
                        }

                        // A positive difference means the end date has passed. For example,
                        // EndDate 10:00 and now 10:01 gives +1 minute, so it waits 3 seconds and
                        // polls again without awaiting the new call. Polling repeats while the
                        // server keeps returning a past end and no reveal.
                        if (DateTime.UtcNow - getStatusResult.Response.Data.EndDate > TimeSpan.Zero)
                        {
                            await Task.Delay(3000);
                            TryToReveal(isNeedToForceReveal: false, isVip: isVip);
                            return;
                        }
                        
                        // The event is still running, so the status is published without an unlock
                        // source.
                        TrophyRoyaleStatus = new TrophyRoyaleStatus(getStatusResult.Response.Data, null);
                        return;
                    }

                    ErrorHandler.HandleError(
                        error: ErrorCodeHelper.GetHumanizedInternalError(-1),
                        retryAction: () => TryToReveal(isNeedToForceReveal: false, isVip: isVip),
                        sourceForEvents: "trophy_royale");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }


        /// <summary>
        /// Without points it falls back to UpdateTrophyRoyaleStatus and returns null. With points
        /// it blocks input, fetches status and plays the animation. The status is published only
        /// when the first point reaches its target. It returns the data only if the unlock source
        /// completes with true.
        /// </summary>
        public async Task<TrophyRoyaleStatusResponse.CommonData> ShowTrophyRoyalWinPoints(int? trophyRoyalePoints)
        {
            if (!trophyRoyalePoints.HasValue)
            {
                await UpdateTrophyRoyaleStatus();
                return default;
            }
            
            // Each exit path below turns input back on.
            ScreenInputBlocker.Instance.SetActive(active: true);
            
            var statusResult = await _trophyRoyaleService.GetTrophyRoyaleStatusAsync();
            if (statusResult.InternalError.HasValue)
            {
                ScreenInputBlocker.Instance.SetActive(active: false);
                ErrorHandler.HandleError(
                    error: statusResult.InternalError.Value,
                    retryAction: () => ShowTrophyRoyalWinPoints(trophyRoyalePoints).FireAndForget(),
                    sourceForEvents: "trophy_royale");
                return default;
            }
            
            var trophyRoyaleStatusData = statusResult.Response.Data;
            if (trophyRoyaleStatusData != null)
            {
                // Travels inside the published status. Awaiting it below ties this method's result
                // to whoever completes it.
                var unlockTcs = new TaskCompletionSource<bool>();
                await CurrencyAnimationNavManager.Instance
                    .ShowCurrencyAnimationAsync<TrophyRoyaleWinPointsAnimationController, bool>(
                        new TrophyRoyaleWinPointsAnimationControllerIntent
                        {
                            Points = trophyRoyalePoints.Value,
                            FirstPointReachedTargetAction = () => TrophyRoyaleStatus = new TrophyRoyaleStatus(
                                trophyRoyaleStatusData, unlockTcs)
                        });
                
                // Input is unblocked before the wait on the unlock source, so it is free while
                // that source is pending.
                ScreenInputBlocker.Instance.SetActive(active: false);
                
                if (await unlockTcs.Task)
                {
                    return trophyRoyaleStatusData;
                }
            }
            else
                ScreenInputBlocker.Instance.SetActive(active: false);

            return default;
        }


        /// <summary>
        /// The default true, or an empty cache, sends a request, and non-null data from a
        /// successful request is cached. Otherwise the cache is wrapped in a made-up successful
        /// response stamped with the current UTC time. Exceptions are logged and rethrown, unlike
        /// most callers in this class.
        /// </summary>
        public async Task<ServerResponseMessage<TrophyRoyaleStatusResponse>> GetTrophyRoyaleStatus(bool isForceRequest = true)
        {
            try
            {
                if (isForceRequest || StatusDataPreloader.PreloadedDataObject == null)
                {
                    var response = await _trophyRoyaleService.GetTrophyRoyaleStatusAsync();
                    if (!response.InternalError.HasValue && response.Response.Data != null)
                        StatusDataPreloader.PreloadedDataObject = response.Response.Data;

                    return response;
                }

                return new ServerResponseMessage<TrophyRoyaleStatusResponse>
                {
                    InternalError = default,
                    Response = new TrophyRoyaleStatusResponse()
                    {
                        Data = StatusDataPreloader.PreloadedDataObject,
                        Error = default,
                        ServerTime = DateTime.UtcNow
                    }
                };
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                throw;
            }
        }


        /// <summary>
        /// Null data is ignored. Otherwise the fields go to the rank-based branch.
        /// </summary>
        public async Task ShowTrophyRoyalStatus(TrophyRoyaleStatusResponse.CommonData data)
        {
            if (data == null)
                return;

            await ShowTrophyRoyaleStatus(
                currentRank: data.Rank,
                lockedUntilLevel: data.Level,
                endDate: data.EndDate,
                isVip: data.IsVip,
                isLocked: data.IsLocked);
        }


        /// <summary>
        /// A positive rank shows the pending popup, for example rank 3. Rank 0 or below opens the
        /// inactive state without a forced refresh, so the cache may answer.
        /// </summary>
        async Task ShowTrophyRoyaleStatus(int currentRank, int lockedUntilLevel, DateTime endDate, bool isVip,
            bool isLocked)
        {
            if (currentRank > 0)
            {
                await ShowPendingPopupController(endDate, isVip);
            }
            else
            {
                await ShowTrophyInactiveState(endDate, lockedUntilLevel, false, isLocked);
            }
        }


        /// <summary>
        /// Input stays blocked while status is fetched, from the cache unless isForceUpdate is set.
        /// The popup takes its end date, level and lock flag from the parameters, but rewards and
        /// VIP come from the fetched data.
        /// </summary>
        public async Task ShowTrophyInactiveState(DateTime endDate, int lockedUntilLevel, bool isForceUpdate, bool isLocked)
        {
            try
            {
                ScreenInputBlocker.Instance.SetActive(active: true);

                var statusResult = await GetTrophyRoyaleStatus(isForceUpdate);

                if (statusResult.InternalError.HasValue)
                {
                    ScreenInputBlocker.Instance.SetActive(active: false);
                    
                    // Turns ErrorHandler's callbacks into an awaitable choice: true means retry,
                    // false means close.
                    var retryCallbackTcs = new TaskCompletionSource<bool>();

                    ErrorHandler.HandleError(
                        error: statusResult.InternalError.Value,
                        retryAction: () => { retryCallbackTcs.SetResult(true); },
                        closeAction: () => { retryCallbackTcs.SetResult(false); },
                        sourceForEvents: "home");

                    // A retry calls this method again with a forced refresh, so a stale cache
                    // cannot repeat the same response.
                    if (await retryCallbackTcs.Task)
                    {
                        await ShowTrophyInactiveState(endDate, lockedUntilLevel, true, isLocked);
                    }
                }
                else if (statusResult.Response.Data != null)
                {
                    ScreenInputBlocker.Instance.SetActive(active: false);
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
                    PopupNavManager.Instance.ShowPopup<TrophyRoyaleInactivePopupController>(new TrophyRoyaleInactiveControllerIntent()
                    {
                        IsLocked = isLocked,
                        Level = lockedUntilLevel,
                        TimerEndDate = endDate,
                        Rewards = statusResult.Response.Data.Rewards,
                        IsVip = statusResult.Response.Data.IsVip
                    });
                }
                else
                {
                    ScreenInputBlocker.Instance.SetActive(active: false);
                }
            }
            catch (Exception ex)
            {
                ScreenInputBlocker.Instance.SetActive(active: false);
                Debug.LogError($"Exception on opening trophy royale inactive state {ex.Message}");
            }
        }
        
        
        /// <summary>
        /// Asks the server only when no booster is stored. The id is null when the cache is empty,
        /// and it is passed on unchanged.
        /// </summary>
        public async Task TrophyRoyaleBoosterDataCheck()
        {
            if (!HasTrophyRoyaleBoosterData)
            {
                var trophyRoyaleId = StatusDataPreloader.PreloadedDataObject?.TrophyRoyaleId;
                var result = await _trophyRoyaleService.GetTrophyRoyaleBoosterAsync(trophyRoyaleId);
                // A booster is stored and announced only when it carries an end time.
                if (!result.InternalError.HasValue && result.Response.Data is { EndAt: not null })
                {
                    LazySingleton<Preferences>.Instance.TrophyRoyaleBooster = result.Response.Data;
                    OnTrophyRoyaleBoosterActivated.Invoke(result.Response.Data.EndAt.Value);
                }
            }
        }

        /// <summary>
        /// Order matters. Preloading fills the cached id, the check stores any active booster, and
        /// then the offer is decided.
        /// </summary>
        public async Task TryToShowTrophyRoyaleBoosterOnStartup()
        {
            await WaitUntilPreloading(showHUD: true);
            await TrophyRoyaleBoosterDataCheck();
            await TryToShowTrophyRoyaleBooster();
        }

        /// <summary>
        /// The popup is shown only after onboarding is complete. With a booster stored, a published
        /// status is required before anything else happens.
        /// </summary>
        public async Task TryToShowTrophyRoyaleBooster()
        {
            if (!LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted)
                return;

            var trophyRoyaleBoosterValid = true;
            if (LazySingleton<Preferences>.Instance.TrophyRoyaleBooster != null)
            {
                if (TrophyRoyaleStatus == null)
                    return;
                // If EndAt is null, the lifted comparison is false, so hasEnded is false and
                // isSameGameId is false as well.
                var hasEnded = DateTime.UtcNow > LazySingleton<Preferences>.Instance.TrophyRoyaleBooster.EndAt;
                var isSameGameId = TrophyRoyaleStatus.TrophyRoyaleId == LazySingleton<Preferences>.Instance.TrophyRoyaleBooster.TrophyRoyaleId.ToString() &&
                                   LazySingleton<Preferences>.Instance.TrophyRoyaleBooster.EndAt != null;
                var endDate = TrophyRoyaleStatus.EndDate;
                // The offer needs the event to end more than Duration minutes from now. For
                // example, an end of 12:00 with a duration of 60 needs now before 11:00; at 11:30
                // the offer is suppressed.
                var isValidTime = endDate.AddMinutes(-LazySingleton<Preferences>.Instance.TrophyRoyaleBooster.Duration) > DateTime.UtcNow;

                // The first two terms together mean only isSameGameId, so a booster for this event
                // suppresses the offer whether or not it has ended.
                if ((!hasEnded && isSameGameId) || (hasEnded && isSameGameId) || (!isValidTime))
                    trophyRoyaleBoosterValid = false;

                // An ended booster from another event is discarded but does not block the offer.
                if (hasEnded && !isSameGameId)
                    LazySingleton<Preferences>.Instance.TrophyRoyaleBooster = null;
            }

            // This is also true when no booster is stored; the offer then needs a cached event id.
            if (trophyRoyaleBoosterValid)
            {
                var trophyRoyaleId = StatusDataPreloader.PreloadedDataObject?.TrophyRoyaleId;
                if (trophyRoyaleId == null)
                    return;
                var boosterResult = await _trophyRoyaleService.GetTrophyRoyaleBoosterAsync(trophyRoyaleId);
                if (boosterResult.InternalError.HasValue)
                {
                    ErrorHandler.HandleError(
                        error: boosterResult.InternalError.Value,
                        retryAction: default,
                        sourceForEvents: "trophy_royale");
                    return;
                }

                if (boosterResult.Response.Data != null)
                {
                    // Stored before the popup is shown, so later checks see this booster.
                    LazySingleton<Preferences>.Instance.TrophyRoyaleBooster = boosterResult.Response.Data;

                    var intent = new TrophyRoyaleBoosterPopupControllerIntent()
                        { Duration = boosterResult.Response.Data.Duration };

                    await PopupNavManager.Instance
                        .ShowPopupAndWaitResultAsync<TrophyRoyaleBoosterPopupController, bool>(intent);
                }
            }
        }

        /// <summary>
        /// Uses the published status, which must be non-null here. The retry reruns the whole
        /// activation without awaiting it.
        /// </summary>
        public async Task ActivateTrophyRoyaleBooster()
        {
            var result = await _trophyRoyaleService.PostActivateTrophyRoyaleBoosterAsync(TrophyRoyaleStatus.TrophyRoyaleId, TrophyRoyaleStatus.EndDate);

            if (result.InternalError.HasValue)
            {
                ErrorHandler.HandleError(
                    error: result.InternalError.Value,
                    retryAction: () => ActivateTrophyRoyaleBooster().FireAndForget(),
                    sourceForEvents: "trophy_royale");
            
                return;
            }
            
            if (result.Response.Data != null)
            {
                LazySingleton<Preferences>.Instance.TrophyRoyaleBooster = result.Response.Data;
                // Falls back to default DateTime when the server gives no end time.
                OnTrophyRoyaleBoosterActivated.Invoke(result.Response.Data.EndAt.GetValueOrDefault());

                MonoSingleton<Analytics>.Instance.LogEvent("activated_trophy_royale_2x_booster");
            }
        }


        /// <summary>
        /// Blocks input and shows the pending popup. This method unblocks input only on the
        /// exception path.
        /// </summary>
        public async Task ShowPendingPopupController(DateTime endDate, bool isVip)
        {
            try
            {
                ScreenInputBlocker.Instance.SetActive(active: true);
                
                var intent = new TrophyRoyaleBaseControllerIntent
                {
                    EndDate = endDate,
                    IsVip = isVip
                };

                await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<TrophyRoyalePendingPopupController, bool>(intent);
            }
            catch (Exception ex)
            {
                ScreenInputBlocker.Instance.SetActive(active: false);
                Debug.LogError($"{ex.Message}");
            }
        }


        /// <summary>
        /// These pass-throughs neither cache nor catch, unlike the status requests.
        /// </summary>
        public async Task<ServerResponseMessage<TrophyRoyaleClaimResponse>> ClaimTrophyRoyal()
        {
            return await _trophyRoyaleService.PostTrophyRoyaleClaimAsync();
        }
        
        public async Task<ServerResponseMessage<TrophyRoyaleResultsResponse>> GetTrophyRoyaleResults()
        {
            return await _trophyRoyaleService.GetTrophyRoyaleResultsAsync();
        }
    }
}
