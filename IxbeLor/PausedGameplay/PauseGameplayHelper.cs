/*
 * Tracks the pause state of one tournament game, keyed by an id that is reused as the notification
 * id. On app pause, it acts only if a default pause time was given and the game is not already
 * paused. In that case it opens the pause popup with a countdown and schedules a local reminder
 * notification; on app resume it removes that notification. The popup's timer updates feed
 * CurrentPauseTimeLeft. Resume clears IsGamePaused and calls onResume, while timer end calls
 * onTimerEnd directly.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.PausedGameplay.Controllers;
using UnityEngine;

namespace IxbeLor.PausedGameplay
{
    public class PauseGameplayHelper
    {
        /// <summary>
        /// This is the last remaining time reported by the popup timer, truncated from double to
        /// long by the cast.
        /// </summary>
        public long CurrentPauseTimeLeft { get; private set; }
        public bool IsGamePaused { get; private set; }

        private readonly string _id;
        /// <summary>
        /// A null value turns off the automatic pause in OnAppPause; PauseTournamentGame can still
        /// be called directly.
        /// </summary>
        private readonly long? _defaultPauseTimeLeft;
        private readonly Action _onTimerEnd;
        private readonly Action _onResume;

        public PauseGameplayHelper(string id, long? defaultPauseTimeLeft, Action onTimerEnd, Action onResume)
        {
            _id = id;
            _defaultPauseTimeLeft = defaultPauseTimeLeft;
            _onTimerEnd = onTimerEnd;
            _onResume = onResume;
        }

        public void OnAppPause()
        {
            // The IsGamePaused check stops repeated pause events from opening a second popup and
            // scheduling a second notification.
            if (_defaultPauseTimeLeft.HasValue && !IsGamePaused)
            {
                var timeLeft = _defaultPauseTimeLeft.Value;
                PauseTournamentGame(timeLeft);
                SendScheduleNotification(timeLeft);
            }
        }

        public void OnAppResume()
        {
            NotificationManager.RemoveNotification(_id);
        }

        /// <summary>
        /// timeLeft is in seconds, and the end date is computed in UTC from the current time.
        /// </summary>
        public void PauseTournamentGame(long timeLeft)
        {
            IsGamePaused = true;

            PopupNavManager.Instance.ShowPopup<PausedGameplayPopupController>(new PausedGameplayPopupControllerIntent()
            {
                TimerEndDate = DateTime.UtcNow.AddSeconds(timeLeft),
                OnTimerEnd = _onTimerEnd,
                OnResumeClick = ResumeTournamentGame,
                OnTimerUpdate = time =>
                {
                    CurrentPauseTimeLeft = (long)time;
                }
            });
        }

        private void SendScheduleNotification(long timeLeft)
        {
            // The notification always fires 10 seconds after scheduling, so the text subtracts
            // those 10 seconds from timeLeft.
            const int CheckTimeOffset = 10;
            int scheduleTime = (int)TimeSpan.FromSeconds(CheckTimeOffset).TotalSeconds;
            int notificationScheduleMinutes;
            // Only the minutes component of the TimeSpan is used. For example, timeLeft 300 gives
            // 290 s, which is 4 min 50 s, so the value is 4. A timeLeft of 5 gives -5 s, the
            // component is 0, and the value is clamped to 1.
            int minutesLeft = TimeSpan.FromSeconds(timeLeft - CheckTimeOffset).Minutes;
            notificationScheduleMinutes = minutesLeft < 1 ? 1 : minutesLeft;
            NotificationManager.SendNotification(new NotificationData()
            {
                Title = "Resume Game Now",
                Text = $"You have {notificationScheduleMinutes} min to return before your game is automatically submitted! ⏰",
                ScheduleTime = TimeSpan.FromSeconds(scheduleTime),
                Id = _id,
            });
        }

        /// <summary>
        /// This is the only place IsGamePaused is cleared; the timer-end path leaves it set.
        /// </summary>
        private void ResumeTournamentGame()
        {
            IsGamePaused = false;

            _onResume?.Invoke();
        }
    }
}
