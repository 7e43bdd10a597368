/*
 * Carry a caller's cancellation token, the daily-reward flag and optional cash, virtual-currency
 * and XP update data for one currency animation request.
 */
using System.Threading;
using IxbeLor.CurrencyAnimation.Data;

namespace IxbeLor.CurrencyAnimation.Controllers
{
    public class CurrencyAnimationBaseIntent
    {
        public CancellationToken CallerCancelToken;
        public bool IsDailyRewardPrizeAnimation = false;
    }
    
    public class CurrencyAnimationIntent : CurrencyAnimationBaseIntent
    {
        public CurrencyUpdateData CashUpdateData;
        public CurrencyUpdateData VirtualUpdateData;
        public XpUpdateData XpUpdateData;
    }
}
