/*
 * Drives one streak-bonus progress row: Initialize sets the prize label, the slider and a
 * "current/target" label, then shows the row. AnimateSlider eases the slider to full, shows
 * "target/target", lights the glow and holds for 300 ms before its task completes. ClearProgress
 * and ResetState put the row back to empty, and ResetState also hides it. The target count is kept
 * in _toNextProgress by Initialize and read by the later calls, so Initialize must run before
 * them.
 */
using System.Threading.Tasks;
using IxbeLor.Tournaments.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Streaks.UI
{
    public class StreakBonusProgressItem : MonoBehaviour 
    {
        [SerializeField] 
        private Slider progressSlider;

        [SerializeField] 
        private TextMeshProUGUI prizeText;

        [SerializeField] 
        private TextMeshProUGUI progressText;        

        [SerializeField] 
        private float progressAnimationTime;

        [SerializeField] 
        private GameObject glow;

        /// <summary>
        /// Target count stored by Initialize, used to build the labels in AnimateSlider and
        /// ClearProgress.
        /// </summary>
        private float _toNextProgress;
        
        public void Initialize(Reward.InnerReward reward, float currentProgress, float toNextProgress)
        {
            // A null reward leaves the prize label empty; otherwise the amount is formatted as a
            // cash balance.
            prizeText.text = reward == null ? string.Empty : RewardType.Cash.GetHumanizedBalanceAmountText(reward.Amount, false, 0, true); 
            _toNextProgress = toNextProgress;

            // When progress already equals the target, the row starts one step short: 5 of 5 shows
            // "4/5" with the slider at 0.8, and AnimateSlider fills the last step.
            if (currentProgress == toNextProgress)
            {
                var downPrizeAmount = currentProgress - 1;
                progressSlider.value = downPrizeAmount / toNextProgress;
                progressText.text = $"{downPrizeAmount}/{toNextProgress}";
            }
            else
            {
                // 3 of 5 gives 0.6; a zero current value sets 0 without dividing.
                progressSlider.value = currentProgress == 0 ? 0 : (currentProgress / toNextProgress);
                progressText.text = $"{currentProgress}/{toNextProgress}";
            }
            
            progressSlider.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }

        public async Task AnimateSlider()
        {
            await TaskHelper.ProgressInTime(progressAnimationTime, t =>
            {
                // Each tick lerps from the slider's present value rather than a fixed start, so
                // the motion eases out and reaches 1 at t = 1.
                var value = Mathf.Lerp(progressSlider.value, 1, t);
                progressSlider.value = value;
            }, true);
            progressText.text = $"{_toNextProgress}/{_toNextProgress}";
            
            glow.SetActive(true);
            // Callers that await this task also wait for the glow to show.
            await Task.Delay(300);
        }

        public void ClearProgress()
        {
            progressSlider.value = 0;
            progressText.text = $"{0}/{_toNextProgress}";
            glow.SetActive(false);
        }

        public void ResetState()
        {
            prizeText.text = string.Empty;
            progressSlider.value = 0;
            
            progressSlider.gameObject.SetActive(false);
            glow.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
