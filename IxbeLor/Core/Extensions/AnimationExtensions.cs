/*
 * Starts a legacy Animation clip and returns a task that finishes once the clip stops playing or
 * the component is destroyed, checking every 100 ms.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace IxbeLor.Core.Extensions
{
    public static class AnimationExtensions
    {
        public static async Task PlayAsync(this Animation animationObject, string animationName)
        {
            try
            {
                animationObject.Play(animationName);
                while (animationObject != null && animationObject.IsPlaying(animationName))
                {
                    await Task.Delay(100);
                }
            }
            catch (Exception e)
            {
                // Unity's null check is true once the component is destroyed, so an exception from
                // a torn-down object ends the task quietly.
                if (animationObject == null)
                {
                    return;
                }

                throw e;
            }
        }
    }
}
