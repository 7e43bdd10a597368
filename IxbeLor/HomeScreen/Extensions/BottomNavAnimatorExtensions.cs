/*
 * Plays show and hide animations for a home screen tab on an Animator and returns a task that
 * finishes when the animation reaches its end state. Both entry points check that layer 0 is in a
 * state that allows the transition, set a trigger, and then poll the state at a fixed interval.
 * When a poll sees ShowEnd or HideEnd, it clears the start trigger and sets End. The input blocker
 * is switched on by the hide path and switched off when a show ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using IxbeLor.Core.Extensions;

using UnityEngine;

namespace IxbeLor.HomeScreen.Extensions
{
    public static class BottomNavAnimatorExtensions
    {
        /// <summary>
        /// State hashes are built from the enum member names, so the Animator states must be named
        /// exactly like those members.
        /// </summary>
        private static readonly int IdleStateNameId = Animator.StringToHash(BottomNavAnimationState.Idle.ToString());
        private static readonly int ShowPlaybackStateNameId = Animator.StringToHash(BottomNavAnimationState.ShowPlayback.ToString());
        private static readonly int ShowEndStateNameId = Animator.StringToHash(BottomNavAnimationState.ShowEnd.ToString());
        private static readonly int HideEndStateNameId = Animator.StringToHash(BottomNavAnimationState.HideEnd.ToString());

        private static readonly int HideTriggerId = Animator.StringToHash("Hide");
        private static readonly int ShowTriggerId = Animator.StringToHash("Show");
        private static readonly int EndTriggerId = Animator.StringToHash("End");

        /// <summary>
        /// Only starts from Idle. Any other state throws with the state name, or with an empty name
        /// if the state is not one of the four known ones. This path does not switch the input
        /// blocker on.
        /// </summary>
        public static Task ShowOpenTabAnimation(this Animator animator, GameObject inputBlocker, int timeBetweenCheckCurrentStateMS = 100)
        {
            var animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            var animatorStateInfoShortNameHash = animatorStateInfo.shortNameHash;
            
            if (animatorStateInfoShortNameHash != IdleStateNameId)
            {
                throw new InvalidOperationException($"Can't start open homeScreenTab animation : {StateName(animatorStateInfoShortNameHash)}");
            }

            animator.SetTrigger(ShowTriggerId);
            return AsyncCheckAnimatorState(animator, inputBlocker, timeBetweenCheckCurrentStateMS);
        }

        /// <summary>
        /// Input is blocked before the state check, and only a later show that reaches ShowEnd
        /// releases it. A hide can start from ShowPlayback or ShowEnd.
        /// </summary>
        public static Task ShowHideTabAnimation(this Animator animator, GameObject inputBlocker, int timeBetweenCheckCurrentStateMS = 100)
        {
            inputBlocker.SetActive(true);

            var animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            var animatorStateInfoShortNameHash = animatorStateInfo.shortNameHash;
            if (animatorStateInfoShortNameHash != ShowPlaybackStateNameId &&
                animatorStateInfoShortNameHash != ShowEndStateNameId)
            {
                throw new InvalidOperationException($"Can't start hide homeScreenTab animation state name: {StateName(animatorStateInfoShortNameHash)}");
            }
            animator.SetTrigger(HideTriggerId);
            return AsyncCheckAnimatorState(animator, inputBlocker, timeBetweenCheckCurrentStateMS);
        }

        /// <summary>
        /// Clears any End trigger left from an earlier run before polling. The loop stops once an
        /// end state is seen, or when the animator is no longer valid. It still waits one more
        /// interval after setting End before exiting. With the default 100 ms interval, a 0.5 s
        /// animation is noticed after about five polls.
        /// </summary>
        private static async Task AsyncCheckAnimatorState(Animator animator, GameObject inputBlocker, int timeBetweenCheckCurrentStateMS)
        {
            animator.ResetTrigger(EndTriggerId);
            var isAnimEnded = false;
            while (animator.IsAnimatorInValidState() && !isAnimEnded)
            {
                var animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                var shortNameHash = animatorStateInfo.shortNameHash;
                if (shortNameHash == ShowEndStateNameId)
                {
                    animator.ResetTrigger(ShowTriggerId);
                    animator.SetTrigger(EndTriggerId);
                    isAnimEnded = true;
                    inputBlocker.SetActive(false);
                }
                else if (shortNameHash == HideEndStateNameId)
                {
                    animator.ResetTrigger(HideTriggerId);
                    animator.SetTrigger(EndTriggerId);
                    isAnimEnded = true;
                }

                await Task.Delay(timeBetweenCheckCurrentStateMS);
            }
        }
        private static string StateName(int hashName) => !stateNames.TryGetValue(hashName, out var stateName) ? string.Empty : stateName;

        /// <summary>
        /// Maps hashes back to names for the exception messages. It is declared after the hash
        /// fields, and static initialisers run in textual order, so those hashes are already set
        /// when this table is built.
        /// </summary>
        private static readonly Dictionary<int, string> stateNames = new Dictionary<int, string>
        {
            { IdleStateNameId, nameof(BottomNavAnimationState.Idle) },
            { ShowPlaybackStateNameId, nameof(BottomNavAnimationState.ShowPlayback) },
            { ShowEndStateNameId, nameof(BottomNavAnimationState.ShowEnd) },
            { HideEndStateNameId, nameof(BottomNavAnimationState.HideEnd) },

        };
    }
}
