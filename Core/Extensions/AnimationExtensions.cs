/*
 * Starts a named clip on a legacy Animation component and returns a task that checks every 100 ms
 * until the clip stops playing.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Core.Extensions
{
    public static class AnimationExtensions
    {
        public static async Task PlayAsync(this Animation animationObject, string animationName, CancellationToken ctx)
        {
            animationObject.Play(animationName);

            while (animationObject.IsPlaying(animationName))
            {
                // Cancelling the token ends the wait with an exception but leaves the clip
                // playing.
                await Task.Delay(100, ctx);
            }
        }
    }
}
