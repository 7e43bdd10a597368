/*
 * Builds and shows the challenge popup. Show reads the challenge from the intent and, for each
 * challenge type, derives the three title text pieces, a progress string and a progress fraction.
 * It then totals the rewards by type, logs a view analytics event and passes all of it to the
 * view. The reward totals live in fields and are reset on every Show call. When the view's timer
 * ends, it calls OnCloseClick. That runs the intent's OnClose callback, closes the view and
 * completes the popup so that a popup sequence can continue.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Challenges.Controllers;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using UnityEngine;

namespace Features.Challenges
{
    public class SolitaireChallengesPopupController : ChallengePopupController
    {
        private static readonly string defaultTextValue = "";
        private static readonly decimal defaultAmountValue = 0;

        /// <summary>
        /// Smallest progress fraction shown for any non-zero progress, so a very small fraction
        /// still shows a visible bar. For example, 1 of 50 gives 0.02, which is raised to 0.06.
        /// </summary>
        private decimal _minAllowedProgressValue = 0.06m;
        private decimal _bonusCashAmount = defaultAmountValue;
        private decimal _tokensAmount = defaultAmountValue;
        private decimal _xpAmount = defaultAmountValue;

        public override void Show(object intent)
        {
            // This must run first, because every later step reads Intent.ChallengeData.
            SetControllerIntent(intent);

            var challengeTitlePreAmountText = defaultTextValue;
            var challengeTitleAmountText = defaultTextValue;
            var challengeTitlePostAmountText = defaultTextValue;
            var progressText = defaultTextValue;
            var progress = 0m;

            // Each case fills the title, shown as pre-amount, amount and post-amount text, plus
            // the progress text and the progress fraction. A challenge type with no case keeps the
            // empty texts and zero progress.
            switch (Intent.ChallengeData.Type)
            {
                case ChallengeType.WinXCash: // Reach {XX amount} in {x} games
                {
                    challengeTitlePreAmountText = "Win";
                    challengeTitleAmountText =
                        CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.ChallengeData.Metagame?.Amount ?? 0);
                    challengeTitlePostAmountText = "in";
                    var userProgressAmount = Intent.ChallengeData.UserProgressMetagame?.Amount ?? 0;
                    var targetAmount = Intent.ChallengeData.Metagame?.Amount ?? 0;
                    // The '$' is removed from both humanized amounts, so the text reads as
                    // progress over target without the currency sign.
                    progressText =
                        $"{CurrencyType.Cash.GetHumanizedBalanceAmountText(userProgressAmount).Replace("$", "")}/{CurrencyType.Cash.GetHumanizedBalanceAmountText(targetAmount).Replace("$", "")}";
                    // When user progress is 0, the divisor becomes 1, so the result is 0 even when
                    // the target is 0. Otherwise progress is divided by the target: 3 of 12 gives
                    // 0.25.
                    progress = userProgressAmount /
                               (userProgressAmount == 0
                                   ? 1
                                   : targetAmount);
                    break;
                }

                case ChallengeType.Win1PlaceXTimes: // Get First Place {x} times in {x} games
                {
                    var topPosition = 1;
                    challengeTitlePreAmountText = "Win";
                    // The fixed top position 1 is turned into its suffixed form and upper-cased
                    // for the title.
                    challengeTitleAmountText = topPosition.DisplayWithSuffix().ToUpper();
                    challengeTitlePostAmountText =
                        Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault() + "x in";
                    progressText =
                        $"{Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0}/{Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0}";
                    // The count is cast to decimal before dividing, so integer division does not
                    // truncate the result: 2 of 5 times gives 0.4. A missing Metagame gives a
                    // divisor of 1.
                    progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) /
                               (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
                    break;
                }

                case ChallengeType.WinTop3XTimes: //Win Top {x} {x} times in {x} games
                {
                    var topPosition = 3;
                    challengeTitlePreAmountText = "Win";
                    challengeTitleAmountText = $"TOP {topPosition}";
                    challengeTitlePostAmountText =
                        Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault() + "x in";
                    progressText =
                        $"{Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0}/{Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0}";
                    progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) /
                               (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
                    break;
                }

                case ChallengeType.WinXScoreXTimes: //Score {x} in {x} games
                {
                    // The target score is truncated to an int for display. Progress for this type
                    // counts the times achieved, not the score.
                    var score = (int)Intent.ChallengeData.Metagame.Amount.GetValueOrDefault();
                    challengeTitlePreAmountText = "Score";
                    challengeTitleAmountText = score.ToString();
                    challengeTitlePostAmountText =
                        Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault() + "x in";
                    progressText =
                        $"{Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0}/{Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0}";
                    progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) /
                               (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
                    break;
                }

                case ChallengeType.SolveGameXTimes: //Solve X games in X games
                {
                    // This type puts all of its wording in the post-amount text and leaves the
                    // other two pieces empty.
                    challengeTitlePreAmountText = "";
                    challengeTitleAmountText = "";
                    challengeTitlePostAmountText =
                        $"Solve Your Deck {Intent.ChallengeData.Metagame.AmountOfTimes.GetValueOrDefault()}x in";
                    progressText =
                        $"{Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0}/{Intent.ChallengeData.Metagame?.AmountOfTimes ?? 0}";
                    progress = (decimal)(Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0) /
                               (Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1);
                    break;
                }
            }

            // Only values strictly between 0 and the minimum are raised. Exactly 0 stays 0, so a
            // challenge with no progress shows an empty bar.
            if (progress < _minAllowedProgressValue && progress > 0)
                progress = _minAllowedProgressValue;

            // The totals are reset before summing because these fields keep their values between
            // Show calls on the same controller.
            _bonusCashAmount = defaultAmountValue;
            _tokensAmount = defaultAmountValue;
            _xpAmount = defaultAmountValue;
            // Rewards of the same type add up. Reward types other than the three listed are
            // ignored.
            foreach (var challengeReward in Intent.ChallengeData.Rewards)
            {
                switch (challengeReward.Type)
                {
                    case RewardType.VirtualCurrency:
                        _tokensAmount += challengeReward.Amount;
                        break;
                    case RewardType.BonusCash:
                        _bonusCashAmount += challengeReward.Amount;
                        break;
                    case RewardType.Xp:
                        _xpAmount += challengeReward.Amount;
                        break;
                }
            }

            // The event carries the three reward totals as strings and a key-value detail string.
            // That string holds the total and completed counts, the joined title text plus the
            // challenge name, and the user's VIP flag. The total count defaults to 1 here, while
            // the progress text shows 0 for the same missing data.
            MonoSingleton<Analytics>.Instance.LogEvent("viewed", "challenge", "home", "сhallenge",
                null, null, null, null,
                $"{_bonusCashAmount}", $"{_tokensAmount}", $"{_xpAmount}",
                new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat("total_challenge_count", Intent.ChallengeData.Metagame?.AmountOfTimes ?? 1))
                    .Append(Analytics.ToKvpFormat("completed_challenge_count",
                        Intent.ChallengeData.UserProgressMetagame?.AmountOfTimes ?? 0))
                    .Append(Analytics.ToKvpFormat("challenge_mission",
                        challengeTitlePreAmountText + " " + challengeTitleAmountText + " " +
                        challengeTitlePostAmountText + " " + Intent.ChallengeData.Name))
                    .Append(Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip)).ToString(),
                null);

            NotifyAppLaunchFloatingStatusChanged(Intent.ChallengeData.ChallengeId);

            // Progress is converted to float for the view. TimerEndedAction is wired to
            // OnCloseClick, so when the challenge timer ends the popup closes and the sequence
            // continues.
            ShowView(new ChallengePopupViewIntent
            {
                BonusCashAmount = _bonusCashAmount,
                ChallengeTitleAmountText = challengeTitleAmountText,
                ChallengeTitlePostAmountText = challengeTitlePostAmountText,
                ChallengeTitlePreAmountText = challengeTitlePreAmountText,
                Name = Intent.ChallengeData.Name,
                PopupBackground = Intent.ChallengeData.PopupSprite,
                Progress = (float)progress,
                ProgressText = progressText,
                TokensAmount = _tokensAmount,
                XpAmount = _xpAmount,
                UserProgressStatus = Intent.ChallengeData.UserProgressStatus,
                ChestIconSprite = Intent.ChallengeData.ChestIconSprite,
                TimerEndDate = Intent.ChallengeData.EndDate,
                TimerEndedAction = OnCloseClick
            });
        }

        /// <summary>
        /// This is async void because it is used as a plain action callback. The exception is
        /// logged and rethrown, so it is raised on the synchronization context rather than returned
        /// to a caller.
        /// </summary>
        private async void OnCloseClick()
        {
            try
            {
                await CloseChallengePopup(true);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception on close challenge popup : {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// The order matters. The intent's OnClose callback runs before the view closes, and
        /// Complete runs only after CloseAsync finishes. Complete receives whether the popup
        /// sequence should continue.
        /// </summary>
        private async Task CloseChallengePopup(bool isContinueSequence)
        {
            Intent.OnClose?.Invoke();
            await CloseAsync();
            Complete(isContinueSequence);
        }
    }
}
