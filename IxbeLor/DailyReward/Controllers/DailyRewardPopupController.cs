/*
 * Runs the daily reward popup. On show it picks today's entry from the consecutive days and the
 * next progressive day from the intent, then shows the view and starts a pop animation on today's
 * day. A collect click either collects straight away or first goes through the registration popup.
 * From there, signing in reloads the data, and closing the popup leads to a confirmation that can
 * cancel the day. Both collect and cancel call DailyRewardManager, play the day and progress
 * animations, and may show a progressive prize popup with currency animations. They then refresh
 * the wallet in the background and close. The bool result, reported once the view has unloaded,
 * says whether an XP animation raised the user's level.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Alert.Popups;
using IxbeLor.Auth.Controllers;
using System.Collections.Generic;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.CurrencyAnimation.Controllers;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.DailyReward.Managers;
using IxbeLor.DailyReward.Views;
using IxbeLor.DayliReward.Data;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using DailyRewardResponse = IxbeLor.DailyReward.Communication.DailyRewardResponse;

namespace IxbeLor.DailyReward.Controllers
{
    /// <summary>
    /// The bool result is the _levelUpdated flag, handed to Complete after the view unloads.
    /// </summary>
    public class DailyRewardPopupController : NavViewControllerWithResult<DailyRewardPopupView, DailyRewardIntent, bool>
    {
        /// <summary>
        /// Set from the intent on every content update. Later code reads its DayNumber and Rewards
        /// directly, so the data is expected to contain a day with IsToday set.
        /// </summary>
        private DailyRewardResponse.ConsecutiveDailyRewardDay _currentConsecutiveDay;
        /// <summary>
        /// The progressive day after the recorded progress; null when no day has that number, which
        /// skips the prize popup and its analytics.
        /// </summary>
        private DailyRewardResponse.ProgressiveDailyRewardDay _currentProgressiveDay;
        /// <summary>
        /// Position of _currentProgressiveDay in the progressive day list, used only in the
        /// analytics misc field as box_N.
        /// </summary>
        private int _progressiveDailyRewardNumber;
        /// <summary>
        /// Cleared on each content update and set only by ShowCurrencyAnimation when a progression
        /// refresh raises the level; once true it stays true until the next update.
        /// </summary>
        private bool _levelUpdated;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.OnCollectClicked += OnCollectClicked;
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // Completing here, after unload, reports the result only once the popup is gone.
            Complete(_levelUpdated);
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.OnCollectClicked -= OnCollectClicked;
        }

        public override void Show(object intent)
        {
            // Logged only on Show; reloads call UpdateContent directly, so they do not log a
            // second view event.
            Analytics.Instance.LogEvent("viewed_daily_reward");
            UpdateContent(intent, false);
        }

        private void UpdateContent(object intent, bool reload)
        {
            // The typed Intent read on the next line is the intent stored by this call.
            SetControllerIntent(intent);

            UpdateContentShow(Intent, reload);
        }

        private void UpdateContentShow(DailyRewardIntent intent, bool reload)
        {
            // FirstOrDefault yields null when no day is marked as today.
            _currentConsecutiveDay = intent.DailyRewardData.ConsecutiveDailyRewardData.Days.FirstOrDefault(dayData => dayData.IsToday);
            // Picks the day numbered one past ProgressDay: with ProgressDay 3, the day with
            // DayNumber 4 is chosen.
            _currentProgressiveDay =
                intent.DailyRewardData.ProgressiveDailyRewardData.Days.FirstOrDefault(day =>
                    day.DayNumber == intent.DailyRewardData.ProgressiveDailyRewardData.ProgressDay + 1);

            if (_currentProgressiveDay != null)
            {
                // For days stored in order 1 to 7, DayNumber 4 sits at index 3.
                _progressiveDailyRewardNumber =
                    intent.DailyRewardData.ProgressiveDailyRewardData.Days.IndexOf(_currentProgressiveDay);
            }
            _levelUpdated = false;
            // A reload reuses the view that is already shown: it sets the new intent, resets and
            // reinitializes instead of calling ShowView again.
            if (reload)
            {
                View.SetIntent(intent);
                View.ResetState();
                View.Initialize();
            }
            else
            { 
                ShowView(intent);
            }
            // Runs on both paths; ReloadDailyReward stops the previous day's animation before
            // fields are overwritten.
            View.ShowDayPopAnimation(_currentConsecutiveDay.DayNumber);
        }

        private void OnCollectClicked()
        {
            // The registration gate applies only to unregistered users whose reward today contains
            // Cash or BonusCash; everyone else collects directly.
            if (!LazySingleton<UserManager>.Instance.UserData.IsRegistered && _currentConsecutiveDay.Rewards.Any(currentDayReward =>
                    currentDayReward.Type == RewardType.Cash ||
                    currentDayReward.Type == RewardType.BonusCash))
            {
                // Registering collects the reward. Signing in fires wallet and progression
                // refreshes without waiting and reloads the reward data for the signed-in account.
                PopupNavManager.Instance.ShowPopup<RegistrationPopupController>(
                    new RegistrationPopupControllerIntent
                    {
                        OnUserRegistered = CollectDailyReward,
                        OnUserSignedIn = () =>
                        {
                            LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(sourceForEvents: "profile")
                                .FireAndForget();
                            LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(sourceForeEvents: "profile")
                                .FireAndForget();
                            ReloadDailyReward();
                        },
                        ShowCloseButton = true,
                        SourceForEvents = "daily_reward",
                        OnCloseTouched = () =>
                        {
                            // The gate above guarantees a Cash or BonusCash reward today, so
                            // FirstOrDefault finds one; its amount is always formatted as Cash.
                            var cashAmountString = CurrencyExtensions.GetHumanizedBalanceAmountText(
                                RewardType.Cash,
                                _currentConsecutiveDay.Rewards.FirstOrDefault(reward =>
                                    reward.Type is RewardType.Cash or RewardType.BonusCash).Amount);

                            // No accept handler is set, so Stay only dismisses the alert; Exit
                            // closes the registration popup and cancels today's reward.
                            PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                            {
                                TitleText = "Not so Fast",

                                DescriptionText = $"Are you sure you want to exit\nand lose <color=#ffda8b>{cashAmountString} Bonus Cash</color> ?",
                                AcceptButtonText = "Stay",
                                RejectButtonText = "Exit",

                                EnableRejectButton = true,

                                RejectClicked = () =>
                                {
                                    PopupNavManager.Instance.ClosePopup<RegistrationPopupController>();
                                    CancelDailyReward();
                                }
                            });
                        }
                    });
            }
            else
            {
                CollectDailyReward();
            }
        }

        /// <summary>
        /// Async void, so the caller cannot await it; exceptions are caught and only logged.
        /// </summary>
        private async void ReloadDailyReward()
        {
            try
            {
                ServerResponseMessage<DailyRewardResponse> response = await LazySingleton<DailyRewardManager>.Instance.GetDailyReward();
                // On a request error or missing data the popup closes with a false result.
                if (response.InternalError != null || response.Response.Data == null)
                {
                    _levelUpdated = false;
                    Close();
                    return;
                }

                // Today must still be pending to reload. If it is already resolved, the popup
                // closes instead.
                if (response.Response.Data.ConsecutiveDailyRewardData.Days.Any(dayData => dayData.IsToday && dayData.Status == DailyRewardProgressStatus.Pending))
                {
                    // Stopped before UpdateContent replaces _currentConsecutiveDay, so the old
                    // day's number is used.
                    View.StopDayPopAnimation(_currentConsecutiveDay.DayNumber);
                    // Passing true refreshes the existing view in place.
                    UpdateContent(new DailyRewardIntent
                    {
                        DailyRewardData = response.Response.Data
                    }, true);
                    return;
                }
                _levelUpdated = false;
                Close();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Tells the server to skip today, plays the skip and progress animations, and shows the
        /// progressive prize if there is one. It then refreshes the wallet and closes.
        /// </summary>
        private async void CancelDailyReward()
        {
            try
            {
                await LazySingleton<DailyRewardManager>.Instance.CancelDailyReward();
                await View.ShowSkipDayAnimation(_currentConsecutiveDay.DayNumber);

                await View.ShowDailyProgressIncrease(_currentProgressiveDay,
                    GameServiceManager.Instance.AppCloseCT);

                // Cash and BonusCash balances are added into one cash figure, which the prize
                // animation uses as its starting value.
                decimal currentActualCashAmount = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) +
                                                  LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash);
                decimal currentActualTokensAmount =
                    LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency);
                if (_currentProgressiveDay != null)
                {
                    await ShowProgressiveRewardAnimation(currentActualCashAmount, currentActualTokensAmount);
                }
                UpdateUserWalletInBackground();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Close();
            }
            // Sits after the try block, so it runs on success and after a logged exception.
            Close();
        }

        /// <summary>
        /// Collects today's reward, logs analytics, and animates the day and currencies. It then
        /// handles the progressive prize and closes.
        /// </summary>
        private async void CollectDailyReward()
        {
            try
            {
                // Blocks input while the request and animations run; released on a handled error
                // or a caught exception.
                View.SetInputBlockerState(true);

                var response = await LazySingleton<DailyRewardManager>.Instance.CollectDailyReward();
                if (response.InternalError != null)
                {
                    // CollectDailyReward is passed as the retry action. The return below skips
                    // Close, so the popup stays open for the retry.
                    ErrorHandler.HandleError(response.InternalError.Value, CollectDailyReward,
                        sourceForEvents: "daily_reward");
                    View.SetInputBlockerState(false);

                    return;
                }

                // Totals for the analytics event. Only BonusCash counts as cash here, and if a
                // type appears twice the last amount wins.
                decimal cashAmount = 0;
                decimal tokenAmount = 0;
                decimal xpAmount = 0;
                foreach (var reward in _currentConsecutiveDay.Rewards)
                {
                    switch (reward.Type)
                    {
                        case RewardType.BonusCash:
                            cashAmount = reward.Amount;
                            break;
                        case RewardType.VirtualCurrency:
                            tokenAmount = reward.Amount;
                            break;
                        case RewardType.Xp:
                            xpAmount = reward.Amount;
                            break;
                    }
                }

                Analytics.Instance.LogEvent("collected", "daily_reward", "home",
                    direction: "credit", bonusCash: $"{cashAmount}", token: $"{tokenAmount}", xp: $"{xpAmount}");
                Analytics.Instance.LogEvent("collected_daily_reward");

                await View.ShowCollectedDayAnimation(_currentConsecutiveDay.DayNumber);

                // Balances read here are the starting values for today's currency animation.
                decimal currentActualCashAmount = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash) +
                                               LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash);
                decimal currentActualTokensAmount =
                    LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency);

                // When the progressive day also grants XP, XP is left out here so that the
                // progression refresh and XP animation happen only once, inside the prize
                // animation.
                await ShowCurrencyAnimation(_currentConsecutiveDay.Rewards,
                    currentActualCashAmount, currentActualTokensAmount, false,
                    _currentProgressiveDay != null && _currentProgressiveDay.Rewards.Exists(reward => reward.Type == RewardType.Xp) 
                    ? RewardType.Xp : RewardType.Nothing);
                
                await View.ShowDailyProgressIncrease(_currentProgressiveDay,
                    GameServiceManager.Instance.AppCloseCT);

                if (_currentProgressiveDay != null)
                {
                    // Today's amounts are added so the prize animation starts after today's
                    // reward. With a wallet of 10 and today's 5 BonusCash, it starts at 15. Cash
                    // is preferred over BonusCash when both exist.
                    if (_currentConsecutiveDay.Rewards.Exists(reward =>
                            reward.Type is RewardType.Cash or RewardType.BonusCash))
                    {
                        DailyRewardResponse.Reward rewardCash =
                            _currentConsecutiveDay.Rewards.FirstOrDefault(reward => reward.Type == RewardType.Cash);
                        DailyRewardResponse.Reward rewardBonusCash = _currentConsecutiveDay.Rewards.FirstOrDefault(reward =>
                            reward.Type == RewardType.BonusCash);
                        decimal amount = rewardCash != null
                            ? rewardCash.Amount
                            : (rewardBonusCash?.Amount ?? 0);
                        currentActualCashAmount += amount;
                    }

                    if (_currentConsecutiveDay.Rewards.Exists(reward =>
                            reward.Type == RewardType.VirtualCurrency))
                    {
                        decimal amount = _currentConsecutiveDay.Rewards
                            .FirstOrDefault(reward => reward.Type == RewardType.VirtualCurrency)
                            ?.Amount ?? 0;
                        currentActualTokensAmount += amount;
                    }

                    await ShowProgressiveRewardAnimation(currentActualCashAmount, currentActualTokensAmount);

                    // Reused to total the progressive day's rewards for a second analytics event.
                    cashAmount = 0;
                    tokenAmount = 0;
                    xpAmount = 0;

                    foreach (var reward in _currentProgressiveDay.Rewards)
                    {
                        switch (reward.Type)
                        {
                            case IxbeLor.Tournaments.Data.RewardType.BonusCash:
                                cashAmount = reward.Amount;
                                break;
                            case IxbeLor.Tournaments.Data.RewardType.VirtualCurrency:
                                tokenAmount = reward.Amount;
                                break;
                            case IxbeLor.Tournaments.Data.RewardType.Xp:
                                xpAmount = reward.Amount;
                                break;
                        }
                    }

                    // The misc field carries the progressive day's list index, such as box_3.
                    Analytics.Instance.LogEvent("collected",
                        "progressive_daily_reward",
                        "home",
                        direction: "credit",
                        bonusCash: $"{cashAmount}",
                        token: $"{tokenAmount}",
                        xp: $"{xpAmount}",
                        misc: $"gift_box = box_{_progressiveDailyRewardNumber}");
                }

                UpdateUserWalletInBackground();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                View.SetInputBlockerState(false);
            }
            // Reached after success and after a caught exception; only the request-error return
            // skips it.
            Close();
        }
        
        /// <summary>
        /// Gathers the reward types of today and of the progressive day into a set. If any is Cash,
        /// BonusCash, VirtualCurrency or All, a wallet refresh is fired without awaiting; XP-only
        /// rewards do not trigger it.
        /// </summary>
        private void UpdateUserWalletInBackground()
        {
            HashSet<RewardType> rewardTypes = new();
            foreach (var reward in _currentConsecutiveDay.Rewards)
            {
                rewardTypes.Add(reward.Type);
            }
            if (_currentProgressiveDay != null)
            {
                foreach (var reward in _currentProgressiveDay.Rewards)
                {
                    rewardTypes.Add(reward.Type);
                }
            }
            RewardType firstElement = rewardTypes.FirstOrDefault(type => type is RewardType.Cash or RewardType.BonusCash or RewardType.VirtualCurrency or RewardType.All);
            switch (firstElement)
            {
                case RewardType.Cash or RewardType.BonusCash or RewardType.VirtualCurrency or RewardType.All:
                    LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(sourceForEvents: "daily_reward").FireAndForget();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds update data for each currency the rewards contain, leaving absent currencies
        /// null, and awaits the shared currency animation.
        /// </summary>
        private async Task ShowCurrencyAnimation(List<DailyRewardResponse.Reward> rewards,
            decimal currentActualCashAmount, decimal currentActualTokensAmount,
            bool isDailyRewardPrizeAnimation, RewardType ignoreRewardType = RewardType.Nothing)
        {
            CurrencyUpdateData cashUpdateData = null;
            if (rewards.Exists(reward => reward.Type is RewardType.Cash or RewardType.BonusCash))
            {
                DailyRewardResponse.Reward rewardCash =
                    rewards.FirstOrDefault(reward => reward.Type == RewardType.Cash);
                DailyRewardResponse.Reward rewardBonusCash = rewards.FirstOrDefault(reward =>
                    reward.Type == RewardType.BonusCash);
                // Cash wins over BonusCash when both are present. With a starting balance of 20
                // and a reward of 5, PrevAmount is 20 and CurrentAmount is 25.
                decimal amount = rewardCash != null
                    ? rewardCash.Amount
                    : (rewardBonusCash?.Amount ?? 0);
                var cashData = new CurrencyUpdateData
                {
                    Amount = amount,
                    CurrentAmount = currentActualCashAmount + amount,
                    PrevAmount = currentActualCashAmount
                };

                cashUpdateData = cashData;
            }
            CurrencyUpdateData virtualUpdateData = null;
            if (rewards.Exists(reward => reward.Type == RewardType.VirtualCurrency))
            {
                decimal amount = rewards.FirstOrDefault(reward =>
                        reward.Type == RewardType.VirtualCurrency)
                    ?.Amount ?? 0;
                var tokensData = new CurrencyUpdateData
                {
                    Amount = amount,
                    CurrentAmount = currentActualTokensAmount + amount,
                    PrevAmount = currentActualTokensAmount
                };
                virtualUpdateData = tokensData;
            }

            XpUpdateData xpData = null;
            // Caches the level, awaits a progression refresh, then takes the XP data from the
            // manager. Going from level 4 to 5 sets _levelUpdated.
            if (ignoreRewardType != RewardType.Xp && rewards.Exists(reward => reward.Type == RewardType.Xp))
            {
                var currentLevelCache = LazySingleton<ProgressionManager>.Instance.UserProgression.Level;
                await LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(sourceForeEvents: "daily_reward");
                xpData = LazySingleton<ProgressionManager>.Instance.GetXpUpdateData();
                _levelUpdated = _levelUpdated || LazySingleton<ProgressionManager>.Instance.UserProgression.Level > currentLevelCache;
            }

            // Awaited, so callers continue only after the animation ends or the app-close token
            // cancels it.
            await CurrencyAnimationNavManager.Instance.ShowCurrencyAnimationAsync<CurrencyAnimationController, bool>(new CurrencyAnimationIntent
            {
                CashUpdateData = cashUpdateData,
                VirtualUpdateData = virtualUpdateData,
                XpUpdateData = xpData,
                CallerCancelToken = GameServiceManager.Instance.AppCloseCT,
                IsDailyRewardPrizeAnimation = isDailyRewardPrizeAnimation
            });
        }

        /// <summary>
        /// Shows the prize popup for _currentProgressiveDay and awaits its result. Callers check
        /// that the day is not null first.
        /// </summary>
        private async Task ShowProgressiveRewardAnimation(decimal currentActualCashAmount,
            decimal currentActualTokensAmount)
        {
            // One less than the day's index in the current Intent, which after a reload holds the
            // reloaded data. A day at index 3 gives 2.
            var progressiveDayIndex = Intent.DailyRewardData.ProgressiveDailyRewardData.Days.FindIndex(x => x.DayNumber == _currentProgressiveDay.DayNumber) - 1;
            // The currency animation runs when the popup reports the reward as displayed. It is
            // flagged as a prize animation and does not skip XP.
            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DailyRewardPrizeCollectPopupController, bool>(
                new DailyRewardPrizeCollectPopupControllerIntent()
                {
                    Rewards = _currentProgressiveDay.Rewards,
                    ProgressiveDayIndex = progressiveDayIndex,
                    OnRewardDisplayed = async () =>
                    {
                        await ShowCurrencyAnimation(_currentProgressiveDay.Rewards,
                            currentActualCashAmount, currentActualTokensAmount, true);
                    }
                });
        }
    }
}
