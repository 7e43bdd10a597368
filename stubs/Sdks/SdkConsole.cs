// Not an SDK: what the stand-ins in this folder share. They print what the SDKs are sent on standard error
// (where the engine stand-in prints Debug.Log lines), and answer callbacks on the engine's main thread.
using System;
using System.Threading;

namespace Sdks
{
    internal static class SdkConsole
    {
        public static void Print(string sdk, string text)
        {
            Console.Error.WriteLine($"[{sdk}] {text}");
        }

        /// <summary>Runs an SDK callback a moment later on the main thread (the current synchronization context), as the SDKs do.</summary>
        public static void Later(Action action)
        {
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                // Without a synchronization context the callback runs at once, before Later
                // returns.
                action();
            }
        }
    }
}
