/*
 * Wraps one public field holding common daily reward response data.
 */
using IxbeLor.DailyReward.Communication;

namespace IxbeLor.DailyReward.Controllers
{
    public class DailyRewardIntent
    {
        public DailyRewardResponse.CommonData DailyRewardData;
    }
}
