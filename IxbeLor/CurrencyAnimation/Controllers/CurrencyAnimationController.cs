/*
 * Shows a currency reward animation view and reports true as its result once that view has
 * unloaded. Show stores the intent, then builds a view intent. In it, starting balances, level and
 * XP percentage come from the update data when present, and otherwise from the wallet and
 * progression singletons. Once the view loads, its ShowAnim runs unawaited under a token that is
 * cancelled either by a skip from the view or by the caller's token. The view's end event closes
 * the controller. PlayWinSound and PlayPathFinishReachedSound are handed to the view for
 * per-reward audio and optional haptics.
 */
using System.Threading;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.CurrencyAnimation.Views;
using IxbeLor.Progression.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using Lofelt.NiceVibrations;

namespace IxbeLor.CurrencyAnimation.Controllers
{
    /// <summary>
    /// In this class the bool result is completed only from OnViewUnloadFinished, and only with
    /// true.
    /// </summary>
    public class CurrencyAnimationController : NavViewControllerWithResult<CurrencyAnimationView,
        CurrencyAnimationBaseIntent, CurrencyAnimationViewBaseIntent, bool>
    {
        /// <summary>
        /// _localCts is cancelled by a skip, and _linkedCts also follows the caller's token; both
        /// stay null until OnViewLoadFinished.
        /// </summary>
        private CancellationTokenSource _localCts;
        private CancellationTokenSource _linkedCts;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnAnimationEnd += ViewOnAnimationEnd;
            View.OnSkipAnimation += OnSkipAnimation;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnAnimationEnd -= ViewOnAnimationEnd;
            View.OnSkipAnimation -= OnSkipAnimation;
        }

        private void ViewOnAnimationEnd()
        {
            Close();
        }

        private void OnSkipAnimation()
        {
            // The null-conditional covers a skip before the source exists; cancelling it also
            // cancels the linked token handed to ShowAnim.
            _localCts?.Cancel();
        }

        /// <summary>
        /// Read only after OnViewLoadFinished, because _linkedCts is null before then.
        /// </summary>
        private CancellationToken Ct => _linkedCts.Token;
        
        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();
            _localCts = new CancellationTokenSource();
            // Linking lets either a skip or the caller's CallerCancelToken stop the animation
            // through one token.
            _linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_localCts.Token, Intent.CallerCancelToken);
            
            // Not awaited, so this method returns at once and the controller learns that the
            // animation ended only through OnAnimationEnd.
            View.ShowAnim(Ct).FireAndForget("no name");
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // The result is reported only after unload, so a caller waiting on it resumes once the
            // view is gone.
            Complete(true);
        }

        public override void Show(object intent)
        {
            // Stored first because the CurrencyAnimationIntent branch reads
            // IsDailyRewardPrizeAnimation from the stored Intent, not from the local variable.
            SetControllerIntent(intent);

            // An intent of any other type matches no case, and no view is shown.
            switch (intent)
            {
                case CurrencyAnimationIntent currencyAnimationIntent:
                    // Because ?? binds looser than +, a missing CashUpdateData gives cash plus
                    // bonus cash together: wallets of 10 cash and 5 bonus cash start the counter
                    // at 15.
                    ShowView(new CurrencyAnimationViewIntent()
                    {
                        CashUpdateData = currencyAnimationIntent.CashUpdateData,
                        VirtualUpdateData = currencyAnimationIntent.VirtualUpdateData,
                        XpUpdateData = currencyAnimationIntent.XpUpdateData,
                        CurrentCashAmount = currencyAnimationIntent.CashUpdateData?.PrevAmount ??
                                            LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) +
                                            LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType
                                                .BonusCash),
                        CurrentVirtualCurrencyAmount = 
                            currencyAnimationIntent.VirtualUpdateData?.PrevAmount ??
                        LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency), 
                        CurrentUserLevel = currencyAnimationIntent.XpUpdateData?.PrevLevel ??
                                           LazySingleton<ProgressionManager>.Instance.UserProgression.Level,
                        CurrentUserProgressPercentage = GetCurrentUserProgress(currencyAnimationIntent.XpUpdateData),

                        WinSound = PlayWinSound,
                        PathFinishReachedSound = PlayPathFinishReachedSound,
                        IsDailyRewardPrizeAnimation = Intent.IsDailyRewardPrizeAnimation
                    });
                    
                    break;
                // QuestUpdateData is dereferenced directly, so it must be non-null; its nested
                // update data may be null and then fall back to wallet and progression values.
                // IsDailyRewardPrizeAnimation is not set on this view intent.
                case QuestCurrencyAnimationIntent rewardAnimationIntent:
                    ShowView(new QuestAnimationViewIntent()
                    {
                        QuestUpdateData = rewardAnimationIntent.QuestUpdateData,
                        CurrentCashAmount = rewardAnimationIntent.QuestUpdateData.CashUpdateData?.PrevAmount ??
                                            LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) +
                                            LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType
                                                .BonusCash),
                        CurrentVirtualCurrencyAmount = rewardAnimationIntent.QuestUpdateData.VirtualUpdateData?.PrevAmount ??
                        LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency), 
                        CurrentUserLevel = rewardAnimationIntent.QuestUpdateData.XpUpdateData?.PrevLevel ??
                                           LazySingleton<ProgressionManager>.Instance.UserProgression.Level,
                        CurrentUserProgressPercentage = GetCurrentUserProgress(rewardAnimationIntent.QuestUpdateData.XpUpdateData),
                        WinSound = PlayWinSound,
                        PathFinishReachedSound = PlayPathFinishReachedSound
                    });
                    break;
            }
        }

        /// <summary>
        /// Picks the starting XP bar percentage: the previous percentage from the update data if
        /// given, otherwise the live percentage; with no update data and a NextLevelXp of 0 the bar
        /// starts full at 100.
        /// </summary>
        private int GetCurrentUserProgress(XpUpdateData xpUpdateData)
        {
            int progress = 100;
            if (xpUpdateData != null)
                progress = xpUpdateData.PrevCurrentXpPercentage;
            else if (LazySingleton<ProgressionManager>.Instance.UserProgression.NextLevelXp != 0)
                progress = LazySingleton<ProgressionManager>.Instance.UserProgression.CurrentXpPercentage;
            return progress;
        }

        /// <summary>
        /// Cash and BonusCash share one win sound, and any reward type not listed plays nothing.
        /// </summary>
        private void PlayWinSound(RewardType rewardType)
        {
            switch (rewardType)
            {
                case RewardType.Xp:
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayXpWin();
                    break;
                case RewardType.Cash:
                case RewardType.BonusCash:
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayCashWin();
                    break;
                case RewardType.VirtualCurrency:
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayTokenWin();
                    break;
            }
        }
        
        /// <summary>
        /// Given to the view as PathFinishReachedSound; it plays the collect sound for the reward
        /// type and optionally a haptic.
        /// </summary>
        private void PlayPathFinishReachedSound(RewardType rewardType, bool isNeedHapticFeedback)
        {
            switch (rewardType)
            {
                case RewardType.Xp:
                    // The id joins this controller's hash code and a suffix, for example
                    // 12345_PlayXpCollect, which ties each collect sound to this instance and
                    // reward kind.
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayXpCollect(GetHashCode().ToString() + "_PlayXpCollect");
                    break;
                case RewardType.Cash:
                case RewardType.BonusCash:
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayCashCollect(GetHashCode().ToString() + "_PlayCashCollect");
                    break;
                case RewardType.VirtualCurrency:
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayTokenCollect(GetHashCode().ToString() + "_PlayTokenCollect");
                    break;
            }

            // The haptic depends only on the flag, so it also fires for a reward type that has no
            // collect sound.
            if (isNeedHapticFeedback)
                LazySingleton<HapticManager>.Instance.Haptic(HapticPatterns.PresetType.LightImpact);
        }
    }
}
