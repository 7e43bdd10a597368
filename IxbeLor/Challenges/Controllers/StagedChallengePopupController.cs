/*
 * Drives the popup for the two onboarding staged challenges. Show turns the challenge in the
 * intent into display text, a progress ratio and reward totals, tells the app-launch ordering
 * manager about the challenge and then shows the view. One button plays or collects depending on
 * the user's progress status. Collecting claims the reward through ChallengesManager, logs
 * analytics, refreshes the wallet, and also progression when XP is among the rewards, then passes
 * control to onboarding. Every exit closes the view and calls Complete with a bool result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.Challenges.Controllers
{
    public class
        StagedChallengePopupController : NavViewControllerWithResult<Views.StagedChallengePopupView,
            StagedChallengeControllerIntent, Views.StagedChallengePopupViewIntent, bool>,
            IAppLaunchFloatingStatusUpdateTrigger
    {
        /// <summary>
        /// NotifyAppLaunchFloatingStatusChanged sends this type, so the ordering manager knows the
        /// update concerns challenges.
        /// </summary>
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.Challenges;

        /// <summary>
        /// Blocks repeated taps while a play or collect is running. Show resets it, and it is
        /// cleared again only when a claim fails, so the user can retry.
        /// </summary>
        private bool _isPlayButtonClicked;

        private static decimal defaultAmountValue = decimal.Zero;
        private static string defaultTextValue = string.Empty;

        /// <summary>
        /// A nonzero progress ratio below this value is raised to it; a ratio of exactly zero is
        /// left as is.
        /// </summary>
        private decimal _minAllowedProgressValue = 0.06M;
        /// <summary>
        /// These totals are reset and summed again on each Show, so values from an earlier
        /// challenge do not carry over.
        /// </summary>
        private decimal _bonusCashAmount = defaultAmountValue;
        private decimal _tokensAmount = defaultAmountValue;
        private decimal _xpAmount = defaultAmountValue;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnCloseClick += OnCloseClick;
            View.OnPlayClick += OnPlayClick;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnCloseClick -= OnCloseClick;
            View.OnPlayClick -= OnPlayClick;
        }

        public override void Show(object intent)
        {
            // The intent must be set before anything reads Intent below.
            SetControllerIntent(intent);
            _isPlayButtonClicked = false;

            string challangeTitle;

            switch (Intent.ChallengeData.Type)
            {
                case ChallengeType.OnboardingFirst3xTimes:
                    challangeTitle = "Any Tournament";
                    break;
                case ChallengeType.OnboardingSecond3xCashTimes:
                    challangeTitle = "Any Cash Tournament";
                    break;
                // Any other challenge type returns here without notifying the ordering manager and
                // without showing a view.
                default:
                    return;
            }

            var challengeTitleDefaultPreAmountText = defaultTextValue;
            var challengeTitleDefaultPostAmountText = defaultTextValue;
            var challengeTitleAmountPlayText = defaultTextValue;
            var progressText = defaultTextValue;
            var progressAmount = default(decimal);

            challengeTitleDefaultPreAmountText = "Play";
            challengeTitleDefaultPostAmountText = "3x";
            challengeTitleAmountPlayText = " in";
            // A null metagame or count is read as 0, so one play of three gives "1/3", and a
            // missing target gives "1/0".
            progressText =
                $"{decimal.ToInt32((decimal) (Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0))}" +
                $"/" +
                $"{decimal.ToInt32((decimal) (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0))}";
            // A missing target count falls back to a divisor of 1. For example, 1 of 20 gives
            // 0.05, which the check below raises to 0.06, while 0 of 3 stays 0.
            progressAmount = ((decimal) (Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0)) / (
                (decimal) (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1));
            if (progressAmount < _minAllowedProgressValue && progressAmount > decimal.Zero)
            {
                progressAmount = _minAllowedProgressValue;
            }

            _bonusCashAmount = defaultAmountValue;
            _tokensAmount = defaultAmountValue;
            _xpAmount = defaultAmountValue;
            // Rewards of the same type add up, so BonusCash rewards of 5 and 10 show as 15; any
            // type other than these three is left out.
            foreach (var reward in Intent.ChallengeData.Rewards)
            {
                switch (reward.Type)
                {
                    case Tournaments.Data.RewardType.VirtualCurrency:
                        _tokensAmount += reward.Amount;
                        break;
                    case Tournaments.Data.RewardType.BonusCash:
                        _bonusCashAmount += reward.Amount;
                        break;
                    case Tournaments.Data.RewardType.Xp:
                        _xpAmount += reward.Amount;
                        break;
                }
            }

            NotifyAppLaunchFloatingStatusChanged(Intent.ChallengeData.ChallengeId);
            // TimerEndedAction is OnCloseClick, so when the countdown runs out the popup closes
            // the same way the close button does.
            ShowView(new Views.StagedChallengePopupViewIntent()
            {
                BonusCashAmount = _bonusCashAmount, ChallengeTitleAmountText = challengeTitleDefaultPostAmountText,
                ChallengeTitlePostAmountText = challengeTitleAmountPlayText,
                ChallengeTitlePreAmountText = challengeTitleDefaultPreAmountText,
                Name = challangeTitle, Progress = (float) progressAmount, ProgressText = progressText,
                TokensAmount = _tokensAmount, XpAmount = _xpAmount,
                UserProgressStatus = Intent.ChallengeData.UserProgressStatus,
                TimerEndDate = Intent.ChallengeData.EndDate,
                TimerEndedAction = OnCloseClick,
                ChallengeType = Intent.ChallengeData.Type
            });
        }

        private void OnPlayClick()
        {
            if (!_isPlayButtonClicked)
            {
                _isPlayButtonClicked = true;
                OnPlayButtonClicked();
            }
        }

        private async void OnPlayButtonClicked()
        {
            try
            {
                // Any status other than InProgress or Completed does nothing here, and the flag
                // stays set, so later taps are ignored until the next Show.
                switch (Intent.ChallengeData.UserProgressStatus)
                {
                    case ChallengeStatus.InProgress:
                        await OnPlayClicked();
                        break;
                    case ChallengeStatus.Completed:
                        await OnCollectClicked();
                        break;
                }
            }
            catch (Exception e)
            {
                // On failure the sequence is still completed with true before the exception is
                // logged and rethrown.
                Complete(true);
                Debug.LogError($"Exception on challenge collect : {e.Message}");
                throw;
            }
        }

        private async Task OnPlayClicked()
        {
            await CloseChallengePopup(true);
        }

        private async Task OnCollectClicked()
        {
            var response =
                await LazySingleton<ChallengesManager>.Instance.ClaimChallengesReward(Intent.ChallengeData.ChallengeId);
            // On a claim error the flag is cleared, and OnPlayClick is passed to the error handler
            // as the retry action.
            if (response.InternalError != null)
            {
                _isPlayButtonClicked = false;
                ErrorHandler.HandleError(response.InternalError.Value, OnPlayClick);
                return;
            }

            switch (Intent.ChallengeData.Type)
            {
                case ChallengeType.OnboardingFirst3xTimes:
                    MonoSingleton<Analytics>.Instance.LogEvent("completed_first_challenge");
                    break;
                case ChallengeType.OnboardingSecond3xCashTimes:
                    MonoSingleton<Analytics>.Instance.LogEvent("completed_second_challenge");
                    break;
            }

            if (Intent.ChallengeData.Type == ChallengeType.OnboardingFirst3xTimes)
            {
                // Claiming the first challenge marks the second staged challenge as requested in
                // preferences.
                LazySingleton<Preferences>.Instance.SecondStagedChallengeRequested = true;
            }

            // The view closes before the wallet refresh, so the refresh and onboarding steps below
            // run with the popup already gone.
            await CloseAsync();
            // With an XP reward, progression rewards are checked after the wallet refresh, and the
            // result is true. A level change then sends onboarding to its post-tournament update
            // instead of the next staged challenge. Without XP, only the wallet is refreshed and
            // the result is false.
            if (Intent.ChallengeData.Rewards.Any(x => x.Type == Tournaments.Data.RewardType.Xp))
            {
                await LazySingleton<UserWalletManager>.Instance.UpdateUserWalletAndProgression(true, "pop_up");
                await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(false);
                Intent.OnClose?.Invoke();
                Complete(true);
                if (LazySingleton<ProgressionManager>.Instance.LevelChanged)
                {
                    await LazySingleton<UserOnboardingManager>.Instance.UpdateOnboardingPostTournamentAsync();
                }
                else
                {
                    await LazySingleton<UserOnboardingManager>.Instance.HandleStagedChallenge();
                }
            }
            else
            {
                await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(true, "pop_up");
                Intent.OnClose?.Invoke();
                Complete(false);
                await LazySingleton<UserOnboardingManager>.Instance.HandleStagedChallenge();
            }
        }

        private void OnCloseClick()
        {
            // The close is started and not awaited, because the view event handler is synchronous.
            CloseChallengePopup(true).FireAndForget();
        }

        /// <summary>
        /// The order is: the caller's OnClose callback, then the view closing, then Complete with
        /// the given result.
        /// </summary>
        private async Task CloseChallengePopup(bool isContinueSequence)
        {
            Intent.OnClose?.Invoke();
            await CloseAsync();
            Complete(isContinueSequence);
        }

        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
