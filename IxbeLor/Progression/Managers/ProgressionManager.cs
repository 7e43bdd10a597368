/*
 * Keeps the player's progression state: it reads it from the Preferences cache, refreshes it
 * through ProgressionService and remembers the previous snapshot for comparison. Init must run
 * before any request method, since it creates the service and seeds both snapshots from the cache.
 * Setting UserProgression moves the old value into the previous slot, persists the new one and
 * raises UserProgressionUpdated. UpdateUserProgression uses that setter and may then animate XP
 * from GetXpUpdateData. Rewards are preloaded, then CheckProgressionRewards sums them by type and
 * shows the level-up popup.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.Controllers;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Controllers;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.Progression.Managers
{
    public class ProgressionManager : PreloadableSingleton<ProgressionManager>
    {
        private ProgressionService _progressionService;
        
        /// <summary>
        /// Current and previous snapshots. Comparing them drives the update event, LevelChanged,
        /// GetXpUpdateData and the animation check.
        /// </summary>
        private UserProgressionResponse.UserProgression _userProgression;
        private UserProgressionResponse.UserProgression _prevUserProgression;

        /// <summary>
        /// Set only when the preload returned data without an error. It is cleared by every
        /// non-startup check and by Clear; the startup path reads it but leaves it in place.
        /// </summary>
        private UserProgressionRewardsResponse.CommonData _userProgressionRewardsPreloadedData;

        public UserProgressionResponse.UserProgression UserProgression
        {
            // When the field is null, the getter falls back to the cached preference value and
            // keeps it in the field.
            get => _userProgression ??= Preferences.Instance.UserProgression;
            set
            {
                // Read before the new value is written, so subscribers learn whether a cached
                // value existed before this update.
                var isCached = Preferences.Instance.IsUserProgressionCached();

                // The old value falls back to the cache when nothing is held in memory, so the
                // first update still compares against the last persisted snapshot.
                _prevUserProgression = _userProgression ?? Preferences.Instance.UserProgression;
                _userProgression = value;

                Preferences.Instance.UserProgression = value;

                // Calls ValuesUpdated on the new value, so the setter requires a non-null value.
                var updated = _userProgression.ValuesUpdated(_prevUserProgression, out var levelUp);

                // Arguments, in order: whether values changed, whether the level changed, the new
                // snapshot, and whether a cache existed before the write.
                UserProgressionUpdated?.Invoke(updated, levelUp, _userProgression, isCached);
            }
        }

        public UserProgressionResponse.UserProgression PrevUserProgression => _prevUserProgression;

        /// <summary>
        /// True only when both snapshots exist and their levels differ.
        /// </summary>
        public bool LevelChanged => UserProgression != null && PrevUserProgression != null &&
                                    UserProgression.LevelUpdated(PrevUserProgression);

        public void Init(CancellationToken cancellationToken)
        {
            _progressionService = new ProgressionService(cancellationToken);
            _prevUserProgression = Preferences.Instance.UserProgression;
            _userProgression = Preferences.Instance.UserProgression;
        }

        /// <summary>
        /// Builds before-and-after XP data for the currency animation. A missing current snapshot
        /// becomes a default object with zero values, and a missing previous snapshot reuses
        /// current. In that case both halves are equal.
        /// </summary>
        public XpUpdateData GetXpUpdateData()
        {
            var current = _userProgression ?? new UserProgressionResponse.UserProgression();
            var prev = _prevUserProgression ?? current;
            return new XpUpdateData
            {
                PrevLevel = prev.Level,
                PrevCurrentXp = prev.CurrentXp,
                PrevToNextLevelXp = prev.NextLevelXp,
                PrevCurrentXpPercentage = prev.CurrentXpPercentage,
                CurrentLevel = current.Level,
                CurrentXp = current.CurrentXp,
                CurrentToNextLevelXp = current.NextLevelXp,
                CurrentXpPercentage = current.CurrentXpPercentage
            };
        }

        /// <summary>
        /// Starts with an empty handler, so the delegate is never null.
        /// </summary>
        public event Action<bool, bool, UserProgressionResponse.UserProgression, bool> UserProgressionUpdated = (_, _, _, _) => { };

        public void Clear()
        {
            // The cache is cleared first, and both fields are then reloaded from it, so they match
            // whatever the preference now returns.
            Preferences.Instance.UserProgression = null;

            _userProgression = Preferences.Instance.UserProgression;
            _prevUserProgression = Preferences.Instance.UserProgression;

            _userProgressionRewardsPreloadedData = null;
        }

        protected override async Task PreloadData()
        {
            await PreLoadProgressionRewards();
        }

        /// <summary>
        /// Failures are only logged and leave the preloaded data null. A later
        /// CheckProgressionRewards then makes a fresh request instead.
        /// </summary>
        private async Task PreLoadProgressionRewards()
        {
            try
            {
                var respMessage = await GetProgressionRewards();

                if (respMessage.InternalError == null && respMessage.Response.Data != null)
                {
                    _userProgressionRewardsPreloadedData = respMessage.Response.Data;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }

        public async Task<ServerResponseMessage<UserProgressionRewardsResponse>> GetProgressionRewards() =>
            await _progressionService.GetProgressionRewards();

        public async Task<ServerResponseMessage<BaseResponse>> PostProgressionRewards() =>
            await _progressionService.PostProgressionRewards();

        /// <summary>
        /// Fetches progression, stores it through the setter and can then animate. On a reported
        /// error or missing data, it hands ErrorHandler a retry that calls this method again with
        /// the same arguments. Exceptions are only logged.
        /// </summary>
        public async Task UpdateUserProgression(bool isNeedCurrencyAnimation = false, string sourceForeEvents = null)
        {
            try
            {
                var resp = await _progressionService.GetProgression();

                if (resp.InternalError != null)
                {
                    await ErrorHandler.HandleErrorAndRetryAsync(resp.InternalError.Value, sourceForeEvents,
                        () => UpdateUserProgression(isNeedCurrencyAnimation, sourceForeEvents));
                    return;
                }

                if (resp.Response.Data == null)
                {
                    await ErrorHandler.HandleErrorAndRetryAsync(
                        ErrorCodeHelper.GetHumanizedInternalError(-1), sourceForeEvents,
                        () => UpdateUserProgression(isNeedCurrencyAnimation, sourceForeEvents));
                    return;
                }

                // Goes through the setter so the previous snapshot, the cache and the event are
                // all updated before the animation check reads _prevUserProgression.
                Instance.UserProgression = resp.Response.Data.UserProgression;

                // Animates only when asked to and when the level or current XP changed against the
                // previous snapshot. A null previous snapshot skips the animation.
                if (isNeedCurrencyAnimation && _userProgression.ValuesUpdatedToAnimate(_prevUserProgression))
                {
                    await CurrencyAnimationNavManager.Instance.ShowCurrencyAnimationAsync<CurrencyAnimationController, bool>(
                        new CurrencyAnimationIntent
                        {
                            XpUpdateData = GetXpUpdateData(),
                            CallerCancelToken = GameServiceManager.Instance.AppCloseCT
                        });
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }
        }

        public async Task<ServerResponseMessage<UserProgressionResponse>> GetProgression() => 
            await _progressionService.GetProgression();

        /// <summary>
        /// Blocks screen input for the whole check, including the wait for the popup result. The
        /// finally block releases it on every path, including the early return after an error.
        /// </summary>
        public async Task CheckProgressionRewards(bool isStartupFlow = false)
        {
            try
            {
                ScreenInputBlocker.Instance.SetActive(true);
                
                // The startup path is possible only when the preload succeeded; otherwise the
                // rewards are fetched now.
                if (_userProgressionRewardsPreloadedData == null)
                {
                    isStartupFlow = false;
                }

                UserProgressionRewardsResponse.CommonData data;

                if (isStartupFlow)
                {
                    data = _userProgressionRewardsPreloadedData;
                }
                else
                {
                    // Dropping the preload here means any later check also fetches fresh data.
                    _userProgressionRewardsPreloadedData = null;

                    var respMessage = await GetProgressionRewards();

                    if (respMessage.InternalError != null)
                    {
                        // The retry starts a non-startup check without awaiting it. This call
                        // returns at once, and the blocker is released by finally.
                        ErrorHandler.HandleError(respMessage.InternalError.Value,
                            () => { CheckProgressionRewards().FireAndForget(); }, null, "home");
                        return;
                    }

                    data = respMessage.Response.Data;
                }

                // No popup is shown when data or its Rewards are null.
                if (data is { Rewards: not null })
                {
                    decimal? virtualCurrencryAmount = null;

                    decimal? cashAmount = null;

                    var rewards = data.Rewards.Values.ToList();

                    // VirtualCurrency rewards are summed on their own, while Cash and BonusCash
                    // are summed together. Any other reward type is ignored.
                    var virtualCurrencyRewards = rewards.FindAll(reward => reward.RewardType == RewardType.VirtualCurrency);
                    var cashRewards = rewards.FindAll(reward =>
                        reward.RewardType == RewardType.Cash || reward.RewardType == RewardType.BonusCash);

                    // A total stays null when no reward of its kind exists, which hides that row
                    // in the popup. Example: VirtualCurrency rewards of 50 and 25 plus Cash 10 and
                    // BonusCash 5 give 75 and 15.
                    if (virtualCurrencyRewards.Count > 0)
                    {
                        virtualCurrencryAmount = virtualCurrencyRewards.Aggregate(
                            (decimal?) 0,
                            (current, virtualCurrencyReward) =>
                                current + virtualCurrencyReward.Amount);
                    }

                    if (cashRewards.Count > 0)
                    {
                        cashAmount = cashRewards.Aggregate((decimal?) 0,
                            (current, cashReward) =>
                                current + cashReward.Amount);
                    }

                    // The level comes from the current UserProgression snapshot, not from the
                    // rewards data.
                    await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<LevelUpPopupController, bool>(
                        new LevelUpControllerIntent()
                        {
                            CashAmount = cashAmount,
                            VirtualCurrencyAmount = virtualCurrencryAmount,
                            Level = UserProgression.Level
                        });
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            } 
            finally
            {
                ScreenInputBlocker.Instance.SetActive(false);
            }
        }
    }
}
