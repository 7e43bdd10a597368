/*
 * Singleton that fetches, caches and presents the daily reward. Init must run first because it
 * creates the DailyRewardService that every request goes through. PreloadData stores fetched data
 * for the startup flow. ShowDailyReward either reads that cache or fetches fresh data, then opens
 * the popup only when a consecutive day is today and still pending. If the popup reports a
 * collected reward, progression rewards are checked next. Exceptions in preload and show are
 * logged, not rethrown.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.DailyReward.Communication;
using IxbeLor.DailyReward.Controllers;
using IxbeLor.Progression.Managers;
using UnityEngine;

namespace IxbeLor.DailyReward.Managers
{
    public class DailyRewardManager : PreloadableSingleton<DailyRewardManager>
    {
        private DailyRewardService _dailyRewardService;
        /// <summary>
        /// Cache for the startup flow. It stays null after a failed preload or after Clear, and the
        /// startup flow then shows nothing.
        /// </summary>
        private DailyRewardResponse.CommonData _dailyRewardPreloadedData;

        public void Init(CancellationToken cancellationToken)
        {
            _dailyRewardService = new DailyRewardService(cancellationToken);
        }

        public void Clear()
        {
            _dailyRewardPreloadedData = null;
        }

        protected override async Task PreloadData()
        {
            await PreLoadDailyReward();
        }
        
        private async Task PreLoadDailyReward()
        {
            try
            {
                var preloadResponse = await Instance.GetDailyReward();
                // A response with an internal error or no data leaves the cache unchanged.
                if (preloadResponse.InternalError != null || preloadResponse.Response.Data == null)
                {
                    return;
                }

                _dailyRewardPreloadedData = preloadResponse.Response.Data;
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
        }
        
        public async Task<ServerResponseMessage<DailyRewardResponse>> GetDailyReward()
        {
            return await _dailyRewardService.GetDailyRewardAsync();
        }

        public async Task<ServerResponseMessage<BaseResponse>> CollectDailyReward()
        {
            return await _dailyRewardService.CollectDailyRewardAsync();
        }

        public async Task<ServerResponseMessage<BaseResponse>> CancelDailyReward()
        {
            return await _dailyRewardService.CancelDailyRewardAsync();
        }

        public async Task ShowDailyReward(bool isStartupFlow = false)
        {
            try
            {
                DailyRewardResponse.CommonData dailyRewardData;
                // The startup flow reads only the preloaded cache and never makes a network
                // request.
                if (isStartupFlow)
                {
                    if (_dailyRewardPreloadedData == null)
                    {
                        return;
                    }
                    dailyRewardData = _dailyRewardPreloadedData;
                }
                else
                {
                    var rewardResponse = await GetDailyReward();
                    if (rewardResponse.InternalError != null || rewardResponse.Response.Data == null)
                    {
                        return;
                    }
                    dailyRewardData = rewardResponse.Response.Data;
                }

                // If today's consecutive day has any status other than Pending, or no day is
                // today, the method ends without opening the popup.
                var isDailyRewardAvailable = dailyRewardData.ConsecutiveDailyRewardData.Days.Any(dayData => dayData.IsToday && dayData.Status == DayliReward.Data.DailyRewardProgressStatus.Pending);
                if (isDailyRewardAvailable)
                {
                    // Waits until the popup closes with a bool result, where true means the reward
                    // was collected.
                    var isRewardCollected = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DailyRewardPopupController, bool>(new DailyRewardIntent { DailyRewardData = dailyRewardData });
                    if (isRewardCollected)
                    {
                        // The progression check runs only after a reward was collected.
                        await ProgressionManager.Instance.CheckProgressionRewards();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
        }
    }
}
