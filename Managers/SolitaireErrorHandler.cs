/*
 * Turns an InternalError into user feedback chosen by its ErrorCode: most codes log an analytics
 * "viewed" event, show an info popup and log "closed" from the popup's final callback, while 401
 * tries to refresh the auth token instead. Code 1 is coalesced through two static fields, so only
 * one such popup is open at a time and further code-1 errors queue their callbacks until its
 * button is pressed. The HandleErrorAndRetryAsync overloads adapt these callbacks to tasks: a
 * TaskCompletionSource is completed true by the retry callback and false by the close callback,
 * and the caller's task is rerun only on true.
 */
using System.Threading.Tasks;
using Core.Navigation.Managers;
using IxbeLor.Auth.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;

namespace Managers
{
    public static class SolitaireErrorHandler
    {
        /// <summary>
        /// Set when a code-1 popup opens and cleared only inside that popup's button callback;
        /// while set, further code-1 errors are queued instead of shown.
        /// </summary>
        private static bool _isInternetLost;
        /// <summary>
        /// Multicast delegate of callbacks queued by code-1 errors raised while the popup was open;
        /// combining with null leaves it unchanged, so an error with neither callback adds nothing.
        /// </summary>
        private static System.Action _pendingRetryActions;

        /// <summary>
        /// Being async void, callers cannot await it; results reach them only through retryAction
        /// or closeAction, and only the 401 branch awaits anything.
        /// </summary>
        public static async void HandleError(InternalError error, System.Action retryAction, System.Action closeAction, string sourceForEvents)
        {
            switch (error.ErrorCode)
            {
                case 1:
                    if (!_isInternetLost)
                    {
                        _isInternetLost = true;
                        string mainText = error.Message;
                        MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);

                        // The button reads "Retry" when a retry action exists, otherwise
                        // "Continue"; either way the button callback below runs, and the final
                        // callback logs the close event and calls closeAction.
                        GameplayPopupNavManager.Instance.ShowInfoPopup("Oops...", error.Message, retryAction == null ? "Continue" : "Retry", async () =>
                        {
                            _isInternetLost = false;
                            // The queue is read and emptied, and the flag cleared, before the 300
                            // ms delay, so each queued callback runs at most once and a code-1
                            // error arriving during the delay opens a new popup rather than
                            // joining this batch.
                            System.Action pendingRetry = _pendingRetryActions;
                            _pendingRetryActions = null;
                            await Task.Delay(300);
                            retryAction?.Invoke();
                            pendingRetry?.Invoke();
                        }, false, () =>
                        {
                            MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                            closeAction?.Invoke();
                        });
                    }
                    else
                    {
                        // A later error queues its retry if it has one, else its close callback;
                        // both run after the first popup's button is pressed.
                        _pendingRetryActions += retryAction ?? closeAction;
                    }
                    break;
                // Codes 102 and 1000 share an "Error" popup whose button runs closeAction
                // directly; retryAction is never used, so a wrapper awaiting this error completes
                // with false.
                case 102:
                case 1000:
                {
                    string mainText = error.Message;
                    MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);

                    GameplayPopupNavManager.Instance.ShowInfoPopup("Error", error.Message, "Continue", closeAction, false, () =>
                    {
                        MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                        closeAction?.Invoke();
                    });
                    break;
                }
                // Codes 100, 105 and 1002 follow the same close-only pattern and differ only in
                // popup title and button label.
                case 100:
                {
                    string mainText = error.Message;
                    MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);

                    GameplayPopupNavManager.Instance.ShowInfoPopup("Oops...", error.Message, "Continue", closeAction, false, () =>
                    {
                        MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                        closeAction?.Invoke();
                    });
                    break;
                }

                case 105:
                {
                    string mainText = error.Message;
                    MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);

                    GameplayPopupNavManager.Instance.ShowInfoPopup("Location", error.Message, "Continue", closeAction, false, () =>
                    {
                        MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                        closeAction?.Invoke();
                    });
                    break;
                }

                case 1002:
                {
                    string mainText = error.Message;
                    MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);

                    GameplayPopupNavManager.Instance.ShowInfoPopup("Error", error.Message, "Got it", closeAction, false, () =>
                    {
                        MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                        closeAction?.Invoke();
                    });
                    break;
                }
                // No popup here: the refresh call receives Logout and a callback that runs
                // retryAction; closeAction is not handed on.
                case 401:
                    await LazySingleton<AuthManager>.Instance.TryToRefreshAuthTokenIfNeed(true, true, GameServiceManager.Instance.Logout, sourceForEvents, () =>
                    {
                        retryAction?.Invoke();
                        return Task.CompletedTask;
                    });
                    break;
                default:
                {
                    string mainText = error.Message;
                    MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                    // Unlisted codes get a popup whose button runs retryAction itself.
                    GameplayPopupNavManager.Instance.ShowInfoPopup("Oops...", error.Message, retryAction == null ? "Continue" : "Retry", retryAction, false, () =>
                    {
                        MonoSingleton<Analytics>.Instance.LogEvent("closed", "pop_up", sourceForEvents, "error", null, null, null, null, null, null, null, mainText);
                        closeAction?.Invoke();
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Completes with taskToRetry's result after a retry choice, or null after a close choice,
        /// which is why T is limited to reference types; TrySetResult ignores whichever callback
        /// arrives second.
        /// </summary>
        public static async Task<T> HandleErrorAndRetryAsync<T>(InternalError error,
            string sourceForEvents, System.Func<Task<T>> taskToRetry) where T : class
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            HandleError(error, () =>
            {
                tcs.TrySetResult(true);
            }, () => tcs.TrySetResult(false), sourceForEvents);
            bool success = await tcs.Task;
            return success ? await taskToRetry() : null;
        }

        public static async Task<bool> HandleErrorAndRetryAsync(InternalError error,
            string sourceForEvents, System.Func<Task<bool>> taskToRetry)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            HandleError(error, () =>
            {
                tcs.TrySetResult(true);
            }, () => tcs.TrySetResult(false), sourceForEvents);
            bool success = await tcs.Task;
            // Short-circuit: on a close choice taskToRetry is never started and false is returned.
            return success && await taskToRetry();
        }

        public static async Task HandleErrorAndRetryAsync(InternalError error,
            string sourceForEvents, System.Func<Task> taskToRetry)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            HandleError(error, () =>
            {
                tcs.TrySetResult(true);
            }, () =>
            {
                tcs.TrySetResult(false);
            }, sourceForEvents);
            bool success = await tcs.Task;
            if (success)
            {
                await taskToRetry();
            }
        }
    }
}
