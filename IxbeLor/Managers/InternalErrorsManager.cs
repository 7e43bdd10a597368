/*
 * Turns an InternalError into an error popup: its code picks the headline, text, button label and
 * button action, and an analytics event is logged when the popup is shown and again when it is
 * closed. Code 401 shows no popup and forces an auth token refresh instead. Code 1 uses two shared
 * static fields: while one code-1 popup is open, the callbacks of later code-1 errors are queued
 * and run when that popup's button is pressed. The async overloads turn the retry and close
 * callbacks into a task and rerun the caller's work only if retry was chosen.
 */
using IxbeLor.Auth.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using System;
using System.Threading.Tasks;

namespace IxbeLor.Managers
{
    public static class ErrorHandler
    {
        #region Private Parameters

        /// <summary>
        /// Set when a code-1 popup is shown and cleared only inside that popup's main button
        /// action, so later code-1 errors queue instead of stacking popups.
        /// </summary>
        private static bool _isInternetLost;
        /// <summary>
        /// Multicast delegate collecting callbacks from code-1 errors that arrive while the flag is
        /// set.
        /// </summary>
        private static Action _pendingRetryActions;

        #endregion
        
        #region Public methods

        /// <summary>
        /// Being async void, callers can't await it; the outcome reaches them only through
        /// retryAction or closeAction.
        /// </summary>
        public static async void HandleError(
            InternalError error,
            Action retryAction = null,
            Action closeAction = null,
            string sourceForEvents = null)
        {
            string headLineText;
            string mainText;
            string mainButtonText;
            Action mainButtonAction;
            bool showCloseButton;

            switch (error.ErrorCode)
            {
                case 401:
                    // The refresh is forced, Logout is passed as a callback, and retryAction is
                    // wrapped to return a completed task; this branch logs no analytics event.
                    await AuthManager.Instance.TryToRefreshAuthTokenIfNeed(
                        isNeedToShowLoading: true,
                        isNeedForceRefresh: true,
                        GameServiceManager.Instance.Logout,
                        sourceForEvents,
                        () => {
                            retryAction?.Invoke();
                            return Task.CompletedTask;
                        });
                    return;
                case 1:
                    if (!_isInternetLost)
                    {
                        _isInternetLost = true;
                        headLineText = "Oops...";
                        mainText = error.Message;
                        mainButtonText = retryAction == null ? "Continue" : "Retry";
                        mainButtonAction = async () =>
                        {
                            _isInternetLost = false;
                            // The queue is copied and cleared before the delay, so each queued
                            // callback runs once even if new errors arrive meanwhile.
                            Action pendingRetryActions = _pendingRetryActions;
                            _pendingRetryActions = null;
                            await Task.Delay(300);//Add delay because to fast feedback for this button
                            retryAction?.Invoke();
                            pendingRetryActions?.Invoke();
                        };
                        // With no close button, the main button is what clears the flag and drains
                        // the queue.
                        showCloseButton = false;
                        break;
                    }
                    // A queued error's closeAction is used only when it has no retryAction, and it
                    // runs on the retry path. Example: later errors with retry A and with only
                    // close B make the queue A then B, both run after the first popup's button.
                    _pendingRetryActions += retryAction ?? closeAction;
                    return;
                case 102:
                case 1000:
                    headLineText = "Error";
                    mainText = error.Message;
                    mainButtonText = "Continue";
                    mainButtonAction = null;
                    showCloseButton = true;
                    break;
                case 100:
                    headLineText = "Oops...";
                    mainText = error.Message;
                    mainButtonText = "Continue";
                    mainButtonAction = null;
                    showCloseButton = true;
                    break;
                case 105:
                    headLineText = "Location";
                    mainText = error.Message;
                    mainButtonText = "Continue";
                    mainButtonAction = null;
                    showCloseButton = true;
                    break;
                case 1002:
                    headLineText = "Error";
                    mainText = error.Message;
                    mainButtonText = "Got it";
                    mainButtonAction = null;
                    showCloseButton = true;
                    break;
                default:
                    headLineText = "Oops...";
                    mainText = error.Message;
                    mainButtonText = retryAction == null ? "Continue" : "Retry";
                    // Only this case binds retryAction to the button; the cases above pass null,
                    // so their retryAction is never called.
                    mainButtonAction = retryAction;
                    showCloseButton = true;
                    break;
            }

            Analytics.Instance.LogEvent(
                action: "viewed",
                @object: "pop_up",
                screen: sourceForEvents,
                value1: "error",
                misc: mainText
            );

            PopupNavManager.Instance.ShowInfoPopup(
                headLineText,
                mainText,
                mainButtonText,
                mainButtonAction,
                showCloseButton,
                () =>
                {
                    Analytics.Instance.LogEvent(
                        action: "closed",
                        @object: "pop_up",
                        screen: sourceForEvents,
                        value1: "error",
                        misc: mainText
                    );

                    // Runs after the closed event is logged.
                    closeAction?.Invoke();
                }
            );
        }

        #endregion

        #region Async methods

        public static async Task<T> HandleErrorAndRetryAsync<T>(
            InternalError error,
            string sourceForEvents,
            Func<Task<T>> taskToRetry) where T : class
        {
            // TrySetResult lets whichever of retry or close fires first decide the result; later
            // calls are ignored.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            HandleError(
                error,
                retryAction: () => tcs.TrySetResult(true),
                closeAction: () => tcs.TrySetResult(false),
                sourceForEvents: sourceForEvents
            );

            // Retry reruns taskToRetry and returns its value; close returns null, which the class
            // constraint allows.
            if (await tcs.Task)
                return await taskToRetry();
            else
                return null;
        }

        public static async Task HandleErrorAndRetryAsync(
            InternalError error,
            string sourceForEvents,
            Func<Task> taskToRetry)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            HandleError(
                error,
                retryAction: () => tcs.TrySetResult(true),
                closeAction: () => tcs.TrySetResult(false),
                sourceForEvents: sourceForEvents
            );

            // On close the task completes without rerunning the work.
            if (await tcs.Task)
                await taskToRetry();
        }

        #endregion
    }
}
