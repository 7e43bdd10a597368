/*
 * Drives popup open and close animations by trigger. Each returns a task that finishes once the
 * Animator reaches the matching resting state or becomes unusable.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Core.Extensions
{
    public static class PopupAnimatorExtensions
    {
        /// <summary>
        /// The names are hashed once. The controller needs Open and Close triggers and Idle and Off
        /// states on layer 0, or the tasks only end when the animator becomes invalid.
        /// </summary>
        private static readonly int OpenPopUpTriggerId = Animator.StringToHash("Open");
        private static readonly int ClosePopUpTriggerId = Animator.StringToHash("Close");

        private static readonly int IdleStateNameId = Animator.StringToHash("Idle");
        private static readonly int OffStateNameId = Animator.StringToHash("Off");
        
        public static Task ShowAnimation(this Animator animator)
        {
            // Clearing the opposite trigger stops an unconsumed Close from firing right after Open
            // when calls overlap.
            animator.ResetTrigger(ClosePopUpTriggerId);
            animator.SetTrigger(OpenPopUpTriggerId);

            return AnimatorExtensions.AsyncCheckAnimationState(animator, IdleStateNameId);
        }
        
        public static Task CloseAnimation(this Animator animator)
        {
            animator.ResetTrigger(OpenPopUpTriggerId);
            animator.SetTrigger(ClosePopUpTriggerId);
            
            return AnimatorExtensions.AsyncCheckAnimationState(animator, OffStateNameId);
        }
    }
}
