/*
 * Fills a challenge popup from a ChallengePopupViewIntent and passes its close and play clicks on
 * through two public actions. Initialize copies the intent's sprites, texts, formatted reward
 * amounts and timer end into the serialized UI fields. It then picks one of three button states
 * from UserProgressStatus before calling base.Initialize. ResetState puts the same fields back to
 * empty text, a zero slider and a stopped timer so the view can be filled again. Listeners are
 * added in SubscribeToUiEvents and removed in UnsubscribeFromUiEvents, and the timer is also
 * stopped whenever the component is disabled.
 */
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.Tournaments.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Challenges.Views
{
    /// <summary>
    /// Plain data that the popup reads in Initialize; nothing is checked, so null sprites or texts
    /// are assigned as given.
    /// </summary>
    public class ChallengePopupViewIntent
    {
        public Sprite PopupBackground;
        public Sprite ChestIconSprite;
        public string Name;
        /// <summary>
        /// Read only when UserProgressStatus is InProgress, where it becomes the slider value
        /// directly.
        /// </summary>
        public float Progress;
        public decimal BonusCashAmount;
        public decimal TokensAmount;
        public decimal XpAmount;
        /// <summary>
        /// The title comes in three parts so the amount can sit in its own text element between the
        /// text before it and the text after it.
        /// </summary>
        public string ChallengeTitlePreAmountText;
        public string ChallengeTitleAmountText;
        public string ChallengeTitlePostAmountText;
        public string ProgressText;
        /// <summary>
        /// Picks the button state in Initialize: Completed, InProgress, or any other value, which
        /// hides the play button.
        /// </summary>
        public ChallengeStatus UserProgressStatus;
        public DateTime TimerEndDate;
        public Action TimerEndedAction;
    }

    public class ChallengePopupView : NavView<ChallengePopupViewIntent>
    {
        #region Serizlized Fields

        [Header("Popup")] 
        [SerializeField] private Image popupBackground;
        [SerializeField] private Image chestIcon;
        
        [Header("Top Title")]
        [SerializeField] protected TextMeshProUGUI challengeTitlePreAmountText;
        [SerializeField] protected TextMeshProUGUI challengeTitleAmountText;
        [SerializeField] protected TextMeshProUGUI challengeTitlePostAmountText;
        [SerializeField] protected TextMeshProUGUI challengeTitleNameText;

        [Header("Rewards")] 
        [SerializeField] protected TextMeshProUGUI cashRewardText;
        [SerializeField] protected TextMeshProUGUI tokenRewardText;
        [SerializeField] protected TextMeshProUGUI xpRewardText;
        
        [Header("Timer")] 
        [SerializeField] private TimerView timerView;
        
        [Header("Progress Bar")] 
        [SerializeField] private TextMeshProUGUI progressText;
        /// <summary>
        /// Drives the fill animation for completed challenges, where each evaluated value is
        /// written to the slider, so in that case the curve, not Intent.Progress, sets the bar.
        /// </summary>
        [SerializeField] private AnimationCurve progressCurve;
        /// <summary>
        /// Duration handed to TaskHelper.ProgressInTime for that fill.
        /// </summary>
        [SerializeField] private float progressAnimationTime;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private Image rewardIcon;
        [SerializeField] private Image glowIcon;
        [SerializeField] private Image reflectionIcon;

        [Header("Buttons")] 
        [SerializeField] private Button closeButton;
        [SerializeField] private Button playButton;
        [SerializeField] private TextMeshProUGUI playButtonText;

        [Header("Animations")]
        [SerializeField] private Animation popupAnimation;
        [SerializeField] private Animation buttonAnim;

        #endregion

        private const string RewardIconAnimationName = "RewardIcon";
        private const string PopWithReflectionName = "PopWithReflection";

        /// <summary>
        /// These start as empty lambdas so the private click handlers can invoke them before an
        /// owner assigns its own action.
        /// </summary>
        public Action OnCloseClick = () => { };
        public Action OnPlayClick = () => { };

        /// <summary>
        /// Stops the timer whenever the component is disabled, not only when ResetState runs.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            // Method groups are passed here and in UnsubscribeFromUiEvents; delegates to the same
            // instance method compare equal, so RemoveListener finds the listener added here.
            closeButton.onClick.AddListener(OnCloseClicked);
            playButton.onClick.AddListener(OnPlayClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseClicked);
            playButton.onClick.RemoveListener(OnPlayClicked);
        }
        
        /// <summary>
        /// Puts every field Initialize fills back to a blank state and hides the glow and
        /// reflection images, then lets the base reset run.
        /// </summary>
        public override void ResetState()
        {
            string defaultValue = "";

            challengeTitlePreAmountText.text = defaultValue;
            challengeTitleAmountText.text = defaultValue;
            challengeTitlePostAmountText.text = defaultValue;
            challengeTitleNameText.text = defaultValue;

            cashRewardText.text = defaultValue;
            tokenRewardText.text = defaultValue;
            xpRewardText.text = defaultValue;
            
            progressSlider.value = 0;

            playButtonText.text = defaultValue;
            
            glowIcon.gameObject.SetActive(false);
            reflectionIcon.gameObject.SetActive(false);
            
            timerView.DisableTimerView();

            base.ResetState();
        }
        /// <summary>
        /// This is async void, so callers cannot await it; for completed challenges base.Initialize
        /// runs only after the fill animation finishes, which can be after this call has returned.
        /// </summary>
        public override async void Initialize()
        {
            try
            {
                timerView.Init(Intent.TimerEndDate, Intent.TimerEndedAction, null);
            
                popupBackground.sprite = Intent.PopupBackground;
                chestIcon.sprite = Intent.ChestIconSprite;
            
                challengeTitleNameText.text = Intent.Name;
                
                challengeTitlePreAmountText.text = Intent.ChallengeTitlePreAmountText;
                challengeTitleAmountText.text = Intent.ChallengeTitleAmountText;
                challengeTitlePostAmountText.text = Intent.ChallengeTitlePostAmountText;
                
                progressText.text = Intent.ProgressText;
            
                // Cash is formatted with false as the third argument, while tokens and XP pass
                // true; every plus sign is then stripped from the XP text, so an amount formatted
                // as +50 shows as 50.
                cashRewardText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.BonusCash, Intent.BonusCashAmount, false, 0f, true);
                tokenRewardText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.VirtualCurrency, Intent.TokensAmount, true, 0f, true);
                xpRewardText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Xp, Intent.XpAmount, true, 0f, true).Replace("+", "");

                // Shown first so that only the fallback branch below has to hide it.
                playButton.gameObject.SetActive(true);
            
                glowIcon.gameObject.SetActive(false);
            
                if (Intent.UserProgressStatus == ChallengeStatus.Completed)
                {
                    playButtonText.text = "Collect"; 
                    // Completed: the button pops while the slider fills, and the reward icon
                    // animation starts only after the fill has finished.
                    buttonAnim.Play(PopWithReflectionName);
                    await TaskHelper.ProgressInTime(progressAnimationTime, t =>
                    {
                        progressSlider.value = progressCurve.Evaluate(t);
                    }, true);
                    popupAnimation.Play(RewardIconAnimationName);
                }
                else if (Intent.UserProgressStatus == ChallengeStatus.InProgress)
                {
                    playButtonText.text = "Play Now";
                    // No animation here; the bar jumps straight to the intent's progress.
                    progressSlider.value = Intent.Progress;
                }
                else
                {
                    // Any other status leaves no button to press, though base.Initialize still
                    // runs.
                    playButton.gameObject.SetActive(false);
                }

                base.Initialize();
            }
            catch (Exception e)
            {
                // Logs only the message, then rethrows the original exception with its stack trace
                // kept.
                Debug.LogError(e.Message);
                throw;
            }
        }

        private void OnPlayClicked()
        {
            OnPlayClick();
        }
        
        private void OnCloseClicked()
        {
            OnCloseClick();
        }
    }
}
