/*
 * A progress bar view whose text and slider value the caller sets directly, plus the amounts that
 * describe a progress update.
 */
using IxbeLor.CurrencyAnimation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Core.UI
{
    public class ProgressBar : ApplyStepController
    {
        [SerializeField] protected Slider slider;
        [SerializeField] protected TextMeshProUGUI progressText;
        [SerializeField] protected RectTransform targetRect;

        public void SetProgress(string progress, float progressValue)
        {
            progressText.text = progress;
            slider.value = progressValue;
        }

        public override void ApplyStepAmount(int stepNumber, bool withPopAnimation = false)
        {
        }

        /// <summary>
        /// Falls back to this object's own RectTransform when no target is assigned.
        /// </summary>
        public override RectTransform TargetRect => targetRect != null ? targetRect : (RectTransform)transform;
    }

    public class ProgressBarUpdateData
    {
        public int StartAmount;
        public int FinalAmount;
        public int MaxAmount;

        /// <summary>
        /// Counts as full only on exact equality, so a final amount above the maximum reads as not
        /// full.
        /// </summary>
        public bool IsFull => MaxAmount == FinalAmount;
    }
}
