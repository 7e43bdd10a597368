using System;
using IxbeLor.Core.Common;
using UnityEngine;

namespace IxbeLor.Core.Timing
{
    /// <summary>
    /// Runs the app's timers each frame and formats remaining times.
    /// </summary>
    public class TimeManager : MonoSingleton<TimeManager>
    {
        public ITimerRunner TimerRunner => _timerRunner;

        private readonly TimerRunner _timerRunner = new TimerRunner();
        private DateTime? _pauseStartTime;

        private void Update()
        {
            // Both deltas are passed, so each timer picks scaled or unscaled time itself.
            _timerRunner.Update(UnityEngine.Time.deltaTime, UnityEngine.Time.unscaledDeltaTime);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // Frame deltas do not cover time spent in the background, so it is measured with
                // the UTC clock.
                _pauseStartTime = DateTime.UtcNow;
                return;
            }

            // A resume without a recorded pause adds nothing.
            if (_pauseStartTime.HasValue)
            {
                _timerRunner.AddPausedTime((float)(DateTime.UtcNow - _pauseStartTime.Value).TotalSeconds);
                _pauseStartTime = null;
            }
        }

        private void OnDestroy()
        {
            _timerRunner.Cleanup();
        }

        public static string GetTimeDefaultFormatted(TimeSpan time, bool showZeroHours = true, string format = @"mm\:ss", bool durationInwords = false)
        {
            return GetTimeDefaultFormatted(time.TotalSeconds, showZeroHours, format, durationInwords);
        }

        /// <summary>
        /// The time as "hh:" + format (hours shown when there are any, or when showZeroHours), or in words ("2d 3h", "3h 5m", "4m 10s").
        /// </summary>
        public static string GetTimeDefaultFormatted(double seconds, bool showZeroHours = true, string format = @"mm\:ss", bool durationInwords = false)
        {
            // Fractions are dropped and negatives shown as zero. For example, 59.9 s gives
            // 00:00:59 with the defaults.
            var time = TimeSpan.FromSeconds(Math.Max(0d, Math.Floor(seconds)));

            if (durationInwords)
            {
                if (time.Days > 0)
                {
                    return $"{time.Days}d {time.Hours}h";
                }

                return time.Hours > 0 ? $"{time.Hours}h {time.Minutes}m" : $"{time.Minutes}m {time.Seconds}s";
            }

            // TotalHours rather than Hours, so days fold into the hour count. For example, 26 h 5
            // m 3 s gives 26:05:03.
            var hours = (int)time.TotalHours;
            var formatted = time.ToString(format);
            return hours > 0 || showZeroHours ? $"{hours:00}:{formatted}" : formatted;
        }

        /// <summary>
        /// From a hundred hours on, the time as days and hours ("5d 12h"); below, as <see cref="GetTimeDefaultFormatted(double,bool,string,bool)"/>.
        /// </summary>
        public static string GetTimerDaysAndHoursFormatted(double seconds, bool showZeroHours = true, string format = @"mm\:ss")
        {
            var time = TimeSpan.FromSeconds(Math.Max(0d, Math.Floor(seconds)));
            // At exactly 100 hours this gives 4d 4h.
            return time.TotalHours >= 100
                ? $"{time.Days}d {time.Hours}h"
                : GetTimeDefaultFormatted(seconds, showZeroHours, format);
        }
    }
}
