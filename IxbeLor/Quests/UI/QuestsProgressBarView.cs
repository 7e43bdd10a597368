/*
 * Drives a quest progress bar: an icon, a reward label, a slider and "current/max" text, plus
 * optional glow, particle and clip animations. In live use it listens to QuestsManager events and
 * snaps the bar to the newest quest progression entry, or resets it when no valid quest exists.
 * For animated gains, InitializeCounterData, which AnimateProgress also calls, splits the gain
 * between StartAmount and FinalAmount into equal steps. Each ApplyStepAmountAsync call moves the
 * slider to one step's value through SetValue. AnimateProgress runs all steps and waits on a
 * TaskCompletionSource that the counting loop, or the inactive-object shortcut, completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.Quests.Communication;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace IxbeLor.Quests.UI
{
    /// <summary>
    /// Overrides ApplyStepAmount and TargetRect from ApplyStepController, so code that steps
    /// through a reward can drive this bar and aim at its icon.
    /// </summary>
    public class QuestsProgressBarView : ApplyStepController
    {
        [Header("Animations")]
        [SerializeField]
        private Animation iconPopAnimation;
        
        [SerializeField]
        private Animation progressBarAnimation;
        
        [SerializeField]
        private Animation rewardIconAnimation;

        [SerializeField]
        private ParticleSystem iconParticleSystem;
        
        [SerializeField]
        private CanvasGroup topParticleParent;
        
        [SerializeField]
        private Image progressIcon;
        
        [SerializeField]
        private TextMeshProUGUI progressRewardIconText;
        
        [SerializeField]
        private TextMeshProUGUI progressRewardAmount;
        
        [SerializeField]
        protected Slider progressSlider;
        
        [SerializeField]
        private CanvasGroup glowEffectCg;

        [SerializeField]
        protected TextMeshProUGUI progressAmount;
        
        /// <summary>
        /// Looked up by RewardType in PlayTypedAnimation, where the first entry with a matching
        /// type wins; ResetState resets every entry.
        /// </summary>
        [SerializeField]
        private List<TypedRewardAnimation> rewardAnimations;
        
        [SerializeField]
        private TMP_ColorGradient defaultColorGradient;
        
        [SerializeField]
        private TMP_ColorGradient cashColorGradient;
        
        /// <summary>
        /// Replaces the quest's own symbol when the update data marks the quest as staged, or when
        /// onboarding reports a quest as available.
        /// </summary>
        [SerializeField]
        private Sprite stagedSymbolSprite;
        
        [Header("Progress Bar Settings")]
        [SerializeField]
        [Range(0f, 1f)]
        private float progressAnimationTime = 0.05f;
        
        [SerializeField]
        [Range(0f, 1f)]
        private float topParticleAnimationTime = 0.5f;
        
        [SerializeField]
        [Range(0f, 1f)]
        private float prizeGlowAnimationTime = 0.2f;
        
        /// <summary>
        /// When false, reaching the revealed last quest hides the bar instead of showing it as
        /// Complete.
        /// </summary>
        [SerializeField]
        private bool showIfQuestCompleted = true;

        [Header("Optional")] 
        [SerializeField]
        private Button button;
        
        /// <summary>
        /// Set by InitializeCounterData and read by every ApplyStepAmountAsync call, so
        /// InitializeCounterData must run first.
        /// </summary>
        private QuestBarUpdateData _barUpdateData;
        private int _stepCount;
        private int _amount;
        /// <summary>
        /// Fractional progress per step. For example, Start 10, Final 25 and 4 steps give 15 / 4 =
        /// 3.75.
        /// </summary>
        private float _stepAmount;
        
        private Coroutine _countingCoroutine;
        /// <summary>
        /// Completion signal for AnimateProgress. It is set to true when every step ran or the bar
        /// jumped straight to the end, and to false when CountText saw cancellation.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Callers of the step controller target the progress icon's rect.
        /// </summary>
        public override RectTransform TargetRect => (RectTransform)progressIcon.transform;
        
        private const string IconPopAnimationName = "IconPop";
        private const string IconShineAnimationName = "IconShine";
        private const string IconJumpAnimationName = "IconJump";
        private const string ProgressBarIdleAnimationName = "QuestProgressBarIdle";
        private const string ProgressBarShineAnimationName = "QuestProgressBarShine";
        private const string ProgressBarPrizeShineAnimationName = "QuestProgressBarPrizeShine";
        private const string RewardIconPopAnimationName = "QuestBarRewardIconPop";
        
        /// <summary>
        /// Must be paired with UnsubscribeFromEvents, which removes the same handlers.
        /// RewardsChecked reuses the progression handler, and TriggerUiUpdate reuses the
        /// active-quest handler.
        /// </summary>
        public void SubscribeToEvents()
        {
            LazySingleton<QuestsManager>.Instance.ProgressionUpdated += OnProgressionUpdated;
            LazySingleton<QuestsManager>.Instance.ActiveQuestsUpdated += OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.TriggerUiUpdate += OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.RewardsChecked += OnProgressionUpdated;
            if (button != null)
            {
                button.onClick.AddListener(ShowQuestProgressPopup);
            }
        }
        
        public void UnsubscribeFromEvents()
        {
            LazySingleton<QuestsManager>.Instance.ProgressionUpdated -= OnProgressionUpdated;
            LazySingleton<QuestsManager>.Instance.ActiveQuestsUpdated -= OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.TriggerUiUpdate -= OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.RewardsChecked -= OnProgressionUpdated;
            if (button != null)
            {
                button.onClick.RemoveListener(ShowQuestProgressPopup);
            }
        }
        
        /// <summary>
        /// Hides the slider, the top particles and the glow if it is assigned, and resets every
        /// typed reward animation. The particle alpha is zeroed so a later fade-in starts from
        /// nothing.
        /// </summary>
        public void ResetState()
        {
            if (glowEffectCg != null)
            {
                glowEffectCg.gameObject.SetActive(false);
            }
            
            progressSlider.gameObject.SetActive(false);
            rewardAnimations.ForEach(a => a.ResetState());
            topParticleParent.gameObject.SetActive(false);
            topParticleParent.alpha = 0f;
        }
        
        /// <summary>
        /// With withBarInit, the icon and reward labels are set and the slider snaps to StartAmount
        /// before the step data is stored. For example, Start 10, Final 25 and stepCount 4 store
        /// _amount 15 and _stepAmount 3.75.
        /// </summary>
        public void InitializeCounterData(QuestBarUpdateData barUpdateData, int stepCount, bool withBarInit = false)
        {
            if (withBarInit)
            {
                InitProgressBar(barUpdateData);
                SetValueWithoutAnim(barUpdateData.StartAmount, barUpdateData.MaxAmount);
            }
            _barUpdateData = barUpdateData;
            _stepCount = stepCount;
            _amount = _barUpdateData.FinalAmount - _barUpdateData.StartAmount;
            _stepAmount = (float)_amount / stepCount;
        }
        
        public sealed override void ApplyStepAmount(int stepNumber, bool withPopAnimation = false)
        {
            // Runs the async version detached and without cancellation, so the caller doesn't wait
            // for the slider move.
            ApplyStepAmountAsync(stepNumber, withPopAnimation, CancellationToken.None).FireAndForget();
        }

        /// <summary>
        /// Moves the bar to the value for one step number, from 1 up to _stepCount.
        /// </summary>
        public virtual async Task ApplyStepAmountAsync(int stepNumber, bool withPopAnimation, CancellationToken ct)
        {
            // The last step uses FinalAmount directly so truncation can't leave the bar short.
            // With Start 10, step 3 of 4 gives 10 + (int)11.25 = 21, and step 4 gives 25.
            if (stepNumber == _stepCount)
            {
                await SetValue(_barUpdateData.FinalAmount, _barUpdateData.MaxAmount, true, ct);
            }
            else
            {
                await SetValue(_barUpdateData.StartAmount + (int)(stepNumber * _stepAmount), _barUpdateData.MaxAmount, true, ct);
            }
            
            // Stop before Play restarts the pop clip even if it is mid-play.
            if (withPopAnimation)
            {
                iconPopAnimation.Stop(IconPopAnimationName);
                iconPopAnimation.Play(IconPopAnimationName);
            }
        }
        
        /// <summary>
        /// Initialises the bar, plays every step and resolves once _tcs is completed. It throws
        /// OperationCanceledException if ct is cancelled before starting or by the time the steps
        /// finish.
        /// </summary>
        public async Task AnimateProgress(QuestBarUpdateData barUpdateData, int stepsCount, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            
            InitializeCounterData(barUpdateData, stepsCount, true);
            _tcs = new TaskCompletionSource<bool>();

            // An inactive object can't show the count, so the bar jumps to FinalAmount and _tcs
            // completes at once.
            if (gameObject.activeInHierarchy)
            {
                await CountText(ct);
            }
            else
            {
                await SetValue(_barUpdateData.FinalAmount, _barUpdateData.MaxAmount, true, ct);
                _tcs.SetResult(true);
            }
            
            // Both paths have set _tcs by this point, so this await doesn't wait further.
            await _tcs.Task;
            // A count stopped early by cancellation set _tcs to false, and this line turns that
            // into an exception for the caller.
            ct.ThrowIfCancellationRequested();
        }
        
        /// <summary>
        /// Does nothing when no entry matches rewardType. Otherwise it fades the glow in, replays
        /// the clip and polls isPlaying every 100 ms, then starts the glow fade-out without
        /// awaiting it.
        /// </summary>
        public async Task PlayTypedAnimation(RewardType rewardType, CancellationToken ct)
        {
            TypedRewardAnimation anim = rewardAnimations.FirstOrDefault(a => a.RewardType == rewardType);
            if (anim != null)
            {
                await ShowPrizeGlow(true, ct);
                
                anim.Animation.Stop();
                anim.Animation.Play();
                
                while (anim.Animation.isPlaying)
                {
                    // Cancelling ct makes Task.Delay throw, which ends the wait and skips the
                    // fade-out below.
                    await Task.Delay(100, ct);
                }

                ShowPrizeGlow(false, ct).FireAndForget(nameof(PlayTypedAnimation));
            }
        }

        /// <summary>
        /// Activates the glow before fading when showing, and deactivates it only after the fade
        /// when hiding, so the fade is visible both ways. Alpha follows the t value that
        /// ProgressInTime reports, and show is forwarded to it.
        /// </summary>
        protected async Task ShowPrizeGlow(bool show, CancellationToken ct)
        {
            if (show)
            {
                glowEffectCg.gameObject.SetActive(true);
            }

            await TaskHelper.ProgressInTime(prizeGlowAnimationTime, tValue =>
            {
                glowEffectCg.alpha = tValue;
            }, show, ct);

            if (!show)
            {
                glowEffectCg.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Calls ApplyStepAmountAsync for steps 1 to _stepCount in order and awaits each one, so
        /// slider moves never overlap. Cancellation is checked before each step.
        /// </summary>
        private async Task CountText(CancellationToken ct)
        {
            int stepCounter = 0;
            for (int i = 0; i < _stepCount; i++)
            {
                if (ct.IsCancellationRequested)
                {
                    _tcs.SetResult(false);
                    return;
                }
                
                await ApplyStepAmountAsync(++stepCounter, false, ct);
            }
            _tcs.SetResult(true);
            _countingCoroutine = null;
        }

        /// <summary>
        /// Converts the count to a 0–1 slider value and writes text such as "13/40"; for example,
        /// 13 of 40 gives 0.325. A forward move with animated set is tweened, while a backward or
        /// equal value snaps at once.
        /// </summary>
        protected virtual async Task SetValue(int currentProgress, int toNextProgress, bool animated, CancellationToken ct)
        {
            // A zero count maps to 0 without dividing by toNextProgress.
            float nextProgressValue = currentProgress == 0 ? 0f : (float)currentProgress / toNextProgress;

            if (animated && nextProgressValue > progressSlider.value)
            {
                await TaskHelper.ProgressInTime(progressAnimationTime, t =>
                {
                    // Each tick lerps from the slider's current value rather than the starting
                    // value, so the bar eases toward the target.
                    progressSlider.value = Mathf.Lerp(progressSlider.value, nextProgressValue, t);
                }, true, ct);
            }
            else
            {
                progressSlider.value = nextProgressValue;
            }
            
            progressAmount.text = $"{currentProgress}/{toNextProgress}";
        }

        /// <summary>
        /// Fills the bar and replaces the count text; a later SetValue call overwrites both.
        /// </summary>
        public void SetCompletedState()
        {
            progressSlider.value = 1;
            progressAmount.text = "Complete";
        }

        public void SetValueWithoutAnim(int currentProgress, int toNextProgress)
        {
            // With animated false, SetValue reaches no await, so this detached call takes effect
            // immediately.
            SetValue(currentProgress, toNextProgress, false, CancellationToken.None).FireAndForget();
        }

        /// <summary>
        /// InitialData is a tuple: Item4 chooses the staged sprite over the Item1 sprite, Item2 is
        /// the reward type and Item3 is the prize amount.
        /// </summary>
        public void InitProgressBar(QuestBarUpdateData updateData)
        {
            InitProgressBar(updateData.InitialData.Item4 ? stagedSymbolSprite : updateData.InitialData.Item1,
                updateData.InitialData.Item2, updateData.InitialData.Item3);
        }
            
        /// <summary>
        /// Cash and BonusCash amounts use the cash gradient, and every other reward type uses the
        /// default one. It also shows the slider.
        /// </summary>
        public void InitProgressBar(Sprite iconSprite, RewardType rewardType, decimal prizeAmount)
        {
            progressIcon.sprite = iconSprite;
            progressRewardAmount.colorGradientPreset =
                rewardType is RewardType.Cash or RewardType.BonusCash ? cashColorGradient : defaultColorGradient;

            progressRewardIconText.text = rewardType.GetBalanceIcon();
            progressRewardAmount.text = rewardType.GetHumanizedBalanceAmountText(prizeAmount);
            progressSlider.gameObject.SetActive(true);
        }

        /// <summary>
        /// Restarts the icon particles tinted with color, using a lifetime gradient that keeps the
        /// color fixed and fades alpha from 1 to 0.
        /// </summary>
        public void PlayIconParticles(Color color)
        {
            StopIconParticles();
            
            ParticleSystem.MainModule main = iconParticleSystem.main;
            main.startColor = color;

            // Set the gradient for color over lifetime
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = iconParticleSystem.colorOverLifetime;
            colorOverLifetime.color = new Gradient
            {
                colorKeys = new[]
                {
                    new GradientColorKey(color, 0.0f),
                    new GradientColorKey(color, 1.0f)
                },
                alphaKeys = new[]
                {
                    new GradientAlphaKey(1.0f, 0.0f),
                    new GradientAlphaKey(0.0f, 1.0f)
                }
            };

            iconParticleSystem.Play();
        }

        public void StopIconParticles()
        {
            iconParticleSystem.Stop();
        }

        /// <summary>
        /// Returns at once if the parent is already active, so repeated calls don't restart the
        /// fade. Otherwise it activates the parent and eases alpha toward 1.
        /// </summary>
        public async Task PlayTopParticles(CancellationToken ct)
        {
            if (topParticleParent.gameObject.activeSelf)
            {
                return;
            }
            
            float targetAlpha = 1;
            topParticleParent.gameObject.SetActive(true);
            
            await TaskHelper.ProgressInTime(topParticleAnimationTime, t =>
            {
                topParticleParent.alpha = Mathf.Lerp(topParticleParent.alpha, targetAlpha, t);
            }, true, ct);
        }

        /// <summary>
        /// Mirrors PlayTopParticles: it fades alpha toward 0, then deactivates the parent and
        /// forces alpha to exactly 0 so the next fade-in starts from zero.
        /// </summary>
        public async Task StopTopParticles(CancellationToken ct)
        {
            if (!topParticleParent.gameObject.activeSelf)
            {
                return;
            }
            
            float targetAlpha = 0;
            
            await TaskHelper.ProgressInTime(topParticleAnimationTime, t =>
            {
                topParticleParent.alpha = Mathf.Lerp(topParticleParent.alpha, targetAlpha, t);
            }, true, ct);

            topParticleParent.gameObject.SetActive(false);
            topParticleParent.alpha = targetAlpha;
        }
        
        /// <summary>
        /// Rebuilds the bar from QuestsManager state. The last QuestUserProgress entry is taken as
        /// the current quest and matched to a MetaGames entry by QuestNumber.
        /// </summary>
        private void OnProgressionUpdated()
        {
            // Skipped while the manager is checking rewards; RewardsChecked is also routed to this
            // handler.
            if (LazySingleton<QuestsManager>.Instance.IsCheckingForReward)
            {
                return;
            }
            
            // No active quest, no progression or an expired quest hides the bar.
            if (LazySingleton<QuestsManager>.Instance.ActiveQuestData == null ||
                LazySingleton<QuestsManager>.Instance.Progression == null ||
                LazySingleton<QuestsManager>.Instance.ActiveQuestData.IsExpired)
            {
                ResetState();
                return;
            }
            
            var currentQuestProgress = LazySingleton<QuestsManager>.Instance.Progression.Data.QuestUserProgress.Last();
            var currentQuest = LazySingleton<QuestsManager>.Instance.ActiveQuestData.MetaGames.Find(questData => questData.QuestNumber == currentQuestProgress.QuestNumber);
            
            // Onboarding's quest availability flag swaps in the staged icon instead of the quest's
            // symbol.
            InitProgressBar(LazySingleton<UserOnboardingManager>.Instance.IsQuestAvailable ? stagedSymbolSprite : LazySingleton<QuestsManager>.Instance.ActiveQuestData.SymbolIcon, currentQuest.Reward.Type, currentQuest.Reward.Amount);
            SetValueWithoutAnim(currentQuestProgress.Points, currentQuest.Points);

            // The revealed last quest has nothing further to progress to, so the bar either shows
            // Complete or is hidden, depending on showIfQuestCompleted.
            if (currentQuestProgress.QuestNumber == LazySingleton<QuestsManager>.Instance.ActiveQuestData.MetaGames.Last().QuestNumber && currentQuestProgress.Status == QuestMetagameStatus.Revealed)
            {
                if (showIfQuestCompleted)
                {
                    SetCompletedState();
                }
                else
                {
                    ResetState();
                    return;
                }
            }

            progressSlider.gameObject.SetActive(LazySingleton<QuestsManager>.Instance.ActiveQuestData != null);
        }
        
        /// <summary>
        /// Resets only when the quest is gone or expired; other updates are left to
        /// OnProgressionUpdated.
        /// </summary>
        private void OnActiveQuestsUpdated(ActiveQuestData activeQuestData)
        {
            if (activeQuestData == null || LazySingleton<QuestsManager>.Instance.ActiveQuestData.IsExpired)
            {
                ResetState();
            }
        }
        
        /// <summary>
        /// Stops the whole Animation component before playing the named clip, so any clip already
        /// running on it is cut off. The three icon types share iconPopAnimation, and enum values
        /// with no case do nothing.
        /// </summary>
        public async Task ShowAnim(QuestsProgressAnimType type)
        {
            switch (type)
            {
                case QuestsProgressAnimType.Idle:
                    progressBarAnimation.Stop();
                    await progressBarAnimation.PlayAsync(AnimationName(type));
                    break;
                case QuestsProgressAnimType.IconPop:
                    iconPopAnimation.Stop();
                    await iconPopAnimation.PlayAsync(AnimationName(type));
                    break;
                case QuestsProgressAnimType.IconShine:
                    iconPopAnimation.Stop();
                    await iconPopAnimation.PlayAsync(AnimationName(type));
                    break;
                case QuestsProgressAnimType.IconJump:
                    iconPopAnimation.Stop();
                    await iconPopAnimation.PlayAsync(AnimationName(type));
                    break;
                case QuestsProgressAnimType.ProgressBarShine:
                    progressBarAnimation.Stop();
                    await progressBarAnimation.PlayAsync(AnimationName(type));
                    break;
                case QuestsProgressAnimType.RewardIconPop:
                    rewardIconAnimation.Stop();
                    await rewardIconAnimation.PlayAsync(AnimationName(type));
                    break;
                case QuestsProgressAnimType.ProgressBarPrizeShine:
                    progressBarAnimation.Stop();
                    await progressBarAnimation.PlayAsync(AnimationName(type));
                    break;
            }
        }

        /// <summary>
        /// Maps each animation type to its clip name; values outside these cases throw.
        /// </summary>
        private string AnimationName(QuestsProgressAnimType type)
        {
            return type switch
            {
                QuestsProgressAnimType.Idle => ProgressBarIdleAnimationName,
                QuestsProgressAnimType.IconPop => IconPopAnimationName,
                QuestsProgressAnimType.IconShine => IconShineAnimationName,
                QuestsProgressAnimType.IconJump => IconJumpAnimationName,
                QuestsProgressAnimType.ProgressBarShine => ProgressBarShineAnimationName,
                QuestsProgressAnimType.ProgressBarPrizeShine => ProgressBarPrizeShineAnimationName,
                QuestsProgressAnimType.RewardIconPop => RewardIconPopAnimationName,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        /// <summary>
        /// Plays the click sound and opens the quest progression popup without waiting for it.
        /// </summary>
        private void ShowQuestProgressPopup()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<QuestsManager>.Instance.ShowProgressionQuestPopup().FireAndForget(nameof(ShowQuestProgressPopup));
        }
    }
}
