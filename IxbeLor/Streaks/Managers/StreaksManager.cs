/*
 * Central access point for streak state. Init must run before any request, because it creates the
 * StreaksService that every server call goes through. GetActiveStreaksData fetches the active
 * streak, which is cached through the explicit IDataPreloadHandler implementation during preload
 * and on each UpdateStreaksStatus. The streak's id is kept in Preferences through StreakId.
 * OnStreaksUpdated tells listeners about new data, and the two popup methods show the pending
 * collect popup and the streak info popup from the cached and stored values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Interfaces;
using IxbeLor.Core.Navigation;
using IxbeLor.Streaks.Communication;
using IxbeLor.Streaks.Controllers;
using IxbeLor.Tournaments.Controllers;
using UnityEngine;

namespace IxbeLor.Streaks.Managers
{
    public class StreaksManager: PreloadableSingleton<StreaksManager>, IDataPreloadHandler<StreaksData>
    {
        /// <summary>
        /// Starts with a no-op handler so it can be raised without a null check; it can carry null
        /// after a refresh that finds no streak.
        /// </summary>
        public event Action<StreaksData> OnStreaksUpdated = _ => { };
        
        private StreaksService _streaksService;
        
        private StreaksData _activeStreaksData;
        
        public string StreakId
        {
            // An empty stored id is read as null, so callers only need to compare against null.
            get => LazySingleton<Preferences>.Instance.StreakId != string.Empty ? LazySingleton<Preferences>.Instance.StreakId : null; 
            set => LazySingleton<Preferences>.Instance.StreakId = value;
        }

        public void Init(CancellationToken cancellationToken)
        {
            _streaksService = new StreaksService(cancellationToken);
        }

        public void Clear()
        {
            // Drops only the cached streak; the id kept in Preferences is left as it is.
            StreaksDataPreloader.PreloadedDataObject = null;
        }

        protected override async Task PreloadData()
        {
            await StreaksDataPreloader.PreloadDataObject();
        }
        
        private IDataPreloadHandler<StreaksData> StreaksDataPreloader => this;

        StreaksData IDataPreloadHandler<StreaksData>.PreloadedDataObject { get; set; }

        async Task IDataPreloadHandler<StreaksData>.PreloadDataObject()
        {
            try
            {
                // On failure the error is logged and the cache keeps its previous value.
                StreaksDataPreloader.PreloadedDataObject = await GetActiveStreaksData();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }

        public async Task<StreaksData> GetActiveStreaksData()
        {
            try
            {
                var response = await _streaksService.GetActiveStreaks();

                if (response.InternalError != null)
                {
                    // Thrown into the catch below, which logs and rethrows so callers decide how
                    // to recover.
                    throw new Exception("response.InternalError != null");
                }
                
                if (response.Response.Data == null)
                {
                    // No active streak: returns null and leaves StreakId unchanged.
                    return null;
                }

                var responseData = response.Response.Data;

                var data = new StreaksData(responseData.StreakId, responseData.StartAt, responseData.EndAt, 0);
                
                // Every successful fetch of a streak stores its id, which
                // StreaksCollectPopupController later compares with the collected id.
                StreakId = data.StreakId;
                
                return data;

            }
            catch (Exception exception)
            {
                Debug.LogError("Error while getting streaks data " + exception.Message);
                throw;
            }
        }

        public async Task<ServerResponseMessage<BaseResponse>> ForfeitStreakBonus()
        {
            return await _streaksService.ForfeitStreakBonus();
        }
        
        public async Task<ServerResponseMessage<BaseResponse>> CollectStreakBonus(string streakId)
        {
            return await _streaksService.CollectStreakBonus(streakId);
        }

        public async Task TryToShowStreaksFloatingOnStartup()
        {
            await WaitUntilPreloading(false);

            // The event is raised only when the cache holds a streak; an empty cache raises
            // nothing.
            if (StreaksDataPreloader.PreloadedDataObject != null)
            {
                OnStreaksUpdated(StreaksDataPreloader.PreloadedDataObject);
            }
        }

        public async Task TryToShowStreaksPopup()
        {
            try
            {
                // The collect popup goes first and is awaited, so a pending reward is handled
                // before the info popup opens; its own errors are caught inside it and do not stop
                // the info popup.
                await TryToShowStreaksCollectPopup();

                if (StreaksDataPreloader.PreloadedDataObject != null)
                {
                    await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StreaksPopupController, bool>(new StreaksPopupControllerIntent{StreaksData = StreaksDataPreloader.PreloadedDataObject});
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public async Task TryToShowStreaksCollectPopup()
        {
            try
            {
                if (LazySingleton<Preferences>.Instance.StreaksCollectPopupRequested)
                {
                    await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<StreaksCollectPopupController, bool>(new StreaksCollectPopupControllerIntent
                    {
                        Reward = LazySingleton<Preferences>.Instance.StreakReward,
                        StreakId = LazySingleton<Preferences>.Instance.UncollectedStreakId
                    });
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public async Task UpdateStreaksStatus()
        {
            try
            {
                _activeStreaksData = await GetActiveStreaksData();

                // The refreshed value replaces the cache even when null, so later popup and
                // floating checks see the server's current answer; on a failed fetch neither the
                // cache nor listeners are touched.
                StreaksDataPreloader.PreloadedDataObject = _activeStreaksData;
                
                OnStreaksUpdated(_activeStreaksData);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
