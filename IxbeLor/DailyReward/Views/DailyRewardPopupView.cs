/*
 * Drives a daily reward popup made of a row of consecutive day cards, a larger final-day card, and
 * a streak track of progressive prizes with a progress slider. Initialize fills the cards and
 * prizes from Intent.DailyRewardData, and ResetState puts them back to their defaults.
 * SubscribeToUiEvents and UnsubscribeFromUiEvents wire the buttons, and every collect button
 * raises the single OnCollectClicked event for callers to handle. Callers then drive the per-day
 * collect, skip and pop animations and ShowDailyProgressIncrease by day number, where 7 always
 * selects the final card. Streak prize bubbles share one cancellation source, so a tap on the
 * click catcher ends the pending auto-close wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.DailyReward.Communication;
using IxbeLor.DailyReward.Controllers;
using IxbeLor.DailyReward.Extensions;
using IxbeLor.DailyReward.Managers;
using IxbeLor.DayliReward.Data;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DailyReward.Views
{
    /// <summary>
    /// Popup view bound to a DailyRewardIntent; the serialized lists are wired in the inspector and
    /// are indexed in step with the data lists in Initialize.
    /// </summary>
    public class DailyRewardPopupView : NavView<DailyRewardIntent>
    {
        /// <summary>
        /// Milliseconds, since it is passed straight to Task.Delay; a streak bubble closes on its
        /// own after this wait unless the user taps first.
        /// </summary>
        private const int TimeToAutoCloseProgressionBubble = 5000;
        /// <summary>
        /// Used inside a TextMeshPro rich-text color tag that wraps the cash part of a streak prize
        /// label.
        /// </summary>
        private const string GoldColor = "#FFDE85FF";

        /// <summary>
        /// Starts with an empty delegate, so Invoke in OnCollectClick works even when no subscriber
        /// is attached.
        /// </summary>
        public event Action OnCollectClicked = delegate { };

        /// <summary>
        /// Consecutive day cards; card i shows ConsecutiveDailyRewardData.Days[i], and day number n
        /// maps to days[n - 1] for every n other than 7.
        /// </summary>
        [SerializeField]
        private List<Day> days;
        /// <summary>
        /// Final card of the consecutive row, driven by the last entry of the data list and
        /// selected whenever a method receives day number 7.
        /// </summary>
        [SerializeField]
        private LastDay lastDay;
        /// <summary>
        /// Extra collect button that raises the same OnCollectClicked event as the day buttons.
        /// </summary>
        [SerializeField]
        private Button bottomTextButton;

        /// <summary>
        /// Scale given to the card whose data is marked IsToday; ResetState sets every card back to
        /// 1, 1, 1.
        /// </summary>
        [Header("Config")]
        [SerializeField]
        private Vector3 localScaleForToday;

        [Header("Res")]
        [SerializeField]
        private Sprite defaultTitleLine;
        [SerializeField]
        private Sprite todayCollectedTitleLine;
        [SerializeField]
        private Sprite defaultBackground;
        [SerializeField]
        private Sprite todayBackground;
        [SerializeField]
        private Sprite todayCollectedBackground;
        [SerializeField]
        private Sprite collectedPrizeBackground;
        [SerializeField]
        private Sprite collectedStatusIcon;
        [SerializeField]
        private Sprite suspendedStatusIcon;
        [SerializeField]
        private TMP_ColorGradient uncollectedAmountTextColor;
        [SerializeField]
        private TMP_ColorGradient collectedAmountTextColor;
        [SerializeField]
        private TMP_ColorGradient uncollectedCashAmountTextColor;
        [SerializeField]
        private TMP_ColorGradient collectedCashAmountTextColor;
        /// <summary>
        /// Covering object switched by SetInputBlockerState; ResetState and
        /// ShowCollectedDayAnimation both turn it off.
        /// </summary>
        [SerializeField]
        private GameObject inputBlocker;

        [Space]
        [Header("Streaks")]
        [SerializeField]
        private TextMeshProUGUI currentDayText;
        /// <summary>
        /// Streak prizes; prize i shows ProgressiveDailyRewardData.Days[i + 1] after that list is
        /// sorted by day number.
        /// </summary>
        [SerializeField]
        private List<StreakPrize> streakPrizes;
        [SerializeField]
        private Slider progressSlider;
        /// <summary>
        /// Full-area button that is enabled only while a streak bubble is open, so that any tap
        /// closes the bubble early.
        /// </summary>
        [SerializeField]
        private Button streaksClickCatcher;

        /// <summary>
        /// Replaced on each streak prize click; OnStreaksClickCatcherClicked cancels it to stop the
        /// pending auto-close delay.
        /// </summary>
        private CancellationTokenSource _ctsProgressiveReward;
        private CancellationToken _ctProgressiveReward;

        /// <summary>
        /// Every collect button gets the same OnCollectClick handler, so callers cannot tell which
        /// card was pressed from the event alone.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            bottomTextButton.onClick.AddListener(OnCollectClick);
            foreach (var day in days)
            {
                day.button.onClick.AddListener(OnCollectClick);
            }

            lastDay.button.onClick.AddListener(OnCollectClick);

            streaksClickCatcher.onClick.AddListener(OnStreaksClickCatcherClicked);

            // IsPrizeCollected reads the prize's current sprite, so whether a prize gets a click
            // listener depends on the sprites set at the time this runs.
            foreach (var streakPrize in streakPrizes)
            {
                if (!streakPrize.IsPrizeCollected())
                {
                    // The lambda captures its own streakPrize, and because it is never stored,
                    // UnsubscribeFromUiEvents has to use RemoveAllListeners to detach it.
                    streakPrize.PrizeButton.onClick
                        .AddListener(() => OnProgressiveDailyRewardClicked(streakPrize));
                }
            }
        }

        /// <summary>
        /// async void handler: the catches below keep its exceptions inside, and cancellation is
        /// the normal path when the user taps the click catcher.
        /// </summary>
        private async void OnProgressiveDailyRewardClicked(StreakPrize streakPrize)
        {
            // A fresh source is created per click, and the catcher cancels whichever source was
            // stored last.
            _ctsProgressiveReward = new CancellationTokenSource();
            _ctProgressiveReward = _ctsProgressiveReward.Token;

            // The catcher goes on before the bubble opens so the next tap anywhere closes it.
            streaksClickCatcher.gameObject.SetActive(true);
            streakPrize.ShowBubbleAnimation(true);
            try
            {
                // After 5000 ms with no cancellation, every bubble is hidden and the catcher is
                // turned off.
                await Task.Delay(TimeToAutoCloseProgressionBubble, _ctProgressiveReward);
                HideStreakBubbles();
            }
            catch (OperationCanceledException)
            {
                Debug.Log("Cancelled auto close bubble by user");
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Collect listeners are removed by reference, while prize buttons are cleared completely
        /// because their listeners are anonymous lambdas.
        /// </summary>
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            RemoveButtonClickListeners();
            streaksClickCatcher.onClick.RemoveListener(OnStreaksClickCatcherClicked);
            foreach (var streakPrize in streakPrizes)
            {
                streakPrize.PrizeButton.onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Returns every card to its blank, uncollected, unclickable state at scale 1. Initialize
        /// then only sets what differs, for example the today card's scale and enabled button.
        /// </summary>
        public override void ResetState()
        {
            bottomTextButton.gameObject.SetActive(true);
            foreach (var day in days)
            {
                day.title.text = "";
                day.amount.text = "";
                day.tokenIcon.SetActive(false);
                day.cashIcon.SetActive(false);
                day.xpIcon.SetActive(false);
                day.glow.SetActive(false);
                day.status.gameObject.SetActive(false);
                day.background.sprite = defaultBackground;
                day.tooltip.SetActive(false);
                day.amount.colorGradientPreset = uncollectedAmountTextColor;
                day.button.enabled = false;
                day.button.gameObject.transform.localScale = new Vector3(1, 1, 1);
                day.titleLineImage.sprite = defaultTitleLine;
            }

            lastDay.title.text = "";
            lastDay.cashAmount.text = "";
            lastDay.tokenAmount.text = "";
            lastDay.xpAmount.text = "";
            lastDay.glow.SetActive(false);
            lastDay.status.gameObject.SetActive(false);
            lastDay.background.sprite = defaultBackground;
            lastDay.tooltip.SetActive(false);
            lastDay.cashAmount.colorGradientPreset = uncollectedCashAmountTextColor;
            lastDay.tokenAmount.colorGradientPreset = uncollectedAmountTextColor;
            lastDay.xpAmount.colorGradientPreset = uncollectedAmountTextColor;
            lastDay.button.enabled = false;
            lastDay.button.gameObject.transform.localScale = new Vector3(1, 1, 1);
            lastDay.titleLineImage.sprite = defaultTitleLine;
            // Leaves input unblocked and any open streak bubble catcher hidden.
            SetInputBlockerState(false);

            streaksClickCatcher.gameObject.SetActive(false);
        }

        /// <summary>
        /// The base animator runs without being awaited, and after 100 ms the tick sounds start.
        /// The await therefore lasts about as long as the sound sequence.
        /// </summary>
        protected override async Task ShowAnimation()
        {
            animator.ShowAnimation().FireAndForget();
            await Task.Delay(100);
            await PlayOpenClosePopupSounds();
        }

        /// <summary>
        /// Mirrors ShowAnimation for closing, with the same 100 ms lead and the same sound
        /// sequence.
        /// </summary>
        protected override async Task CloseAnimation()
        {
            animator.CloseAnimation().FireAndForget();
            await Task.Delay(100);
            await PlayOpenClosePopupSounds();
        }

        /// <summary>
        /// Fills both sections from Intent.DailyRewardData after base initialization; the two local
        /// functions share that data and run in this order.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            InitConsecutiveRewards();
            InitProgressiveRewards();

            // Data entries and card slots are matched by position, so
            // ConsecutiveDailyRewardData.Days needs at least days.Count entries.
            void InitConsecutiveRewards()
            {
                // Only the card marked IsToday becomes clickable and enlarged; every other card
                // keeps the disabled button and scale 1 from ResetState.
                for (var i = 0; i < days.Count; i++)
                {
                    days[i].title.text = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].IsToday
                        ? "Today"
                        : $"Day {Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].DayNumber}";
                    if (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].IsToday)
                    {
                        days[i].button.enabled = true;
                        days[i].button.gameObject.transform.localScale = localScaleForToday;
                    }

                    days[i].glow.SetActive(Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].IsToday);

                    // The icon, amount text and amount color come from Rewards[0] only, so any
                    // further rewards for that day are not shown on a regular card.
                    switch (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].Rewards[0].Type)
                    {
                        // Cash and BonusCash share the cash icon and are both formatted as Cash.
                        case RewardType.Cash:
                        case RewardType.BonusCash:
                            days[i].cashIcon.SetActive(true);
                            days[i].amount.text = RewardType.Cash.GetHumanizedBalanceAmountText(Intent.DailyRewardData
                                .ConsecutiveDailyRewardData.Days[i].Rewards[0].Amount);
                            // Pending uses the uncollected gradient, and Collected or Rejected
                            // uses the collected one.
                            days[i].amount.colorGradientPreset = Intent.DailyRewardData
                                                                     .ConsecutiveDailyRewardData.Days[i].Status ==
                                                                 DailyRewardProgressStatus.Pending
                                ? uncollectedCashAmountTextColor
                                : collectedCashAmountTextColor;
                            break;
                        case RewardType.VirtualCurrency:
                            days[i].tokenIcon.SetActive(true);
                            days[i].amount.text = RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(Intent.DailyRewardData
                                .ConsecutiveDailyRewardData.Days[i].Rewards[0].Amount);
                            days[i].amount.colorGradientPreset = Intent.DailyRewardData
                                                                     .ConsecutiveDailyRewardData.Days[i].Status ==
                                                                 DailyRewardProgressStatus.Pending
                                ? uncollectedAmountTextColor
                                : collectedAmountTextColor;
                            break;
                        case RewardType.Xp:
                            days[i].xpIcon.SetActive(true);
                            // decimal.ToInt32 truncates toward zero, so an amount of 12.7 shows as
                            // "+12%".
                            days[i].amount.text = $"+{decimal.ToInt32(Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].Rewards[0].Amount)}%";
                            days[i].amount.colorGradientPreset = Intent.DailyRewardData
                                                                     .ConsecutiveDailyRewardData.Days[i].Status ==
                                                                 DailyRewardProgressStatus.Pending
                                ? uncollectedAmountTextColor
                                : collectedAmountTextColor;
                            break;
                    }

                    // Pending keeps a plain look, or the today background for the current day.
                    // Collected shows a check icon and a today-specific background and line if
                    // current. Rejected shows the suspended icon on the collected background.
                    switch (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].Status)
                    {
                        case DailyRewardProgressStatus.Pending:
                            days[i].background.sprite = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i]
                                .IsToday
                                ? todayBackground
                                : defaultBackground;
                            days[i].titleLineImage.sprite = defaultTitleLine;
                            days[i].status.gameObject.SetActive(false);
                            break;
                        case DailyRewardProgressStatus.Collected:
                            days[i].background.sprite = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i]
                                .IsToday
                                ? todayCollectedBackground
                                : collectedPrizeBackground;
                            days[i].status.sprite = collectedStatusIcon;
                            days[i].titleLineImage.sprite = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i]
                                .IsToday
                                ? todayCollectedTitleLine
                                : defaultTitleLine;
                            days[i].status.gameObject.SetActive(true);
                            break;
                        case DailyRewardProgressStatus.Rejected:
                            days[i].background.sprite = collectedPrizeBackground;
                            days[i].status.sprite = suspendedStatusIcon;
                            days[i].titleLineImage.sprite = defaultTitleLine;
                            days[i].status.gameObject.SetActive(true);
                            break;
                    }

                    // The tooltip appears only on today's card, only for an unregistered user, and
                    // only when any reward of that day is Cash or BonusCash.
                    if (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].IsToday &&
                        !LazySingleton<UserManager>.Instance.UserData.IsRegistered)
                    {
                        if (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[i].Rewards.Any(currentDayReward =>
                            {
                                return currentDayReward.Type == RewardType.Cash ||
                                       currentDayReward.Type == RewardType.BonusCash;
                            }))
                        {
                            days[i].tooltip.SetActive(true);
                        }
                    }
                }

                // The final card always reads Days[^1], the last entry of the data list, whatever
                // days.Count is.
                lastDay.glow.SetActive(Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].IsToday);
                lastDay.title.text = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].IsToday
                    ? "Today"
                    : $"Day {Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].DayNumber}";
                // As with the regular cards, only a current final day gets an enabled button and
                // the enlarged scale.
                if (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].IsToday)
                {
                    lastDay.button.enabled = true;
                    lastDay.button.gameObject.transform.localScale = localScaleForToday;
                    lastDay.titleLineImage.sprite = todayCollectedTitleLine;
                    lastDay.background.sprite = todayBackground;
                }

                // The final card shows all three reward kinds at once, each taken from the first
                // reward of that kind; cash accepts either Cash or BonusCash.
                lastDay.cashAmount.text = RewardType.Cash.GetHumanizedBalanceAmountText(
                    Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].Rewards
                        .FirstOrDefault(dayData =>
                        {
                            return dayData.Type == RewardType.Cash || dayData.Type == RewardType.BonusCash;
                        }).Amount);
                lastDay.tokenAmount.text = RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(
                    Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].Rewards
                        .FirstOrDefault(dayData => { return dayData.Type == RewardType.VirtualCurrency; })
                        .Amount);
                // Truncated to an int before formatting, so an XP amount of 25.9 is shown as "+
                // 25%".
                lastDay.xpAmount.text =
                    $"+ {decimal.ToInt32(Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].Rewards.FirstOrDefault(dayData => { return dayData.Type == RewardType.Xp; }).Amount)}%";

                var isLastDayCurrent = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].IsToday;
                switch (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].Status)
                {
                    case DailyRewardProgressStatus.Pending:
                        lastDay.background.sprite = isLastDayCurrent ? todayBackground : defaultBackground;
                        lastDay.status.gameObject.SetActive(false);
                        lastDay.titleLineImage.sprite = defaultTitleLine;
                        lastDay.cashAmount.colorGradientPreset = uncollectedCashAmountTextColor;
                        lastDay.tokenAmount.colorGradientPreset = uncollectedAmountTextColor;
                        lastDay.xpAmount.colorGradientPreset = uncollectedAmountTextColor;
                        break;
                    case DailyRewardProgressStatus.Collected:
                        lastDay.background.sprite = isLastDayCurrent
                            ? todayCollectedBackground
                            : collectedPrizeBackground;
                        lastDay.status.sprite = collectedStatusIcon;
                        lastDay.status.gameObject.SetActive(true);
                        lastDay.titleLineImage.sprite = isLastDayCurrent
                            ? todayCollectedTitleLine
                            : defaultTitleLine;
                        lastDay.cashAmount.colorGradientPreset = collectedCashAmountTextColor;
                        lastDay.tokenAmount.colorGradientPreset = collectedAmountTextColor;
                        lastDay.xpAmount.colorGradientPreset = collectedAmountTextColor;
                        break;
                    // Unlike a regular card, a rejected final day keeps the today background when
                    // it is the current day, while its amounts still switch to the collected
                    // gradients.
                    case DailyRewardProgressStatus.Rejected:
                        lastDay.background.sprite = isLastDayCurrent ? todayBackground : collectedPrizeBackground;
                        lastDay.status.sprite = suspendedStatusIcon;
                        lastDay.status.gameObject.SetActive(true);
                        lastDay.titleLineImage.sprite = defaultTitleLine;
                        lastDay.cashAmount.colorGradientPreset = collectedCashAmountTextColor;
                        lastDay.tokenAmount.colorGradientPreset = collectedAmountTextColor;
                        lastDay.xpAmount.colorGradientPreset = collectedAmountTextColor;
                        break;
                }

                // Same tooltip rule as the regular cards: current final day, unregistered user,
                // and at least one Cash or BonusCash reward.
                if (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].IsToday &&
                    !LazySingleton<UserManager>.Instance.UserData.IsRegistered)
                {
                    if (Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[^1].Rewards.Any(currentDayReward =>
                    {
                        return currentDayReward.Type == RewardType.Cash ||
                               currentDayReward.Type == RewardType.BonusCash;
                    }))
                    {
                        lastDay.tooltip.SetActive(true);
                    }
                }
            }

            // Shows the progress day number, builds one label per streak prize, and positions the
            // slider between the first and last progressive day numbers.
            void InitProgressiveRewards()
            {
                currentDayText.text = Intent.DailyRewardData.ProgressiveDailyRewardData.ProgressDay.ToString();
                // Sorts the data list in place, so later lookups such as the FindIndex in
                // ShowDailyProgressIncrease see the same sorted order.
                Intent.DailyRewardData.ProgressiveDailyRewardData.Days.Sort((lDay, rDay) =>
                {
                    return lDay.DayNumber.CompareTo(rDay.DayNumber);
                });
                for (var i = 0; i < streakPrizes.Count; i++)
                {
                    // Prize i reads Days[i + 1], so after sorting Days[0] feeds only the slider
                    // minimum. With three prizes, Days[1] to Days[3] are used and the list needs
                    // at least four entries.
                    var dayNumber = i + 1;
                    streakPrizes[i].SetPrizeImage(Intent.DailyRewardData.ProgressiveDailyRewardData.Days[dayNumber]
                                                      .Status ==
                                                  DailyRewardProgressStatus.Collected);
                    streakPrizes[i].SetDayAmount(Intent.DailyRewardData.ProgressiveDailyRewardData.Days[dayNumber]
                        .DayNumber);
                    var cashReward = Intent.DailyRewardData.ProgressiveDailyRewardData.Days[dayNumber].Rewards
                        .FirstOrDefault(reward => { return reward.Type == RewardType.Cash; });
                    var bonusReward = Intent.DailyRewardData.ProgressiveDailyRewardData.Days[dayNumber].Rewards
                        .FirstOrDefault(reward => { return reward.Type == RewardType.BonusCash; });
                    var tokensReward = Intent.DailyRewardData.ProgressiveDailyRewardData.Days[dayNumber].Rewards
                        .FirstOrDefault(reward => { return reward.Type == RewardType.VirtualCurrency; });
                    var xpReward = Intent.DailyRewardData.ProgressiveDailyRewardData.Days[dayNumber].Rewards
                        .FirstOrDefault(reward => { return reward.Type == RewardType.Xp; });
                    var text = "";
                    // A Cash entry is taken before a BonusCash one even when its amount is zero,
                    // because ?? only falls through on a missing entry, and a day with neither
                    // gives 0.
                    var rewardCashAmount = cashReward?.Amount
                                           ?? bonusReward?.Amount
                                           ?? 0;
                    var rewardTokenAmount = tokensReward?.Amount ?? 0;
                    var rewardXpAmount = xpReward?.Amount ?? 0;
                    // Prizes already showing the opened sprite get their button disabled so they
                    // cannot be clicked.
                    if (streakPrizes[i].IsPrizeCollected())
                    {
                        streakPrizes[i].DisableButton();
                    }

                    // Parts with a zero amount are left out, and " + " is inserted only between
                    // parts that are present. For cash 0, tokens 500 and XP 10, the label is the
                    // token text, " + ", then the XP text.
                    if (rewardCashAmount != 0)
                    {
                        text += $"<color={GoldColor}>{RewardType.Cash.GetHumanizedBalanceAmountText(rewardCashAmount)}</color>";
                    }

                    if (rewardTokenAmount != 0)
                    {
                        if (!text.IsNullOrEmpty())
                        {
                            text += " + ";
                        }

                        text += RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(rewardTokenAmount, true);
                    }

                    if (rewardXpAmount != 0)
                    {
                        if (!text.IsNullOrEmpty())
                        {
                            text += " + ";
                        }

                        // Every "+" is stripped from the formatted XP text, so the only plus signs
                        // left in the label are the " + " separators.
                        text += RewardType.Xp.GetHumanizedBalanceAmountText(rewardXpAmount, true).Replace("+", "");
                    }

                    streakPrizes[i].SetRewardAmount(text);
                }

                // The minimum is the smallest day number and the maximum is one past the largest,
                // so days 1 to 30 give a range of 1 to 31.
                progressSlider.minValue = Intent.DailyRewardData.ProgressiveDailyRewardData.Days[0].DayNumber;
                progressSlider.maxValue = Intent.DailyRewardData.ProgressiveDailyRewardData.Days[^1].DayNumber + 1;

                SetProgressSliderValue();
            }
        }

        /// <summary>
        /// Recomputes the slider position from scratch by adding a weight for each day from 1 to
        /// ProgressDay; a ProgressDay of 0 or less leaves it at 0.
        /// </summary>
        private void SetProgressSliderValue()
        {
            var progressSliderValue = 0f;
            for (var i = 1; i <= Intent.DailyRewardData.ProgressiveDailyRewardData.ProgressDay; i++)
            {
                // Days 1, 8, 15, 22 and 29 add 2 and days 9, 16 and 23 add 3, with continue
                // skipping the default step. Every other day adds 0.6, so ProgressDay 9 gives 2 +
                // 6 × 0.6 + 2 + 3 = 10.6.
                switch (i)
                {
                    case 1:
                    case 8:
                    case 15:
                    case 22:
                    case 29:
                        progressSliderValue += 2f;
                        continue;
                    case 9:
                    case 16:
                    case 23:
                        progressSliderValue += 3f;
                        continue;
                }

                progressSliderValue += 0.6f;
            }

            progressSlider.value = progressSliderValue;
        }

        /// <summary>
        /// Removes the collect listeners so the card cannot be collected twice during the
        /// animation. The collected text colors are applied from the animator's callback rather
        /// than straight away.
        /// </summary>
        public virtual async Task ShowCollectedDayAnimation(int dayNumber)
        {
            RemoveButtonClickListeners();
            SetInputBlockerState(false);
            // Day 7 always means the final card; for any other number, day 3 for example uses
            // days[2].
            var animator = dayNumber == 7 ? lastDay.animator : days[dayNumber - 1].animator;
            var isLastDay = dayNumber == 7;
            await animator.ShowDayCollectAnimation(() =>
            {
                UpdateTextColor(dayNumber, isLastDay);
            });
        }

        /// <summary>
        /// Sets the collected gradients on the given card. The final card changes all three
        /// amounts, and a regular card picks the cash or standard gradient from its first reward's
        /// type, as Initialize does.
        /// </summary>
        private void UpdateTextColor(int dayNumber, bool isLastDay)
        {
            if (isLastDay)
            {
                lastDay.cashAmount.colorGradientPreset = collectedCashAmountTextColor;
                lastDay.tokenAmount.colorGradientPreset = collectedAmountTextColor;
                lastDay.xpAmount.colorGradientPreset = collectedAmountTextColor;
            }
            else
            {
                var rewardType = Intent.DailyRewardData.ConsecutiveDailyRewardData.Days[dayNumber - 1].Rewards[0].Type;
                if (rewardType == RewardType.Cash || rewardType == RewardType.BonusCash)
                {
                    days[dayNumber - 1].amount.colorGradientPreset = collectedCashAmountTextColor;
                }
                else
                {
                    days[dayNumber - 1].amount.colorGradientPreset = collectedAmountTextColor;
                }
            }
        }

        /// <summary>
        /// The local animator is the card's Animator and is enabled before being handed to
        /// this.animator, the popup's own animator, which plays the pop.
        /// </summary>
        public virtual async void ShowDayPopAnimation(int dayNumber)
        {
            var animator = dayNumber == 7 ? lastDay.animator : days[dayNumber - 1].animator;
            animator.enabled = true;
            await this.animator.ShowDayPopAnimation(animator);
        }

        /// <summary>
        /// Uses the same day-7 rule as the other per-day methods to find which card's pop to stop.
        /// </summary>
        public virtual void StopDayPopAnimation(int dayNumber)
        {
            var animator = dayNumber == 7 ? lastDay.animator : days[dayNumber - 1].animator;
            animator.StopDayPopAnimation();
        }

        /// <summary>
        /// Marks the card as skipped by setting the suspended icon before the animation plays, then
        /// applies collected text colors from the animator's callback.
        /// </summary>
        public virtual async Task ShowSkipDayAnimation(int dayNumber)
        {
            RemoveButtonClickListeners();
            var isLastDay = dayNumber == 7;
            var animator = dayNumber == 7 ? lastDay.animator : days[dayNumber - 1].animator;
            if (isLastDay)
            {
                lastDay.status.sprite = suspendedStatusIcon;
            }
            else
            {
                days[dayNumber - 1].status.sprite = suspendedStatusIcon;
            }

            await animator.ShowSkipDayAnimation(() =>
            {
                UpdateTextColor(dayNumber, isLastDay);
            });
        }

        public void SetInputBlockerState(bool state)
        {
            inputBlocker.SetActive(state);
        }

        /// <summary>
        /// Animates one day's step on top of the current slider value, using the same weights as
        /// SetProgressSliderValue, so after day 8 the value grows by 2.
        /// </summary>
        private async Task IncrementProgressSlider(int dayNumber, CancellationToken cancellationToken)
        {
            var newProgress = progressSlider.value;
            switch (dayNumber)
            {
                case 1:
                case 8:
                case 15:
                case 22:
                case 29:
                    newProgress += 2f;
                    break;
                case 9:
                case 16:
                case 23:
                    newProgress += 3f;
                    break;
                default:
                    newProgress += 0.6f;
                    break;
            }

            // Each callback lerps from the slider's current value rather than a fixed start, so
            // the slider eases toward newProgress and reaches it exactly whenever tValue is 1.
            await TaskHelper.ProgressInTime(1f,
                tValue =>
                {
                    var lastValue = Mathf.Lerp(progressSlider.value, newProgress, tValue);
                    progressSlider.value = lastValue;
                }, true, cancellationToken
            );
        }

        /// <summary>
        /// Shows the next progress day number and animates the slider for it. When
        /// currentProgressiveDay is given, it also opens and highlights the matching streak prize.
        /// Intent's ProgressDay itself is read here but not changed.
        /// </summary>
        public async Task ShowDailyProgressIncrease(
            DailyRewardResponse.ProgressiveDailyRewardDay currentProgressiveDay,
            CancellationToken cancellationToken
        )
        {
            var newDay = Intent.DailyRewardData.ProgressiveDailyRewardData.ProgressDay + 1;
            currentDayText.text = newDay.ToString();
            await IncrementProgressSlider(newDay, cancellationToken);

            if (currentProgressiveDay != null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The minus one undoes the i + 1 offset used in InitProgressiveRewards, so data
                // index 3 maps to streakPrizes[2].
                var progressiveDayIndex =
                    Intent.DailyRewardData.ProgressiveDailyRewardData.Days.FindIndex(x => { return x.DayNumber == currentProgressiveDay.DayNumber; }) - 1;
                // The prize grows toward 1.25 over 0.2 s, then opens with a glow and a sound,
                // settles toward 1.2 over 0.05 s, and has its glow faded toward 0.3 alpha over 0.7
                // s before the glow is hidden.
                await TaskHelper.ProgressInTime(0.2f, 
                    tValue =>
                    {
                        streakPrizes[progressiveDayIndex].PrizeGo.transform.localScale =
                            Vector3.Lerp(streakPrizes[progressiveDayIndex].PrizeGo.transform.localScale,
                                new Vector3(1.25f, 1.25f, 1), tValue);
                    }, true, cancellationToken
                );
                MonoSingleton<DailyRewardAudioPlaybackManager>.Instance.PlayShowProgressionReward();
                streakPrizes[progressiveDayIndex].SetGlowActive(true);
                // Once the opened sprite is set, IsPrizeCollected reports true for this prize from
                // here on.
                streakPrizes[progressiveDayIndex].SetPrizeImage(true);
                await TaskHelper.ProgressInTime(0.05f,
                    tValue =>
                    {
                        streakPrizes[progressiveDayIndex].PrizeGo.transform.localScale =
                            Vector3.Lerp(streakPrizes[progressiveDayIndex].PrizeGo.transform.localScale,
                                new Vector3(1.2f, 1.2f, 1), tValue);
                    }, true, cancellationToken
                );
                await TaskHelper.ProgressInTime(0.7f,
                    tValue =>
                    {
                        streakPrizes[progressiveDayIndex].GlowCg.alpha =
                            Mathf.Lerp(streakPrizes[progressiveDayIndex].GlowCg.alpha, 0.3f, tValue);
                    }, true, cancellationToken
                );
                streakPrizes[progressiveDayIndex].SetGlowActive(false);
            }
        }

        /// <summary>
        /// Plays one tick per card, regular cards plus the final one, 100 ms apart, so six regular
        /// cards give seven ticks over about 700 ms.
        /// </summary>
        private async Task PlayOpenClosePopupSounds()
        {
            for (var i = 0; i < days.Count + 1; i++)
            {
                await Task.Delay(100);
                MonoSingleton<DailyRewardAudioPlaybackManager>.Instance.PlayShowDay();
            }
        }

        /// <summary>
        /// Detaches only the collect handlers; the streak catcher and prize listeners are left in
        /// place.
        /// </summary>
        private void RemoveButtonClickListeners()
        {
            bottomTextButton.onClick.RemoveListener(OnCollectClick);
            foreach (var day in days)
            {
                day.button.onClick.RemoveListener(OnCollectClick);
            }

            lastDay.button.onClick.RemoveListener(OnCollectClick);
        }

        private void OnCollectClick()
        {
            OnCollectClicked.Invoke();
        }

        /// <summary>
        /// Cancelling makes the pending delay in OnProgressiveDailyRewardClicked throw, so the
        /// automatic hide is skipped and the bubbles close here instead.
        /// </summary>
        private void OnStreaksClickCatcherClicked()
        {
            _ctsProgressiveReward?.Cancel();
            HideStreakBubbles();
        }

        /// <summary>
        /// Sends the hide request to every prize; ShowBubbleAnimation returns at once for prizes
        /// whose bubble is already inactive.
        /// </summary>
        private void HideStreakBubbles()
        {
            streaksClickCatcher.gameObject.SetActive(false);
            foreach (var streakPrize in streakPrizes)
            {
                streakPrize.ShowBubbleAnimation(false);
            }
        }

        /// <summary>
        /// Inspector-wired references for one regular day card, which has a single amount text and
        /// one icon per reward kind.
        /// </summary>
        [Serializable]
        public class Day
        {
            [SerializeField]
            public TextMeshProUGUI title;
            [SerializeField]
            public TextMeshProUGUI amount;
            [SerializeField]
            public GameObject tokenIcon;
            [SerializeField]
            public GameObject cashIcon;
            [SerializeField]
            public GameObject xpIcon;
            [SerializeField]
            public GameObject glow;
            [SerializeField]
            public Image status;
            [SerializeField]
            public Image background;
            [SerializeField]
            public GameObject tooltip;
            [SerializeField]
            public Button button;
            [SerializeField]
            public Image titleLineImage;
            [SerializeField]
            public Animator animator;
        }

        /// <summary>
        /// Inspector-wired references for the final card, which shows cash, token and XP amounts
        /// side by side.
        /// </summary>
        [Serializable]
        public class LastDay
        {
            [SerializeField]
            public TextMeshProUGUI title;
            [SerializeField]
            public TextMeshProUGUI tokenAmount;
            [SerializeField]
            public TextMeshProUGUI cashAmount;
            [SerializeField]
            public TextMeshProUGUI xpAmount;
            [SerializeField]
            public GameObject glow;
            [SerializeField]
            public Image status;
            [SerializeField]
            public Image background;
            [SerializeField]
            public GameObject tooltip;
            [SerializeField]
            public Button button;
            [SerializeField]
            public Image titleLineImage;
            [SerializeField]
            public Animator animator;
        }

        /// <summary>
        /// One streak prize on the progress track: a clickable chest-like image that is closed or
        /// opened, a day label, a reward bubble and a glow used by ShowDailyProgressIncrease.
        /// </summary>
        [Serializable]
        public class StreakPrize
        {
            [SerializeField]
            private Button prizeButton;
            [SerializeField]
            private TextMeshProUGUI dayAmountText;
            [SerializeField]
            private Image prizeImage;
            [SerializeField]
            private TextMeshProUGUI rewardAmount;
            [SerializeField]
            private TextMeshProUGUI rewardAmountMimic;
            [SerializeField]
            private GameObject mimicTextGo;
            [SerializeField]
            private RectTransform bubbleRectTransform;
            [SerializeField]
            private GameObject prizeGo;
            [SerializeField]
            private GameObject glowGo;
            [SerializeField]
            private CanvasGroup glowCg;
            [SerializeField]
            private Sprite closedPrizeSprite;
            [SerializeField]
            private Sprite openedPrizeSprite;

            public Button PrizeButton => prizeButton;
            public GameObject PrizeGo => prizeGo;
            public CanvasGroup GlowCg => glowCg;

            /// <summary>
            /// Writes both text fields so that the mimic text shown in the bubble always matches
            /// the main reward label.
            /// </summary>
            public void SetRewardAmount(string text)
            {
                rewardAmountMimic.text = text;
                rewardAmount.text = text;
            }

            public void SetDayAmount(int amount)
            {
                dayAmountText.text = amount.ToString();
            }

            public void SetPrizeImage(bool isOpened)
            {
                prizeImage.sprite = isOpened ? openedPrizeSprite : closedPrizeSprite;
            }

            /// <summary>
            /// Collected state is not stored separately; it is true only while the image holds the
            /// opened sprite reference.
            /// </summary>
            public bool IsPrizeCollected()
            {
                return prizeImage.sprite == openedPrizeSprite;
            }

            public void DisableButton()
            {
                prizeButton.enabled = false;
            }

            /// <summary>
            /// mimicTextGo's active state serves as the bubble's visible flag, and a call that asks
            /// for the current state returns straight away.
            /// </summary>
            public async void ShowBubbleAnimation(bool isActive)
            {
                if (mimicTextGo.activeSelf == isActive)
                {
                    return;
                }

                float firstStepTime;
                float secondStepTime;
                Vector3 firstStepScale;
                Vector3 secondStepScale;
                // Showing starts from zero scale and overshoots to 1.1 in 0.3 s, then settles to 1
                // in 0.1 s. Hiding overshoots to 1.1 in 0.1 s, then shrinks to zero in 0.3 s.
                if (isActive)
                {
                    firstStepTime = 0.3f;
                    secondStepTime = 0.1f;
                    firstStepScale = new Vector3(1.1f, 1.1f, 1.1f);
                    secondStepScale = Vector3.one;
                    bubbleRectTransform.localScale = Vector3.zero;
                    mimicTextGo.SetActive(true);
                }
                else
                {
                    firstStepTime = 0.1f;
                    secondStepTime = 0.3f;
                    firstStepScale = new Vector3(1.1f, 1.1f, 1.1f);
                    secondStepScale = Vector3.zero;
                }

                await TaskHelper.ProgressInTime(firstStepTime,
                    tValue =>
                    {
                        bubbleRectTransform.localScale =
                            Vector3.Lerp(bubbleRectTransform.localScale, firstStepScale, tValue);
                    }, true
                );
                await TaskHelper.ProgressInTime(secondStepTime,
                    tValue =>
                    {
                        bubbleRectTransform.localScale =
                            Vector3.Lerp(bubbleRectTransform.localScale, secondStepScale, tValue);
                    }, true
                );
                // On hide, the text object is turned off only after the shrink finishes, so the
                // bubble stays visible during the animation.
                if (!isActive)
                {
                    mimicTextGo.SetActive(false);
                }
            }

            public void SetGlowActive(bool isActive)
            {
                glowGo.SetActive(isActive);
            }
        }
    }
}
