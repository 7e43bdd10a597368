// Stand-in for Firebase.Extensions (Firebase.TaskExtension): continuations run on the main thread
// (the engine's synchronization context).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation, CancellationToken cancellationToken)
        {
            var scheduler = SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Current;
            // With no synchronization context this runs the continuation on the current task
            // scheduler, not on a main thread as Firebase does.
            return task.ContinueWith(continuation, cancellationToken, TaskContinuationOptions.None, scheduler);
        }
    }
}
