/*
 * Tracks a tournament game's remaining seconds across app pauses. On pause it opens a
 * paused-gameplay popup timed to end after the remaining seconds, and it schedules a local
 * notification keyed by the tournament ID. On resume it removes that notification. The popup's
 * timer updates write back into the remaining-seconds field, so a later pause starts from the
 * updated value.
 */
using System;
using Core.Navigation.Managers;
using JetBrains.Annotations;
using IxbeLor.Managers;
using IxbeLor.PausedGameplay.Controllers;

namespace Managers
{
    public class SolitairePauseGameplayHelper
    {
        private readonly Action _onTimerEnd;
        private readonly Action _onResume;
        private readonly string _tournamentId;

        public long TimeLeftSec => _timeLeftSec;
        
        private long _timeLeftSec;

        public SolitairePauseGameplayHelper(string tournamentId, long timeLeftSec, [CanBeNull] Action onTimerEnd,
            [CanBeNull] Action onResume)
        {
            _tournamentId = tournamentId;
            _timeLeftSec = timeLeftSec;
            _onTimerEnd = onTimerEnd;
            _onResume = onResume;
        }
        
        public void OnAppPause()
        {
            PauseTournamentGame(_timeLeftSec);
            SendScheduleNotification(_timeLeftSec);
        }

        public void OnAppResume()
        {
            NotificationManager.RemoveNotification(_tournamentId);
        }
        
        public void PauseTournamentGame(long timeLeft)
        {
            // The end date is taken from UTC now, so a timeLeft of 300 ends the popup timer five
            // minutes after the pause.
            var endDate = DateTime.UtcNow.AddSeconds(timeLeft);
            var intent = new PausedGameplayPopupControllerIntent
            {
                TimerEndDate = endDate,
                OnTimerEnd = _onTimerEnd,
                OnResumeClick = _onResume,
                OnTimerUpdate = (time) =>
                {
                    _timeLeftSec = (long)time;
                }
            };
            GameplayPopupNavManager.Instance.ShowPopup<PausedGameplayPopupController>(intent);
        }

        private void SendScheduleNotification(long timeLeft)
        {
            const int notifyBeforeSec = 10;

            // The minutes shown are the Minutes component of timeLeft minus 10 seconds, raised to
            // at least 1: 200 seconds gives 190, which shows as 3 min.
            var timeSpan = TimeSpan.FromSeconds(timeLeft - notifyBeforeSec);
            var min = timeSpan.Minutes;
            var minutes = min < 1 ? 1 : min;
            // The notification is scheduled 10 seconds out and reuses the tournament ID, so
            // OnAppResume can remove it.
            NotificationManager.SendNotification(new NotificationData
            {
                Title = "Resume Game Now",
                Text = $"You have {minutes} min to return before your game is automatically submitted! ⏰",
                ScheduleTime = new TimeSpan(0, 0, notifyBeforeSec),
                Id = _tournamentId
            });
        }
    }
}
