/*
 * Drives the home-screen level-up bonus icon through three display states: off, idle with a
 * countdown, and collect with a pending-rewards count. It animates between these states and can
 * add a locked overlay with a tooltip on top. The public Show picks the target state from the
 * status, plays the matching transition, and updates the timer and red dot. It then awaits the
 * private Show to apply lock or unlock content, and finally completes status.AnimationWaitTcs with
 * true, or with false on an exception. _currentState persists across calls, so repeated Show calls
 * animate only real transitions. Unlocked clicks log analytics, play a sound and ask the manager
 * for the popup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.LevelUpBonus.Data;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using TMPro;
using UnityEngine;

namespace IxbeLor.LevelUpBonus.UI
{
    public class LevelUpBonusFloatingView : BaseFloatingView
    {
        /// <summary>
        /// The field holding this starts at Off, the enum default, so the first status-driven Show
        /// plays the target clip directly instead of a transition clip.
        /// </summary>
        private enum LevelUpBonusFloatingViewState
        {
            Off,
            Idle,
            Collect
        }
        
        /// <summary>
        /// The tooltip stays visible for 5000 ms (five seconds) unless a new tooltip or an outside
        /// touch cancels the wait.
        /// </summary>
        private const int TooltipDelayMilliseconds = 5000;
        
        /// <summary>
        /// These are clip names passed to stateAnimation, so each must match a clip on that
        /// Animation component.
        /// </summary>
        private const string Idle = "Idle";
        private const string Collect = "Collect";
        private const string IdleToCollect = "IdleToCollect";
        private const string CollectToIdle = "CollectToIdle";
        private const string IdleLockToUncloked = "IdleLockToUncloked";

        [SerializeField] private TextMeshProUGUI rewardsDotText;
        [SerializeField] private Animation stateAnimation;
        [SerializeField] private GameObject redDot;
        [SerializeField] private AppLaunchFloatingNotificationView appLaunchNotification;
        [SerializeField] private GameObject lockContent;
        [SerializeField] private TextMeshProUGUI lockLevelToUnclokText;
        [SerializeField] private GameObject tooltip;
        [SerializeField] private TextMeshProUGUI tooltipText;

        /// <summary>
        /// A tooltip is allowed only while locked and while the lock overlay is actually active.
        /// </summary>
        private bool IsTooltipState => _isLocked && lockContent.activeSelf;
        
        private LevelUpBonusFloatingViewState _currentState;
        /// <summary>
        /// This is replaced each time a tooltip opens and set to null when an outside touch cancels
        /// it.
        /// </summary>
        private CancellationTokenSource _tooltipCts;
        private bool _isLocked;
        
        private void OnEnable()
        {
            // Listeners are added on enable and removed in OnDisable, so each enable cycle holds
            // one click listener.
            SubscribeToEvents();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnsubscribeFromEvents();
        }

        public override void SubscribeToEvents()
        {
            rootButton.onClick.AddListener(OnRootClick);
            appLaunchNotification.SubscribeToEvents();
        }

        public override void UnsubscribeFromEvents()
        {
            rootButton.onClick.RemoveListener(OnRootClick);
            appLaunchNotification.UnsubscribeFromEvents();
        }

        protected override void OnRootClick()
        {
            // While locked, a click can only show the tooltip; no analytics are logged and no
            // popup is requested.
            if (_isLocked)
            {
                ShowTooltip();
                return;
            }
            
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "floating_icon", "home", "level_up_bonus");
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<LevelUpBonusManager>.Instance.TryToShowLevelUpBonusPopup(true)
                .FireAndForget();
        }

        /// <summary>
        /// This is async void, so callers cannot await it; status.AnimationWaitTcs is the only
        /// completion signal, and it exists only when a status is given.
        /// </summary>
        public async void Show(LevelUpBonusManager.LevelUpBonusStatus status, LevelUpBonusOnboardingData levelUpBonusOnboardingData, Action timerEnded)
        {
            // With no status, the idle clip and onboarding content are shown only if onboarding is
            // available; no timer is started on this path.
            if (status is null)
            {
                if (levelUpBonusOnboardingData.IsAvailable)
                {
                    stateAnimation.Play(Idle);
                    await Show(new LevelUpBonusOnboardingData(levelUpBonusOnboardingData.Level, true, levelUpBonusOnboardingData.IsAvailable));
                }
            }
            else
            {
                try
                {
                    appLaunchNotification.Initialize(LazySingleton<LevelUpBonusManager>.Instance.LevelUpId);
                    // For example, with 3 pending rewards the dot reads "3". From Idle the timer
                    // is disabled and IdleToCollect is awaited before the red dot hides. From
                    // Collect only the count changes.
                    if (status.PendingRewardsCount > 0)
                    {
                        rewardsDotText.text = status.PendingRewardsCount.ToString();
                        switch (_currentState)
                        {
                            case LevelUpBonusFloatingViewState.Collect:
                                break;
                            case LevelUpBonusFloatingViewState.Off:
                                stateAnimation.Play(Collect);
                                SetRedDot(false);
                                break;
                            case LevelUpBonusFloatingViewState.Idle:
                                timerView.DisableTimerView();
                                await stateAnimation.PlayAsync(IdleToCollect);
                                SetRedDot(false);
                                break;
                        }

                        _currentState = LevelUpBonusFloatingViewState.Collect;
                    }
                    else
                    {
                        // With no pending rewards, the countdown is started from status.EndDate
                        // with timerEnded in every case. From Idle the timer is disabled before it
                        // is initialised again.
                        switch (_currentState)
                        {
                            case LevelUpBonusFloatingViewState.Off:
                                timerView.Init(status.EndDate, timerEnded);
                                stateAnimation.Play(Idle);
                                SetRedDot(status.IsNewProgress);
                                break;
                            case LevelUpBonusFloatingViewState.Collect:
                                timerView.Init(status.EndDate, timerEnded);
                                await stateAnimation.PlayAsync(CollectToIdle);
                                SetRedDot(status.IsNewProgress);
                                break;
                            case LevelUpBonusFloatingViewState.Idle:
                                timerView.DisableTimerView();
                                timerView.Init(status.EndDate, timerEnded);
                                SetRedDot(status.IsNewProgress);
                                break;
                        }
                        
                        _currentState = LevelUpBonusFloatingViewState.Idle;
                    }

                    // Lock content is applied only after the state animation finishes, so the TCS
                    // reports true once both steps are done.
                    await Show(levelUpBonusOnboardingData);
                    status.AnimationWaitTcs?.TrySetResult(true);
                }
                catch (Exception e)
                {
                    // Failures still complete the TCS with false, so an awaiting caller is
                    // released; only the message is logged.
                    status.AnimationWaitTcs?.TrySetResult(false);
                    Debug.LogError($"Exception while showing LevelUpBonus floating : \n{e.Message}");
                }
            }
        }

        private async Task Show(LevelUpBonusOnboardingData levelUpBonusOnboardingData)
        {
            // Available onboarding data drives the lock overlay and texts. Otherwise the view
            // resets to unlocked with a visible timer and empty texts.
            if (levelUpBonusOnboardingData is not null && levelUpBonusOnboardingData.IsAvailable)
            {
                // This is true only on the change from locked to unlocked, for example when the
                // view was locked and IsLocked is now false. The analytics event and the unlock
                // clip then run once, before lockContent is hidden.
                var wasLocked = _isLocked && !levelUpBonusOnboardingData.IsLocked;
                _isLocked = levelUpBonusOnboardingData.IsLocked;
                timerView.gameObject.SetActive(!_isLocked);
                if (wasLocked)
                {
                   MonoSingleton<Analytics>.Instance.LogEvent("unlocked_first_level_up_bonus");
                   await stateAnimation.PlayAsync(IdleLockToUncloked);
                }
                lockContent.SetActive(_isLocked);
                tooltipText.text = $"Reach level {levelUpBonusOnboardingData.Level} to unlock.";
                lockLevelToUnclokText.text = $"Level {levelUpBonusOnboardingData.Level}";
            }
            else
            {
                var emptyString = "";
                timerView.gameObject.SetActive(true);
                _isLocked = false;
                lockContent.SetActive(false);
                tooltipText.text = emptyString;
                lockLevelToUnclokText.text = emptyString;
            }
            
            // Any tooltip left open is hidden after every refresh.
            tooltip.SetActive(false);
        }

        private void ShowTooltip()
        {
            if (IsTooltipState)
            {
                ShowTooltip(TooltipDelayMilliseconds).FireAndForget();
            }
        }

        private async Task ShowTooltip(int delay)
        {
            // Cancelling the previous wait before creating a new source makes repeated clicks
            // restart the five-second window.
            _tooltipCts?.Cancel();
            _tooltipCts = new CancellationTokenSource();
            tooltip.SetActive(true);
            
            try
            {
                // A cancelled delay throws into the catch, which still hides the tooltip and logs
                // the exception.
                await Task.Delay(delay, _tooltipCts.Token);
                HideTooltip();
            }
            catch (Exception e)
            {
                HideTooltip();
                Debug.LogError(e);
            }
        }

        private void HideTooltip()
        {
            tooltip.SetActive(false);
        }

        private void SetRedDot(bool active)
        {
            redDot.SetActive(active);
        }

        protected override void OnAnyTouchBegan(Vector2 screenPoint)
        {
            // A touch inside the view's rect returns early and leaves the timer running. A touch
            // outside cancels the wait, which hides the tooltip through the catch in ShowTooltip.
            if (_tooltipCts is not null)
            {
                // The cast requires the view to sit on a RectTransform.
                var rect = (RectTransform)transform;
                if (TouchOntInRectangle(rect, screenPoint))
                {
                    return;
                }
                _tooltipCts.Cancel();
                _tooltipCts = null;
            }
            
            // This also hides a tooltip when no timer is pending.
            if (IsTooltipState)
            {
                HideTooltip();
            }
        }
    }
}
