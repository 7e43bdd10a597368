/*
 * Runs tasks without awaiting them at the call site. It also wraps tasks in a shared screen input
 * blocker that stays on until the task finishes or a timeout passes, whichever comes first, then
 * is switched off.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using IxbeLor.Core.Navigation;

namespace IxbeLor.Core.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Being async void, the caller gets nothing to await. Cancellations are logged as warnings
        /// and swallowed; other exceptions are logged and then rethrown.
        /// </summary>
        public static async void FireAndForget(this Task task, string taskName = "no name")
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException e)
            {
                Debug.LogWarning($"Fire and forget OperationCanceledException while running {taskName} \n{e.Message}");
            }
            catch (Exception e)
            {
                Debug.LogError($"Fire and forget exception while running {taskName} \n{e.Message}");
                throw;
            }
        }

        public static async Task<T> FireWithScreenBlocker<T>(this Task<T> task, int hideScreenTimeOutMils)
        {
            // The blocker is lifted at the timeout even if the task is still running. The task is
            // then awaited to get its result or rethrow its exception.
            await ShowScreenBlockerWithTimeout(hideScreenTimeOutMils, task);
            return await task;
        }
        
        public static async Task FireWithScreenBlocker(this Task task, int hideScreenTimeOutMils)
        {
            await ShowScreenBlockerWithTimeout(hideScreenTimeOutMils, task);
            await task;
        }

        private static async Task ShowScreenBlockerWithTimeout(int timeOutMils, Task mainTask)
        {
            ScreenInputBlocker.Instance.SetActive(true);
            
            // WhenAny does not throw for a faulted mainTask, so the blocker is still switched off.
            // For example, with 3000 ms and a task failing at 500 ms, it hides at 500 ms and the
            // failure surfaces in the caller's await.
            await Task.WhenAny(
                Task.Delay(timeOutMils),
                mainTask
            );
            
            ScreenInputBlocker.Instance.SetActive(false);
        }
    }
}
