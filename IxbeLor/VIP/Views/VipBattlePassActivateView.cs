/*
 * Battle-pass activation popup with two states. The activation page shows a countdown, the avatar
 * and name, and the price. The congratulations page replaces it after ShowCongratulations. Button
 * clicks and timer expiry are only re-raised as events for a controller to handle. ResetState
 * restores the activation page and hides the stars, Initialize fills the page from the intent, and
 * the controller then drives the async star and shine animations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.Views
{
    /// <summary>
    /// Input for Initialize: the name written to every name label, the price shown on the action
    /// button, and the time the countdown runs to.
    /// </summary>
    public class VipBattlePassActivateViewIntent
    {
        public string UserName { get; set; }
        public decimal Price { get; set; }
        public DateTime EndTime { get; set; }
    }
    
    public class VipBattlePassActivateView : NavView<VipBattlePassActivateViewIntent>
    {
        public event Action OnActionClicked = () => { };
        public event Action OnCloseClicked = () => { };
        public event Action OnContinueClicked = () => { };
        public event Action OnTimerEnded = () => { };
        private const string VipBattlePassActivateButtonShineAnimName = "VipBattlePassActivateButtonShine";
        
        [SerializeField] private GameObject activationContent;
        [SerializeField] private List<Image> avatarImages;
        [SerializeField] private List<TextMeshProUGUI> avatarNameTexts;
        [SerializeField] private TextMeshProUGUI actionButtonText;
        [SerializeField] private TimerView timerView;
        [SerializeField] private Button actionButton;
        [SerializeField] private Button closeButton;

        [Header("Congratulations")]
        [SerializeField] private GameObject congratulationsContent;
        [SerializeField] private Button continueButton;

        [Header("Animation")]
        [SerializeField] private Animation actionButtonAnimation;
        [SerializeField] private List<CanvasGroup> glowingStars;
        
        /// <summary>
        /// Stops the countdown whenever the view is disabled, so the timer does not keep running
        /// while the popup is hidden.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            actionButton.onClick.AddListener(OnActionButtonClicked);
            closeButton.onClick.AddListener(OnCloseButtonClicked);
            continueButton.onClick.AddListener(OnContinueButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            actionButton.onClick.RemoveListener(OnActionButtonClicked);
            closeButton.onClick.RemoveListener(OnCloseButtonClicked);
            continueButton.onClick.RemoveListener(OnContinueButtonClicked);
        }

        /// <summary>
        /// Stars are deactivated and set to alpha 0 so that a later glow animation always starts
        /// from invisible.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            timerView.DisableTimerView();
            
            activationContent.gameObject.SetActive(true);
            congratulationsContent.gameObject.SetActive(false);
            
            glowingStars.ForEach(canvasGroup =>
            {
                canvasGroup.gameObject.SetActive(false);
                canvasGroup.alpha = 0;
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            // Passing OnTimerEnded.Invoke binds to the delegate held at this moment. Handlers
            // added to OnTimerEnded after Initialize are therefore not called when the timer ends.
            timerView.Init(Intent.EndTime, OnTimerEnded.Invoke, null);
            avatarNameTexts.ForEach(textField => textField.text = Intent.UserName);
            // The label is "Only " followed by the cash amount as formatted by the shared
            // balance-text extension.
            actionButtonText.text = "Only " + RewardType.Cash.GetHumanizedBalanceAmountText(Intent.Price, false, 0f, true);
        }

        private void OnCloseButtonClicked()
        {
            OnCloseClicked();
        }
        
        private void OnActionButtonClicked()
        {
            OnActionClicked();
        }
        
        private void OnContinueButtonClicked()
        {
            OnContinueClicked();
        }

        public void SetUserAvatar(Sprite avatarSprite)
        {
            avatarImages.ForEach(image => image.sprite = avatarSprite);
        }

        public void ShowCongratulations()
        {
            activationContent.gameObject.SetActive(false);
            congratulationsContent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs the staggered star glow twice, with a 2000 ms pause between the passes. Cancelling
        /// ct stops it at the next awaited step.
        /// </summary>
        public async Task ShowGlowingStarsAnimation(CancellationToken ct)
        {
            await AnimateGlowingStarsAlpha(glowingStars, ct);
            await Task.Delay(2000, ct);
            await AnimateGlowingStarsAlpha(glowingStars, ct);
        }

        public async Task ShowActivateButtonShineAnimation()
        {
            await actionButtonAnimation.PlayAsync(VipBattlePassActivateButtonShineAnimName);
        }

        private async Task AnimateGlowingStarsAlpha(List<CanvasGroup> canvasGroups, CancellationToken ct)
        {
            // Each star gets the current delay value when its task is created. Three stars
            // therefore start at 0, 500 and 1000 ms, and the method finishes when the last star
            // has faded out.
            var delay = 0;
            var tasks = new List<Task>();
            
            canvasGroups.ForEach(canvasGroup =>
            {
                canvasGroup.gameObject.SetActive(true);
                tasks.Add(AnimateGlowingStarAlpha(delay, canvasGroup, ct));
                delay += 500;
            });

            await Task.WhenAll(tasks);
        }
        

        /// <summary>
        /// Per star: wait delay, raise alpha toward 1 over 0.5 s, hold for 750 ms, then lower it
        /// toward 0 over 0.5 s, about 1.75 s after the delay. Each Lerp starts from the alpha
        /// already reached, so the curve eases out and lands on the target when t reaches 1.
        /// </summary>
        private async Task AnimateGlowingStarAlpha(int delay, CanvasGroup canvasGroup, CancellationToken ct)
        {
            const float duration = 1f;
            await Task.Delay(delay, ct);
            await TaskHelper.ProgressInTime(duration / 2,
                t => { 
                    var value = Mathf.Lerp(canvasGroup.alpha, 1, t);
                    canvasGroup.alpha = value; 
                }, true, ct);
            await Task.Delay(750, ct);
            await TaskHelper.ProgressInTime(duration / 2, 
                t => { 
                var value = Mathf.Lerp(canvasGroup.alpha, 0, t);
                canvasGroup.alpha = value; 
            }, true, ct);
        }
        
        /// <summary>
        /// Only the Button component is turned off: clicks are ignored, but the button stays
        /// visible.
        /// </summary>
        public void SetActionButtonEnabled(bool isActive)
        {
            actionButton.enabled = isActive;
        }
    }
}
