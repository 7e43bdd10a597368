/*
 * Starts a "Show" animation on a Unity Animator, then polls layer 0's current state until it
 * reaches End, and reports each state it sees to an optional callback. The state hashes come once
 * from the names of the AnimationState values, so the controller's state names must match those
 * enum names. ShowCurrencyAnimation checks the state and sets the trigger at once, then returns
 * the polling task. That task completes when End is seen or when IsAnimatorInValidState returns
 * false.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.Core.Extensions;
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.Extensions
{
    public static class CurrencyAnimatorExtensions
    {
        private static readonly int IdleStateNameId = Animator.StringToHash(AnimationState.Idle.ToString());
        private static readonly int PlaybackStateNameId = Animator.StringToHash(AnimationState.Playback.ToString());
        private static readonly int EndStateNameId = Animator.StringToHash(AnimationState.End.ToString());

        private static readonly int ShowTriggerId = Animator.StringToHash("Show");
        private static readonly int EndTriggerId = Animator.StringToHash("End");

        public static Task ShowCurrencyAnimation(this Animator animator, int timeBetweenCheckCurrentStateMS = 100, Action<AnimationState> onCurrentAnimationState = null)
        {
            // The animation can start only from Idle on layer 0; any other state throws, so a
            // second call while a run is still in progress fails.
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != IdleStateNameId)
            {
                throw new InvalidOperationException("Can't start animation");
            }
            animator.SetTrigger(ShowTriggerId);
            return AsyncCheckAnimatorState(animator, timeBetweenCheckCurrentStateMS, onCurrentAnimationState);
        }

        private static async Task AsyncCheckAnimatorState(Animator animator, int timeBetweenCheckCurrentStateMS, Action<AnimationState> onCurrentAnimationState)
        {
            // Clears any End trigger left set by an earlier run before polling begins.
            animator.ResetTrigger(EndTriggerId);
            var isAnimEnded = false;
            while (animator.IsAnimatorInValidState() && !isAnimEnded)
            {
                var currentClip = animator.GetCurrentAnimatorStateInfo(0);
                switch (currentClip.shortNameHash)
                {
                    case var nameHash when nameHash == IdleStateNameId:
                        onCurrentAnimationState?.Invoke(AnimationState.Idle);
                        break;
                    case var nameHash when nameHash == PlaybackStateNameId:
                        onCurrentAnimationState?.Invoke(AnimationState.Playback);
                        break;
                    // On End the callback fires once, Show is reset and End is set, and the loop
                    // exits after the delay below.
                    case var nameHash when nameHash == EndStateNameId:
                        onCurrentAnimationState?.Invoke(AnimationState.End);
                        animator.ResetTrigger(ShowTriggerId);
                        animator.SetTrigger(EndTriggerId);
                        isAnimEnded = true;
                        break;
                    default:
                        Debug.Log("AnimationState.Unknown");
                        onCurrentAnimationState?.Invoke(AnimationState.Unknown);
                        break;
                }
                // With the default 100 ms, the callback gets a state about ten times a second, and
                // the task finishes at least one interval after End is seen.
                await Task.Delay(timeBetweenCheckCurrentStateMS);
            }
        }

    }
}
