/*
 * Base for view controllers that hand one result back to an awaiting caller. GetResult creates a
 * pending completion source, and the subclass settles it with Complete, Cancel or Fail, each of
 * which clears the field before settling the task. While a result is pending, later callers share
 * the same task; once it is settled, the next GetResult starts a fresh request.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public abstract class ViewControllerWithResult<TResult> : BaseViewController
    {
        /// <summary>
        /// Null when no request is pending; Complete, Cancel and Fail then log an error and settle
        /// nothing.
        /// </summary>
        private TaskCompletionSource<TResult> _resultSource;

        public Task<TResult> ResultTask => _resultSource?.Task;

        public async Task<TResult> GetResult(CancellationToken token)
        {
            // A second caller joins the pending request without registering its own token, so only
            // the first caller's token can cancel it.
            if (ResultTask != null)
            {
                return await ResultTask;
            }

            // Runs Cancel on the captured synchronization context when the token fires. It is
            // disposed in finally, so a token cancelled after the result arrives cannot cancel a
            // later request.
            var canceledEventRegistration = token.Register(Cancel, useSynchronizationContext: true);
            try
            {
                _resultSource = new TaskCompletionSource<TResult>();
                return await ResultTask;
            }
            finally
            {
                await canceledEventRegistration.DisposeAsync();
            }
        }

        protected void Complete(TResult result)
        {
            CheckResultSource();

            var source = _resultSource;
            // Cleared before TrySetResult because continuations may run synchronously inside it; a
            // continuation that calls GetResult again then gets a new request instead of the
            // settled task.
            _resultSource = null;
            source?.TrySetResult(result);
        }

        protected void Cancel()
        {
            CheckResultSource();

            var source = _resultSource;
            _resultSource = null;
            source?.TrySetCanceled();
        }

        protected void Fail(System.Exception e)
        {
            CheckResultSource();

            var source = _resultSource;
            _resultSource = null;
            source?.TrySetException(e);
        }

        private void CheckResultSource()
        {
            if (_resultSource is not null)
            {
                return;
            }

            LogDeprecatedImplementationError();
        }

        private void LogDeprecatedImplementationError()
        {
            Debug.LogError($"{typeof(ViewControllerWithResult<TResult>)}: The {GetType()} _resultSource is null reference. Please, check the correct of implementation, you should call ShowAndWaitResult for controllers that has result (like ViewControllerWithResult).");
        }
    }
}
