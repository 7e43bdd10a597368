/*
 * Counts down in ticks of tickTimeSec, reporting the time left after each delay, and then calls
 * endTimer. It calls endTimer even after cancellation, whose exception is caught and logged. With
 * 10 s and 3 s ticks it reports 7, 4, 1 and -2.
 */
namespace IxbeLor.Core.Utils {
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using UnityEngine;
    using Object = UnityEngine.Object;
    public static class TimerTask {
        public static async Task Run(long timeSec, int tickTimeSec, CancellationToken cancellationToken, Action<long> tickTimer, Action endTimer) {
            long timeLeft = timeSec;
            try {
                while (!cancellationToken.IsCancellationRequested && timeLeft > 0) {
                    await Task.Delay(tickTimeSec * 1000, cancellationToken);
                    timeLeft -= tickTimeSec;
                    tickTimer?.Invoke(timeLeft);
                }
            }
            catch (Exception e) {
                Debug.Log(e);
            }
            endTimer?.Invoke();
        }
    }
}
