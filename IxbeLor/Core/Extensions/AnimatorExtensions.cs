/*
 * Polls an Animator until layer 0 reaches a given state. Polling stops early once the animator is
 * gone or its GameObject is inactive, and the popup show and close helpers build on this.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Core.Extensions
{
    public static class AnimatorExtensions
    {
        /// <summary>
        /// Uses activeSelf, so a GameObject that is switched on but sits under an inactive parent
        /// still counts as valid.
        /// </summary>
        public static bool IsAnimatorInValidState(this Animator animator)
        {
            if (animator == null)
            {
                return false;
            }

            var animatorGameObject = animator.gameObject;

            return animatorGameObject != null && animatorGameObject.activeSelf;
        }

        public static async Task AsyncCheckAnimationState(this Animator animator, int checkedState)
        {
            while (IsAnimatorInValidState(animator))
            {
                bool isCurrentAnimation = animator.GetCurrentAnimatorStateInfo(0).shortNameHash == checkedState;
                // The loop also ends when the animator becomes invalid, so callers cannot tell a
                // reached state from a teardown.
                if (isCurrentAnimation)
                {
                    break;
                }

                await Task.Delay(100);
            }
        }
    }
}
