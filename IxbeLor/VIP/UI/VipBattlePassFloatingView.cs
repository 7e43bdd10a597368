/*
 * Drives the home-screen floating widget for the VIP battle pass. It shows key progress as a
 * "current/total" bar, a red-dot count of pending rewards and a countdown, and opens the battle
 * pass popup when tapped. Show fills the widget in one step from pass and progress data.
 * OnVipBattleProgressDetected replays a gain as a sequence: a start animation, a points animation
 * run by VipManager, tweens over each bar segment, then a final animation. The widget listens to
 * VipManager only while enabled, and reports the end of each progress sequence back through the
 * update data's TaskCompletionSource.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.VIP.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassFloatingView : BaseFloatingView
    {
        /// <summary>
        /// Label format for the bar; for example, 3 of 10 keys gives "3/10".
        /// </summary>
        private const string progressBarFormat = "{0}/{1}";
        /// <summary>
        /// Clip names on floatingAnimation; GetAnimationNameFromState maps the manager's state enum
        /// onto these strings.
        /// </summary>
        private const string ShowTimerAnimation = "ShowTimer";
        private const string ShowCollectAnimation = "ShowCollect";
        private const string TimerToProgressAnimation = "TimerToProgress";
        private const string ProgressToTimerAnimation = "ProgressToTimer";
        private const string ProgressToCollectAnimation = "ProgressToCollect";
        private const string CollectToTimerAnimation = "CollectToTimer";
        private const string CollectToProgressAnimation = "CollectToProgress";
        

        [SerializeField] 
        private ProgressBar progressBar;
        [SerializeField] 
        private GameObject dotParent;
        [SerializeField] 
        private TextMeshProUGUI dotCounter;
        [SerializeField] 
        private Image collectButton;
        
        [SerializeField] 
        private IxbeLor.RemoteSettings.AppLaunchPopupOrdering.AppLaunchFloatingNotificationView redDotNotificationView;
        
        [SerializeField] 
        private Animation floatingAnimation;

        [Header("VipBattlePassPopupInfo")]
        [SerializeField] 
        private RectTransform openPopupStartPoint;
        
        /// <summary>
        /// Duration in seconds of each segment tween in AnimateProgressBar, so a list of three
        /// segments takes three times this value.
        /// </summary>
        [SerializeField, Range(0.1f, 1f)] 
        private float progressBarAnimationTime = 0.5f;
        
        
        
        /// <summary>
        /// World position of the popup start anchor, computed from its parent's transform and
        /// handed to VipManager as the point the popup opens from.
        /// </summary>
        private Vector3 IconWorldPosition
        {
            get => openPopupStartPoint.parent.TransformPoint(openPopupStartPoint.localPosition);
        }
        
        
        /// <summary>
        /// Subscription follows enable and disable, so progress events reach only a live widget and
        /// are not received while it is disabled.
        /// </summary>
        private void OnEnable()
        {
            SubscribeToEvents();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Wires the base view, the red-dot view and VipManager's progress event;
        /// UnsubscribeFromEvents removes the same three in the same order.
        /// </summary>
        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            redDotNotificationView.SubscribeToEvents();
            LazySingleton<VipManager>.Instance.VipBattleProgressDetected += OnVipBattleProgressDetected;
        }

        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            redDotNotificationView.UnsubscribeFromEvents();
            LazySingleton<VipManager>.Instance.VipBattleProgressDetected -= OnVipBattleProgressDetected;
        }

        protected override void OnRootClick()
        {
            OnRootClickTask();
        }

        /// <summary>
        /// When isNeedToUpdateFloatingUi is false nothing changes, and the widget keeps whatever it
        /// showed before.
        /// </summary>
        public void Show( Data.ActiveVipBattlePassData data, Data.VipBattlePassUserProgressData progress, bool isNeedToUpdateFloatingUi)
        {
            if (isNeedToUpdateFloatingUi)
            {
                // The fill is a float ratio, so 3 of 10 keys gives 0.3; a KeysAmount of zero gives
                // infinity or NaN rather than throwing.
                progressBar.SetProgress(string.Format(progressBarFormat, progress.CurrentKeysAmount, progress.KeysAmount), (float) progress.CurrentKeysAmount / progress.KeysAmount);
                int redDotCount = progress.PendingRewardsCount;
                
                redDotNotificationView.Initialize(data.PassId);
                
                // The red dot and the opening animation both follow the pending reward count: a
                // count above zero shows the dot and the collect state, and zero hides the dot and
                // shows the timer.
                dotParent.gameObject.SetActive(redDotCount > 0);
                dotCounter.text = $"{redDotCount}";

                floatingAnimation.Play(redDotCount > 0 ? ShowCollectAnimation : ShowTimerAnimation);

                // The callback handed to the timer asks VipManager to refresh battle pass data,
                // passing true.
                timerView.Init(data.EndDate, () =>
                {
                    LazySingleton<VipManager>.Instance.UpdateBattlePassData(true).FireAndForget();
                });
            }
        }

        /// <summary>
        /// This is async void, so the try/catch is the only place errors surface. On failure the
        /// message is logged and FloatingAnimationTcs is set to false, so whoever awaits it is not
        /// left waiting.
        /// </summary>
        private async void OnVipBattleProgressDetected(VipBattlePassUpdateData updateData)
        {
            try
            {
                // The bar is snapped to the first segment's start value before the start
                // animation, so the later tween begins from what is already on screen; an empty
                // list leaves the bar unchanged.
                var initialDataForBar = updateData.ProgressBarUpdateDataList.FirstOrDefault();
                if (initialDataForBar != null)
                {
                    progressBar.SetProgress(string.Format(progressBarFormat, initialDataForBar.StartAmount, initialDataForBar.MaxAmount), (float)initialDataForBar.StartAmount / initialDataForBar.MaxAmount);
                }
                
                await floatingAnimation.PlayAsync(GetAnimationNameFromState(updateData.FloatingStartAnimation));
                
                // VipManager plays the points animation and completes winTcs; the bar tween does
                // not start until then.
                var winTcs = new TaskCompletionSource<bool>();
                LazySingleton<VipManager>.Instance
                    .ShowVipBattlePassWinPointsAnimation(progressBar, winTcs, updateData.Points).FireAndForget();
                await winTcs.Task;
                await AnimateProgressBar(updateData);
                
                // If Progression is null, the count is null and the comparison is false, so the
                // dot hides and the text becomes empty.
                int? redDotCount = LazySingleton<VipManager>.Instance.Progression?.PendingRewardsCount;
                dotParent.gameObject.SetActive(redDotCount > 0);
                dotCounter.text = $"{redDotCount}";

                // With auto-animate, the caller is released first and the widget holds its state
                // for 5 seconds before the final animation. Otherwise the caller is released only
                // after the final animation has played.
                if (updateData.AutoAnimateToFinalState)
                {
                    updateData.FloatingAnimationTcs.TrySetResult(true);
                    await Task.Delay(5000);
                    await floatingAnimation.PlayAsync(GetAnimationNameFromState(updateData.FloatingFinalAnimation));
                }
                else
                {
                    await floatingAnimation.PlayAsync(GetAnimationNameFromState(updateData.FloatingFinalAnimation));
                    updateData.FloatingAnimationTcs.TrySetResult(true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                updateData.FloatingAnimationTcs.TrySetResult(false);
            }
        }

        /// <summary>
        /// Plays the click sound, then starts the popup from the icon's world position without
        /// awaiting it.
        /// </summary>
        protected void OnRootClickTask()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<VipManager>.Instance.TryToShowVipBattlePassPopupAsync(IconWorldPosition).FireAndForget();
        }
        
        /// <summary>
        /// Segments run one after another and each is awaited, so the bar never tweens two segments
        /// at once.
        /// </summary>
        private async Task AnimateProgressBar(VipBattlePassUpdateData updateData)
        {
            foreach (var metaGameUpdateData in updateData.ProgressBarUpdateDataList)
            {
                await AnimateMetaGameProgressProgress(
                    metaGameUpdateData,
                    progressBarAnimationTime
                );
            }
        }
        
        /// <summary>
        /// t is the Lerp factor between StartAmount and FinalAmount. For example, start 3, final 7
        /// and max 10 at t = 0.3 give 4.2, which shows as "5/10" because the label rounds up, with
        /// a fill of 0.42.
        /// </summary>
        private async Task AnimateMetaGameProgressProgress(ProgressBarUpdateData updateData, float time)
        {
            await TaskHelper.ProgressInTime(
                time,
                t =>
                {
                    float currentValue = Mathf.Lerp(updateData.StartAmount, updateData.FinalAmount, t);
                    string progressText = string.Format(
                        progressBarFormat, 
                        Mathf.CeilToInt(currentValue), 
                        updateData.MaxAmount 
                    );
                    
                    float progress = currentValue / updateData.MaxAmount;
                
                    progressBar.SetProgress(progressText, progress);
                }
            );
        }
        
        /// <summary>
        /// Any state not listed falls back to the timer animation.
        /// </summary>
        private string GetAnimationNameFromState(VipBattlePassFloatingAnimationState state)
        {
            string animationName = ShowTimerAnimation;
            
            switch (state)
            {
                case VipBattlePassFloatingAnimationState.ShowTimerAnimation:
                    animationName = ShowTimerAnimation;
                    break;
                case VipBattlePassFloatingAnimationState.ShowCollectAnimation:
                    animationName = ShowCollectAnimation;
                    break;
                case VipBattlePassFloatingAnimationState.TimerToProgressAnimation:
                    animationName = TimerToProgressAnimation;
                    break;
                case VipBattlePassFloatingAnimationState.ProgressToTimerAnimation:
                    animationName = ProgressToTimerAnimation;
                    break;
                case VipBattlePassFloatingAnimationState.ProgressToCollectAnimation:
                    animationName = ProgressToCollectAnimation;
                    break;
                case VipBattlePassFloatingAnimationState.CollectToTimerAnimation:
                    animationName = CollectToTimerAnimation;
                    break;
                case VipBattlePassFloatingAnimationState.CollectToProgressAnimation:
                    animationName = CollectToProgressAnimation;
                    break;
            }
            
            return animationName;
        }
    }
};
