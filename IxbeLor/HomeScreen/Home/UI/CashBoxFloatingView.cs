/*
 * Drives a cash box icon whose state comes from BonusCashBoxOnboardingData. Init takes one of
 * three paths: play the unlock animation and hide, hide when unavailable, or fill in the level and
 * reward texts and show. Every path completes the optional IconUnlockTcs, and it gets true only
 * when the icon ends up shown. A button click on a locked, active icon shows the tooltip for
 * TooltipDelay seconds through a coroutine. A touch outside the icon cancels that coroutine, and
 * any touch hides a tooltip that is already visible.
 */
using System.Collections;
using System.Threading.Tasks;
using IxbeLor.CashBox.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Home.UI
{
    public class CashBoxFloatingView : Core.UI.TouchListener
    {
        /// <summary>
        /// Seconds the tooltip stays visible before the coroutine hides it again.
        /// </summary>
        private const float TooltipDelay = 5;
        private const string UnlockingAnimationName = "CashBoxUnlocking";

        [SerializeField] private Image lockImage;
        [SerializeField] private Image shadowImage;
        [SerializeField] private Image glow;
        [SerializeField] private Image unlockingImage;
        [SerializeField] private TextMeshProUGUI cashBoxText;
        [SerializeField] private Button rootButton;

        [Header("Tooltip")]
        [SerializeField] private GameObject tooltipContent;
        [SerializeField] private TextMeshProUGUI tooltipText;
        
        [Header("Animation")]
        [SerializeField] private Animation stateAnimation;

        /// <summary>
        /// Set only through SetIsLockState, together with the lock and shadow images. While it is
        /// false, ShowTooltip does nothing, so unlocked boxes never show a tooltip.
        /// </summary>
        private bool _isLocked;
        private Coroutine _showTooltipCoroutine;
        
        private void OnEnable()
        {
            rootButton.onClick.AddListener(OnRootClick);
        }

        private void OnDisable()
        {
            rootButton.onClick.RemoveListener(OnRootClick);
        }

        /// <summary>
        /// Returns the view to its hidden, unlocked, blank state. Hide and both hiding paths of
        /// Init rely on this.
        /// </summary>
        public void ResetState()
        {
            var emptyString = string.Empty;
            tooltipContent.SetActive(false);
            cashBoxText.SetText(emptyString);
            tooltipText.SetText(emptyString);
            gameObject.SetActive(false);
            SetIsLockState(false);
            glow.gameObject.SetActive(false);
            unlockingImage.gameObject.SetActive(false); 
        }
        
        private void SetIsLockState(bool isLocked)
        {
            _isLocked = isLocked;
            lockImage.enabled = isLocked;
            shadowImage.enabled = isLocked;
        }
        
        private void OnRootClick() =>
            ShowTooltip();
        
        private void ShowTooltip()
        {
            // Each guard returns early: the tooltip is already up, the box is unlocked, or the
            // object is inactive, and Unity cannot run coroutines on an inactive object.
            if (tooltipContent.gameObject.activeSelf)
                return;
            if (!_isLocked)
                return;
            if (!gameObject.activeSelf)
                return;
            
            // Stops any earlier timer so only one coroutine at a time will hide the tooltip.
            if(_showTooltipCoroutine!=null)
                this.SafeStopCoroutine(ref _showTooltipCoroutine);
            _showTooltipCoroutine = this.SafeStartCoroutine(ShowTooltip(TooltipDelay), ref _showTooltipCoroutine);
        }
        
        /// <summary>
        /// Shows the tooltip at once, then hides it after the delay. With TooltipDelay 5 it
        /// disappears 5 seconds later unless a touch hides it first.
        /// </summary>
        private IEnumerator ShowTooltip(float delay)
        {
            this.tooltipContent.SetActive(true);
            yield return new WaitForSeconds(delay);
            HideTooltip();
        }

        private void HideTooltip() =>
            tooltipContent.SetActive(false);
        
        private void Show()
        {
            gameObject.SetActive(true);
        }

        private void Hide() =>
            ResetState();

        /// <summary>
        /// While the timer runs, a touch inside the icon's RectTransform is ignored so the tooltip
        /// stays up. A touch elsewhere stops the timer and hides the tooltip.
        /// </summary>
        protected override void OnAnyTouchBegan(Vector2 screenPoint)
        {
            if(_showTooltipCoroutine!=null)
            {
                // The explicit cast throws if this object's transform is not a RectTransform.
                var rt = (RectTransform)transform;
                if (TouchOntInRectangle(rt, screenPoint))
                    return;

                this.SafeStopCoroutine(ref _showTooltipCoroutine);
            }
            
            if(tooltipContent.gameObject.activeSelf)
                HideTooltip();
        }
        
        /// <summary>
        /// ShowUnlock is checked before IsAvailable, so an unlock animation plays even for data
        /// marked unavailable.
        /// </summary>
        public async Task Init(BonusCashBoxOnboardingData onboardingData)
        {
            if (onboardingData.ShowUnlock)
            {
                // Once the animation ends, the icon hides and the awaiting side receives false,
                // the same as the unavailable path.
                await ShowUnlockingAnimation();
                Hide();
                onboardingData.IconUnlockTcs?.TrySetResult(result: false);
                return;
            }
            
            if (!onboardingData.IsAvailable)
            {
                Hide();
                onboardingData.IconUnlockTcs?.TrySetResult(result: false);
                return;
            }
            
            SetIsLockState(onboardingData.IsLocked);
            // For example, Level 7 gives "Level 7" on the icon and "Reach level 7 to win" followed
            // by the min and max cash amounts in the tooltip.
            cashBoxText.text = $"Level {onboardingData.Level}";
            tooltipText.text = $"Reach level {onboardingData.Level} to win\n" +
                               $"{CurrencyType.Cash.GetHumanizedBalanceAmountText(onboardingData.MinRewardValue)}" +
                               $" to {CurrencyType.Cash.GetHumanizedBalanceAmountText(onboardingData.MaxRewardValue)}.";
            Show();
            onboardingData.IconUnlockTcs?.TrySetResult(result: true);
        }
        
        /// <summary>
        /// Animation failures are logged and swallowed. Init therefore still hides the icon and
        /// completes IconUnlockTcs.
        /// </summary>
        private async Task ShowUnlockingAnimation()
        {
            try
            {
                await stateAnimation.PlayAsync(UnlockingAnimationName);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                return;
            }
        }
    }
}
