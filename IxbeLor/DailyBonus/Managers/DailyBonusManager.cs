/*
 * Keeps the count of claimable daily bonuses, 1 or 0, and forwards daily bonus and daily ad
 * requests to a BonusService created in Init, which must run before any other call. Both status
 * reads refresh the count and raise OnDailyBonusStatusUpdated with it, while claims and ad calls
 * leave the count unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Bonuses.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.DailyBonus.Communication;

namespace IxbeLor.DailyBonus.Managers
{
    public class DailyBonusManager : LazySingleton<DailyBonusManager>
    {
        public event Action<int> OnDailyBonusStatusUpdated = _ => { };

        private BonusService _bonusService;
        public int BonusesCount => _dailyBonusCount;

        private int _dailyBonusCount;

        public void Init(CancellationToken cancellationToken)
        {
            _bonusService = new BonusService(cancellationToken);
        }

        public async Task UpdateDailyBonusStatus()
        {
            var response = await _bonusService.GetDailyBonusStatus();

            // A missing data payload counts as no bonus; only an IsAvailable of true gives 1.
            _dailyBonusCount = response.Response.Data?.IsAvailable == true
                ? 1
                : 0;

            OnDailyBonusStatusUpdated(BonusesCount);
        }

        /// <summary>
        /// Makes the same count update and raises the same event as UpdateDailyBonusStatus, but
        /// also returns the raw response to the caller.
        /// </summary>
        public async Task<ServerResponseMessage<DailyBonusStatusResponse>> GetDailyBonusStatus()
        {
            var response = await _bonusService.GetDailyBonusStatus();

            _dailyBonusCount = response.Response.Data?.IsAvailable == true
                ? 1
                : 0;

            OnDailyBonusStatusUpdated(BonusesCount);

            return response;
        }

        public async Task<ServerResponseMessage<DailyBonusResultResponse>> PostDailyBonus()
        {
            return await _bonusService.PostDailyBonus();
        }

        public async Task<ServerResponseMessage<DailyBonusStatusResponse>> GetDailyAdStatus()
        {
            return await _bonusService.GetDailyAdStatus();
        }

        public async Task<ServerResponseMessage<DailyBonusResultResponse>> PostDailyAd()
        {
            return await _bonusService.PostDailyAd();
        }
    }
}
