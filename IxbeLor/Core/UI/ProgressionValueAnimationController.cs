/*
 * Animates the top-bar level text, percent text and slider from the previous XP state to the
 * current one in equal steps. AnimateProgress acts only when XP or level grew. It stores the step
 * data, stops any running count and starts CountText, which calls ApplyStepAmount for steps 1 to N
 * spread over duration. An inactive object jumps straight to the final values. ApplyStepAmount can
 * also be called directly, optionally replaying the icon pop animation.
 */
using System;
using System.Collections;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.Core.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Core.UI
{
    public class ProgressionValueAnimationController : ApplyStepController
    {
        private const int FullLevelPercentage = 100;
        [SerializeField] [Range(0f, 1f)] private float duration = 1f;
        [SerializeField] private Animation iconPopAnimation;
        [SerializeField] private TextMeshProUGUI topBarLevelText;
        [SerializeField] private TextMeshProUGUI topBarProgressPercentsText;
        [SerializeField] private Slider topBarProgressSlider;
        [SerializeField] private RectTransform iconPopRectT;
        public override RectTransform TargetRect => iconPopRectT;
        private XpUpdateData _xpUpdateData;
        private int _amount;
        private float _stepAmount;

        private int _stepCount;
        private int _levelGap;

        private Coroutine _countingCoroutine;

        public void InitializeCounterData(XpUpdateData xpUpdateData, int stepCount)
        {
            _xpUpdateData = xpUpdateData;
            _levelGap = _xpUpdateData.CurrentLevel - _xpUpdateData.PrevLevel;
            _stepCount = stepCount;
            _amount = _xpUpdateData.GetXpAmountToAnimate();
            // Step size in percentage points, since ApplyStepAmount adds it to the previous
            // percentage: an amount of 60 over 4 steps gives 15.
            _stepAmount = (float)_amount / (float)stepCount;
        }

        public void SetValueWithoutAnim(string level, int percentage) => SetValue(level, percentage);

        public void AnimateProgress(XpUpdateData updateData, int stepsCount)
        {
            if (updateData.CurrentXp > updateData.PrevCurrentXp || updateData.CurrentLevel > updateData.PrevLevel)
            {
                InitializeCounterData(updateData, stepsCount);
                // Stops a previous count first, so two coroutines never write the bar at once.
                this.SafeStopCoroutine(ref _countingCoroutine);
                if (gameObject.activeInHierarchy)
                {
                    _countingCoroutine = this.SafeStartCoroutine(CountText(), ref _countingCoroutine);
                }
                else
                {
                    SetValueWithoutAnim(_xpUpdateData.CurrentLevel.ToString(), _xpUpdateData.CurrentXpPercentage);
                }
            }
        }

        public override void ApplyStepAmount(int stepNumber, bool withPopAnimation = false)
        {
            // The last step shows the stored current level and percentage, so truncation in the
            // intermediate steps cannot leave the bar off its true end value.
            if (_stepCount == stepNumber)
            {
                SetValue(_xpUpdateData.CurrentLevel.ToString(), _xpUpdateData.CurrentXpPercentage);
            }
            else
            {
                // Progress past 100 carries into levels: with previous level 3 at 80% and a step
                // of 15, step 2 gives 110, which shows level 4 at 10%.
                var totalPercent = _xpUpdateData.PrevCurrentXpPercentage + _stepAmount * (float)stepNumber;
                var levelGap = (int)(totalPercent / FullLevelPercentage);
                var levelPercent = totalPercent % FullLevelPercentage;
                var level = levelGap + _xpUpdateData.PrevLevel;
                SetValue(level.ToString(), (int)levelPercent);
            }
            if (withPopAnimation)
            {
                iconPopAnimation.Stop();
                iconPopAnimation.Play();
            }
        }

        private IEnumerator CountText()
        {
            // With a duration of 1 and 4 steps, each step waits 0.25 s, and the first step is
            // applied before any wait.
            var stepDuration = duration / (float)_stepCount;
            var wait = new WaitForSeconds(stepDuration);
            var stepCounter = 0;
            for (int i = 0; i < _stepCount; i++)
            {
                ApplyStepAmount(++stepCounter);
                yield return wait;
            }

            _countingCoroutine = null;
        }

        private void SetValue(string level, int percentage)
        {
            topBarLevelText.text = level;
            topBarProgressPercentsText.text = $"{percentage}%";
            topBarProgressSlider.value = percentage / (float)FullLevelPercentage;
        }
    }
}
