/*
 * Starts timers through FireTimer. Its defaults give a single run with firstCycleTime 0 that
 * neither ignores timescale nor app pause; Cleanup and ForceUpdate act on the runner.
 */
using System;

namespace IxbeLor.Core.Timing
{
    public interface ITimerRunner 
    {
        Timer FireTimer(float time, Action<BaseTimer> callback, bool repeating = false, float firstCycleTime = 0f, bool ignoreTimescale = false, bool ignoreAppPause = false);

        void Cleanup();

        void ForceUpdate();
    }
}
