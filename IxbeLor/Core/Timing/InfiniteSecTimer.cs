/*
 * Runs one shared loop that waits a second, increments SecondsSinceStart and raises
 * OnSecondPassed, until the token given to Start is cancelled. A call to Start while the loop runs
 * is ignored. The flag is cleared in finally, so Start can run the loop again after cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeLor.Core.Timing
{
    /// <summary>
    /// An app-wide ticker: raises <see cref="OnSecondPassed"/> once a second until its token is cancelled.
    /// </summary>
    public static class InfiniteSecTimer
    {
        public static event Action OnSecondPassed;

        public static int SecondsSinceStart { get; private set; }

        private static bool _isRunning;

        public static async void Start(CancellationToken cancellationToken)
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            SecondsSinceStart = 0;
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Cancelling during the delay throws OperationCanceledException, which is
                    // caught below, so the loop ends without counting a partial second.
                    await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                    SecondsSinceStart++;
                    OnSecondPassed?.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _isRunning = false;
            }
        }
    }
}
