/*
 * Defines the data a CurrencyAnimationView reads: the base class supplies sound callbacks and the
 * starting balances that Initialize shows, and the subclass chosen decides whether ShowAnim plays
 * the currency or the quest sequence.
 */
using System;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.CurrencyAnimation.Views
{
    public class CurrencyAnimationViewBaseIntent
    {
        public Action<RewardType> WinSound;
        /// <summary>
        /// Receives the reward type and whether a swallow effect is wanted; the view invokes it
        /// with ?. so it may be left null.
        /// </summary>
        public Action<RewardType, bool> PathFinishReachedSound;
        //CurrentUser
        public int CurrentUserLevel;
        public int CurrentUserProgressPercentage;
        public decimal CurrentCashAmount;
        public decimal CurrentVirtualCurrencyAmount;
        public bool IsDailyRewardPrizeAnimation = false;
    }

    public class CurrencyAnimationViewIntent : CurrencyAnimationViewBaseIntent
    {
        public CurrencyUpdateData CashUpdateData;
        public CurrencyUpdateData VirtualUpdateData;
        public XpUpdateData XpUpdateData;
    }
    
    public class QuestAnimationViewIntent : CurrencyAnimationViewBaseIntent
    {
        public QuestUpdateData QuestUpdateData;
    }
}
