/*
 * Wraps the server's bonus endpoints. Daily bonus and daily ad calls share a path and differ only
 * in whether they GET the status or POST a claim. Gift calls add query or path arguments taken
 * from the integer value of the gift type.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Data;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.DailyBonus.Communication;

namespace IxbeLor.Bonuses.Communication
{
    public class BonusService : BaseService, IBonusApi
    {
        public BonusService(CancellationToken cancellationToken) : base(ServerCommunicatorType.BonusService, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<DailyBonusStatusResponse>> GetDailyBonusStatus()
        {
            return await SendRequestAsync<BaseServerRequest, DailyBonusStatusResponse>(null, "bonus/daily", HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<DailyBonusResultResponse>> PostDailyBonus()
        {
            return await SendRequestAsync<BaseServerRequest, DailyBonusResultResponse>(null, "bonus/daily", HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<DailyBonusStatusResponse>> GetDailyAdStatus()
        {
            return await SendRequestAsync<BaseServerRequest, DailyBonusStatusResponse>(null, "bonus/ad", HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<DailyBonusResultResponse>> PostDailyAd()
        {
            return await SendRequestAsync<BaseServerRequest, DailyBonusResultResponse>(null, "bonus/ad", HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<BonusGiftsResponse>> GetBonusGifts(BonusGiftType[] types)
        {
            // A null or empty array sends the gift request with no Types parameters at all.
            if (types.IsNullOrEmpty())
            {
                return await SendRequestAsync<BaseServerRequest, BonusGiftsResponse>(null, "bonus/gifts?{0}", HttpMethod.Get);
            }

            // Each type becomes a repeated Types key holding its integer value, passed as the
            // argument for the {0} placeholder; types with values 2 and 5 give "Types=2&Types=5".
            var queryParams = string.Join("&", types.ToList().ConvertAll(item => (int)item).Select(item => "Types=" + item));

            return await SendRequestAsync<BaseServerRequest, BonusGiftsResponse>(null, "bonus/gifts?{0}", HttpMethod.Get, queryParams);
        }

        public async Task<ServerResponseMessage<BonusGiftRewardsResponse>> PostBonusGiftsClaim(BonusGiftType type)
        {
            // The gift type's integer value is passed for the {0} path segment, so a type with
            // value 3 gives "3" in that position.
            return await SendRequestAsync<BaseServerRequest, BonusGiftRewardsResponse>(null, "bonus/gifts/{0}/claim", HttpMethod.Post, ((int)type).ToString());
        }
    }
}
