/*
 * Holds the state of one timer that an outside runner drives by calling Advance with each frame's
 * delta. Advance adds up elapsed time, fires the callback once per completed cycle and reports
 * whether the runner should keep the timer. The first cycle may have its own length, and every
 * later cycle lasts Time. Stop, Pause and Resume only set flags that Advance reads on its next
 * call. Timer is the concrete subclass that runners create.
 */
using System;

namespace IxbeLor.Core.Timing
{
    /// <summary>
    /// A timer run by an <see cref="ITimerRunner"/>: calls its callback when its time has passed (again and again when repeating).
    /// </summary>
    public abstract class BaseTimer
    {
        public float Time { get; }
        public bool IsRepeating { get; }
        public bool IgnoreTimescale { get; }
        public bool IgnoreAppPause { get; }
        public bool IsPaused { get; private set; }
        public bool IsStopped { get; private set; }
        public float ElapsedTime { get; private set; }
        public float RemainingTime => Math.Max(0f, _currentCycleTime - ElapsedTime);

        private readonly Action<BaseTimer> _callback;
        private float _currentCycleTime;

        protected BaseTimer(float time, Action<BaseTimer> callback, bool repeating, float firstCycleTime, bool ignoreTimescale, bool ignoreAppPause)
        {
            Time = time;
            IsRepeating = repeating;
            IgnoreTimescale = ignoreTimescale;
            IgnoreAppPause = ignoreAppPause;
            _callback = callback;
            // A firstCycleTime of zero or less means the first cycle uses the normal length; with
            // time 1 and firstCycleTime 0.4, the callback fires after 0.4 s and then every 1 s.
            _currentCycleTime = firstCycleTime > 0f ? firstCycleTime : time;
        }

        public void Stop()
        {
            IsStopped = true;
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>Advances the timer; returns false once it is done.</summary>
        internal bool Advance(float deltaTime)
        {
            if (IsStopped)
            {
                return false;
            }

            // A paused timer gains no elapsed time but returns true, so the runner keeps it in its
            // list.
            if (IsPaused)
            {
                return true;
            }

            ElapsedTime += deltaTime;
            // One call can fire several times when a large delta covers several cycles: with Time
            // 1 and 2.5 s added, it fires twice and keeps 0.5 s elapsed. Checking IsStopped lets a
            // callback that calls Stop end the loop.
            while (!IsStopped && ElapsedTime >= _currentCycleTime)
            {
                ElapsedTime -= _currentCycleTime;
                _callback?.Invoke(this);

                if (!IsRepeating)
                {
                    IsStopped = true;
                }
                else
                {
                    _currentCycleTime = Time;
                    // A repeating timer with a zero or negative length would loop without end, so
                    // the leftover time is dropped and no further callbacks run in this call.
                    if (_currentCycleTime <= 0f)
                    {
                        ElapsedTime = 0f;
                        break;
                    }
                }
            }

            return !IsStopped;
        }
    }

    public class Timer : BaseTimer
    {
        public Timer(float time, Action<BaseTimer> callback, bool repeating = false, float firstCycleTime = 0f, bool ignoreTimescale = false, bool ignoreAppPause = false)
            : base(time, callback, repeating, firstCycleTime, ignoreTimescale, ignoreAppPause)
        {
        }
    }
}
