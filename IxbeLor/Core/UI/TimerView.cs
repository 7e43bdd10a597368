/*
 * Shows a countdown to a given UTC end time in a text field. Init clamps the remaining time and
 * hands it to a countdown handler driven by the shared time manager's runner. It passes
 * SetTimerText as the handler's update callback, which formats the remaining seconds and forwards
 * them to an optional listener. The other methods pause, resume or stop that countdown and hide
 * the container.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Timing;
using TMPro;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    public class TimerView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private GameObject timerViewContainer;
        [SerializeField] private TimerFormat timerDisplayFormat;

        [Header("Timer Limit Settings")]
        [SerializeField] private int timerLimitValue = 365;
        [SerializeField] private TimerUnit timerLimitPeriod;
        [SerializeField] private bool isShowZeroHours = true;
        [SerializeField] private bool ignoreAppPause;
        [SerializeField] private string timerFormat = @"mm\:ss";

        private Action<double> _onTimerUpdatedAction;

        /// <summary>
        /// Reads from the countdown created by Init, so it can only be used after Init.
        /// </summary>
        public double RemainingTimeInSeconds => _cdh.RemainingTimeInSeconds;
        
        private CountDownHandler _cdh;

        public void Init(DateTime timerEndDate, Action onCountdownEndedAction = null,
            Action<double> onTimerUpdatedAction = null)
        {
            // the timerEndDate is set to the past, setting immediately to 00:00
            var timerDuration = timerEndDate - DateTime.UtcNow;
            // A past end time clamps to zero, and the limit caps long durations. With the default
            // 365 days, a two-year end date shows 364 days 23:59:59.
            timerDuration = timerDuration < TimeSpan.Zero ? TimeSpan.Zero : timerDuration;
            var maxTimerLimit = GetTimerLimitInSeconds();
            timerDuration = timerDuration > maxTimerLimit ? maxTimerLimit : timerDuration;

            _cdh = new CountDownHandler(MonoSingleton<TimeManager>.Instance.TimerRunner, timerDuration,
                SetTimerText, onCountdownEndedAction, ignoreAppPause);
            SetTimerText();
            timerViewContainer.SetActive(true);

            // Assigned after the first text update, so that update does not reach this new
            // callback.
            _onTimerUpdatedAction = onTimerUpdatedAction;
        }

        private void SetTimerText()
        {
            switch (timerDisplayFormat)
            {
                case TimerFormat.Default:
                    timerText.text = TimeManager.GetTimeDefaultFormatted(RemainingTimeInSeconds, isShowZeroHours,
                        timerFormat);
                    break;
                case TimerFormat.DaysAndHoursOverHundred:
                    timerText.text = TimeManager.GetTimerDaysAndHoursFormatted(RemainingTimeInSeconds, isShowZeroHours,
                        timerFormat);
                    break;
                // For any other format value the text is left unchanged, but the listener is still
                // called.
                default:
                    break;
            }

            _onTimerUpdatedAction?.Invoke(RemainingTimeInSeconds);
        }

        public void Pause()
        {
            _cdh?.Pause();
        }

        public void Resume()
        {
            _cdh.Resume();
        }

        public void DisableTimerView()
        {
            _cdh?.StopCountDown();
            timerViewContainer.SetActive(false);
        }

        public void DisableTimerViewImmediate()
        {
            _cdh?.StopCountDown();
            timerViewContainer.SetActive(false);
            // Also asks the shared runner to update at once, which DisableTimerView does not do.
            MonoSingleton<TimeManager>.Instance.TimerRunner.ForceUpdate();
        }

        private TimeSpan GetTimerLimitInSeconds()
        {
            // Unknown unit values fall back to days.
            var retValue = timerLimitPeriod switch
            {
                TimerUnit.Days => TimeSpan.FromDays(timerLimitValue),
                TimerUnit.Hours => TimeSpan.FromHours(timerLimitValue),
                TimerUnit.Minutes => TimeSpan.FromMinutes(timerLimitValue),
                TimerUnit.Seconds => TimeSpan.FromSeconds(timerLimitValue),
                _ => TimeSpan.FromDays(timerLimitValue),
            };

            // One second is taken off every unit except seconds. So 365 days becomes 31,535,999
            // seconds rather than 31,536,000.
            return timerLimitPeriod == TimerUnit.Seconds ? retValue : retValue.Add(TimeSpan.FromSeconds(-1));
        }

        private enum TimerUnit
        {
            Days,
            Hours,
            Minutes,
            Seconds,
        }
        
        private enum TimerFormat
        {
            Default,
            DaysAndHoursOverHundred,
        }
    }
}
