using System;
using System.Collections.Generic;

namespace IxbeLor.Core.Timing
{
    /// <summary>
    /// Runs timers on the frames of its owner (<see cref="TimeManager"/>).
    /// </summary>
    public class TimerRunner : ITimerRunner
    {
        private readonly List<BaseTimer> _timers = new List<BaseTimer>();
        private float _lastDeltaTime;
        private float _lastUnscaledDeltaTime;

        public Timer FireTimer(float time, Action<BaseTimer> callback, bool repeating = false, float firstCycleTime = 0f, bool ignoreTimescale = false, bool ignoreAppPause = false)
        {
            var timer = new Timer(time, callback, repeating, firstCycleTime, ignoreTimescale, ignoreAppPause);
            _timers.Add(timer);
            return timer;
        }

        public void Cleanup()
        {
            // Stopping before clearing lets anything holding a timer see it as stopped.
            foreach (var timer in _timers)
            {
                timer.Stop();
            }

            _timers.Clear();
        }

        /// <summary>Runs the timers now without advancing time: drops the stopped ones.</summary>
        public void ForceUpdate()
        {
            _timers.RemoveAll(timer => timer.IsStopped);
        }

        public void Update(float deltaTime, float unscaledDeltaTime)
        {
            _lastDeltaTime = deltaTime;
            _lastUnscaledDeltaTime = unscaledDeltaTime;

            // Iterates a copy, so callbacks may start new timers. Those first advance on the next
            // update.
            foreach (var timer in _timers.ToArray())
            {
                timer.Advance(timer.IgnoreTimescale ? unscaledDeltaTime : deltaTime);
            }

            // Removal happens only after the pass. This includes timers stopped by another timer's
            // callback.
            _timers.RemoveAll(timer => timer.IsStopped);
        }

        /// <summary>The app was in the background for this long: timers that count app pauses catch up.</summary>
        public void AddPausedTime(float seconds)
        {
            foreach (var timer in _timers.ToArray())
            {
                if (!timer.IgnoreAppPause)
                {
                    // The whole background time arrives as one delta. A fresh repeating 1 s timer
                    // fires three times for 3.5 s away. Paused timers do not move.
                    timer.Advance(seconds);
                }
            }

            _timers.RemoveAll(timer => timer.IsStopped);
        }
    }
}
