/*
 * Turns a duration into a countdown that ticks once per second. The handler keeps the remaining
 * seconds itself and is driven by a repeating one-second timer from the given runner. The
 * constructor schedules the first tick at the fractional remainder, so later ticks land on whole
 * seconds. Each tick subtracts that remainder or one second and calls the tick action. At zero it
 * stops the timer and calls the end action too. Pause and Resume pass through to the timer, and
 * StopCountDown ends the countdown early.
 */
using System;

namespace IxbeLor.Core.Timing
{
    /// <summary>
    /// Counts a duration down second by second on a timer runner: calls onTickAction each second and onTimeEndedAction at zero.
    /// </summary>
    public class CountDownHandler
    {
        public double RemainingTimeInSeconds => Math.Max(0d, _remainingTimeInSeconds);

        private readonly Action _onTickAction;
        private readonly Action _onTimeEndedAction;
        private readonly bool _shouldCallTimeEndedAction;
        private double _remainingTimeInSeconds;
        private Timer _timer;

        public CountDownHandler(ITimerRunner timerRunner, TimeSpan duration, Action onTickAction = null,
            Action onTimeEndedAction = null, bool ignoreAppPause = false, bool shouldCallTimeEndedAction = false)
        {
            _onTickAction = onTickAction;
            _onTimeEndedAction = onTimeEndedAction;
            _shouldCallTimeEndedAction = shouldCallTimeEndedAction;
            _remainingTimeInSeconds = Math.Max(0d, duration.TotalSeconds);

            // first tick on the next whole second, then every second
            var firstCycleTime = (float)(_remainingTimeInSeconds - Math.Floor(_remainingTimeInSeconds));
            // The timer ignores time scale. For 3.4 s the first cycle is about 0.4 s, so the ticks
            // leave 3, 2, 1 and then 0.
            _timer = timerRunner.FireTimer(1f, OnTimerTick, true, firstCycleTime > 0f ? firstCycleTime : 1f,
                true, ignoreAppPause);
            // For a zero or negative duration, the repeating timer just made is stopped and
            // replaced by a one-shot timer with a tiny length. The tick and end actions then
            // arrive on a later update instead of inside the constructor.
            if (_remainingTimeInSeconds <= 0d)
            {
                _timer.Stop();
                _timer = timerRunner.FireTimer(0.0001f, OnTimerTick, false, 0f, true, ignoreAppPause);
            }
        }

        public CountDownHandler(ITimerRunner timerRunner, float durationInSeconds, Action onTickAction = null,
            Action onTimeEndedAction = null, bool ignoreAppPause = false, bool shouldCallTimeEndedAction = false)
            : this(timerRunner, TimeSpan.FromSeconds(durationInSeconds), onTickAction, onTimeEndedAction, ignoreAppPause,
                shouldCallTimeEndedAction)
        {
        }

        public void Pause()
        {
            _timer?.Pause();
        }

        public void Resume()
        {
            _timer?.Resume();
        }

        /// <summary>Stops counting; the time-ended action runs only when the handler was made with shouldCallTimeEndedAction.</summary>
        public void StopCountDown()
        {
            // Returning early for a stopped timer keeps the end action from running a second time
            // after the countdown has already reached zero.
            if (_timer == null || _timer.IsStopped)
            {
                return;
            }

            _timer.Stop();
            if (_shouldCallTimeEndedAction)
            {
                _onTimeEndedAction?.Invoke();
            }
        }

        private void OnTimerTick(BaseTimer timer)
        {
            // Subtracts the fractional part, or one whole second when there is none. Rounding to
            // three places absorbs floating-point drift, so 3.4 - 0.4 comes out exactly 3 and the
            // next tick takes a full second rather than a tiny fraction.
            _remainingTimeInSeconds = Math.Round(_remainingTimeInSeconds - (_remainingTimeInSeconds % 1 > 0 ? _remainingTimeInSeconds % 1 : 1d), 3);
            if (_remainingTimeInSeconds <= 0d)
            {
                _remainingTimeInSeconds = 0d;
                timer.Stop();
                _onTickAction?.Invoke();
                _onTimeEndedAction?.Invoke();
                return;
            }

            _onTickAction?.Invoke();
        }
    }
}
