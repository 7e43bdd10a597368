/*
 * Adds asynchronous preloading to a lazy singleton. Preload runs the subclass's PreloadData with
 * IsPreloading set, then completes CompletionTask with true, or with false after logging the
 * exception. WaitUntilPreloading lets callers wait for a preload that is already running, and can
 * show the loading HUD while they wait.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Interfaces;
using IxbeLor.LoadingHUD.Managers;
using UnityEngine;

namespace IxbeLor.Core.Common
{
    public abstract class PreloadableSingleton<TSelf> : LazySingleton<TSelf>, IPreloadable
        where TSelf : class, new()
    {
        private readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        public bool IsPreloading { get; protected set; }
        public Task<bool> CompletionTask => _taskCompletionSource.Task;

        protected abstract Task PreloadData();
        
        public async Task Preload()
        {
            IsPreloading = true;
            try
            {
                await PreloadData();
                // A TaskCompletionSource completes only once, so TrySetResult keeps the first
                // outcome, and a later Preload call leaves CompletionTask unchanged.
                _taskCompletionSource.TrySetResult(true);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                _taskCompletionSource.TrySetResult(false);
            }

            IsPreloading = false;
        }

        public async Task WaitUntilPreloading(bool showHUD = true)
        {
            // Returns at once when no preload is running, including when Preload has never been
            // called, so it does not wait for a preload that has not started.
            if (IsPreloading)
            {
                if (showHUD)
                {
                    LoadingHUDManager.Instance.Show();
                }

                await CompletionTask;
                
                if (showHUD)
                {
                    LoadingHUDManager.Instance.Hide();
                }
            }
        }

    }
}
