/*
 * Animator helpers for daily reward day cells. ShowDayPopAnimation polls the popup animator until
 * it reaches its Idle state, then fires DayPop on the day animator. The collect and skip
 * animations set a trigger, schedule sounds and a text color update after fixed delays, and return
 * AsyncCheckAnimationState's task for the DayEnd state. The sounds and the color callback are
 * fire-and-forget, so the returned task does not wait for them.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DailyReward.Managers;
using UnityEngine;

namespace IxbeLor.DailyReward.Extensions
{
    public static class DailyRewardAnimatorExtensions
    {
        private static readonly int DayEndStateNameId = Animator.StringToHash("DayEnd");
        private static readonly int PopupIdleStateNameId = Animator.StringToHash("Idle");

        private static readonly int DayPopTriggerId = Animator.StringToHash("DayPop");
        private static readonly int StopDayPopTriggerId = Animator.StringToHash("StopDayPop");
        private static readonly int DayPlaybackTriggerId = Animator.StringToHash("Playback");
        private static readonly int SkipDayTriggerId = Animator.StringToHash("Skip");

        public static Task ShowDayPopAnimation(this Animator popupAnimator, Animator dayAnimator) => AsyncCheckAnimationStateAndSetTrigger(popupAnimator, dayAnimator, PopupIdleStateNameId, DayPopTriggerId);
        /// <summary>
        /// Only sets the trigger; it does not wait for any state.
        /// </summary>
        public static void StopDayPopAnimation(this Animator dayAnimator) => dayAnimator.SetTrigger(StopDayPopTriggerId);

        public static Task ShowDayCollectAnimation(this Animator dayAnimator, Action updateTextColor)
        {
            dayAnimator.SetTrigger(DayPlaybackTriggerId);
            PlayDayCollectSound();
            PlayCheckSound();
            // Collect plays the check sound here at once and again through PlayCheckSound after
            // 1000 ms. ShowSkipDayAnimation gets only the delayed one.
            MonoSingleton<DailyRewardAudioPlaybackManager>.Instance.PlayDayCheck();
            UpdateTextColorAction(updateTextColor).FireAndForget();
            return dayAnimator.AsyncCheckAnimationState(DayEndStateNameId);
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private static async void PlayDayCollectSound()
        {
            // The collect sound plays 50 ms after the trigger.
            await Task.Delay(50);
            MonoSingleton<DailyRewardAudioPlaybackManager>.Instance.PlayDayCollect();
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private static async void PlayCheckSound()
        {
            await Task.Delay(1000);
            MonoSingleton<DailyRewardAudioPlaybackManager>.Instance.PlayDayCheck();
        }

        public static Task ShowSkipDayAnimation(this Animator dayAnimator, Action updateTextColor)
        {
            dayAnimator.SetTrigger(SkipDayTriggerId);
            PlayDayCollectSound();
            PlayCheckSound();
            UpdateTextColorAction(updateTextColor).FireAndForget();
            return dayAnimator.AsyncCheckAnimationState(DayEndStateNameId);
        }

        private static async Task UpdateTextColorAction(Action updateText)
        {
            // The color update runs 200 ms after the trigger, between the 50 ms and 1000 ms
            // sounds.
            await Task.Delay(200);
            updateText?.Invoke();
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private static async Task AsyncCheckAnimationStateAndSetTrigger(Animator animator,
            Animator animatorToTrigger,
            int checkedState,
            int triggerId)
        {
            // Polls only while IsAnimatorInValidState holds; if it stops holding first, the task
            // completes without setting the trigger.
            while (animator.IsAnimatorInValidState())
            {
                var currentClip = animator.GetCurrentAnimatorStateInfo(0);

                if (currentClip.shortNameHash == checkedState)
                {
                    // With no target animator, polling stops once the state is reached and no
                    // trigger is set.
                    if (animatorToTrigger == null)
                    {
                        break;
                    }
                    animatorToTrigger.SetTrigger(triggerId);
                    break;
                }

                // Checks the state every 100 ms.
                await Task.Delay(100);
            }
        }

    }
}
