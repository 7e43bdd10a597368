/*
 * Drives the home-screen trophy royale icon, switching between a locked view that shows the unlock
 * level and an unlocked view that shows the rank. The manager's OnTrophyRoyaleStatusUpdated event
 * delivers (previous, current) status pairs, and these decide the view, the unlock animation, the
 * red dot and the VIP badge. Callers supply click and timer-end callbacks through Init, then pair
 * SubscribeToEvents with UnsubscribeFromEvents. Timer ticks count down to a periodic status
 * refresh. Clicks log analytics first and then route to one of three callbacks.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Timing;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.TrophyRoyale.Data;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.User.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.UI
{
    public class TrophyRoyaleFloatingView : ApplyStepController
    {
        private const string Jump = "Jump";
        /// <summary>
        /// Number of timer ticks between forced status refreshes, and also the remaining-time
        /// threshold below which ticks stop triggering them.
        /// </summary>
        private const int NextTrophyStatusUpdateSec = 120;
        
        [SerializeField] 
        private GameObject vipContent;
        
        [Header("Locked State")]
        
        [SerializeField] 
        private GameObject lockedState;
        [SerializeField] 
        private Button lockedStateButton;
        [SerializeField] 
        private TextMeshProUGUI levelText;

        [Space] 
        [Header("Unlocked State")] 
        
        [SerializeField] 
        private GameObject unlockedState;
        [SerializeField] 
        private Button unlockedStateButton;
        [SerializeField] 
        private TextMeshProUGUI rankText;
        [SerializeField] 
        private TimerView timerView;
        [SerializeField]
        private Animation animationState;
        
        [Space]
        
        [SerializeField]
        private RectTransform flyingPointsDestination;

        [SerializeField]
        private GameObject unlockAnimationContainer;
        
        [SerializeField]
        private CanvasGroup unlockAnimationCg;
        
        [SerializeField]
        private GameObject unlockedStateRedDot;
        
        private int _lockedUntilLevel;
        private int _currentRank;
        /// <summary>
        /// Tick countdown to the next refresh. Each status update and ResetState set it back to the
        /// full interval.
        /// </summary>
        private int _timeLeftToUpdateTrophyStatusSec = NextTrophyStatusUpdateSec;
        /// <summary>
        /// Copied from the current status and handed to TimerEnded when the unlocked timer runs
        /// out.
        /// </summary>
        private bool _isNeedToReveal;

        /// <summary>
        /// The four callbacks default to no-ops. Init replaces them by assignment, so only the
        /// latest set of callbacks runs.
        /// </summary>
        private event Action<int, DateTime> LockedStateClicked = (a, b) => { };
        private event Action<DateTime, bool> ActiveStateClicked = (a, b) => { };
        private event Action<DateTime, bool> InactiveStateClicked = (a, b) => { };
        private event Action<bool, bool> TimerEnded = (a, b) => { };
        private DateTime _endDate;
        private bool _isRedDotActive;
        private bool _isVipStatus;

        /// <summary>
        /// Where flying points animate toward.
        /// </summary>
        public override RectTransform TargetRect => flyingPointsDestination;

        private void OnDisable()
        {
            timerView.DisableTimerView();
        }
        
        public void SubscribeToEvents()
        {
            lockedStateButton.onClick.AddListener(LockedStateOnClick);
            unlockedStateButton.onClick.AddListener(UnlockedStateOnClick);
            LazySingleton<TrophyRoyaleManager>.Instance.OnTrophyRoyaleStatusUpdated += OnTrophyRoyaleStatusUpdated;
        }

        public void UnsubscribeFromEvents()
        {
            lockedStateButton.onClick.RemoveListener(LockedStateOnClick);
            unlockedStateButton.onClick.RemoveListener(UnlockedStateOnClick);
            LazySingleton<TrophyRoyaleManager>.Instance.OnTrophyRoyaleStatusUpdated -= OnTrophyRoyaleStatusUpdated;
        }

        /// <summary>
        /// Must run before clicks or timer ends occur, or the no-op defaults swallow them.
        /// </summary>
        public void Init(Action<int, DateTime> lockedStateClicked, Action<DateTime, bool> activeStateClicked, 
            Action<DateTime, bool> inactiveStateClicked, Action<bool, bool> timerEnded)
        {
            LockedStateClicked = lockedStateClicked;
            ActiveStateClicked = activeStateClicked;
            InactiveStateClicked = inactiveStateClicked;
            TimerEnded = timerEnded;
        }

        /// <summary>
        /// Hides every state and clears rank, level, end date and the refresh countdown, returning
        /// the icon to a blank state before the next status arrives.
        /// </summary>
        public void ResetState()
        {
            timerView.DisableTimerView();
            lockedState.SetActive(false);
            unlockedState.SetActive(false);
            vipContent.SetActive(false);
            unlockAnimationContainer.SetActive(false);

            _lockedUntilLevel = 0;
            _currentRank = 0;
            _isNeedToReveal = false;
            _endDate = new DateTime();
            _timeLeftToUpdateTrophyStatusSec = NextTrophyStatusUpdateSec;
        }

        /// <summary>
        /// The VIP badge uses the flag from the previous update; OnTrophyRoyaleStatusUpdated sets
        /// it again afterward.
        /// </summary>
        private void ShowLockedState(string level, DateTime endDate)
        {
            levelText.text = level;
            timerView.Init(endDate, OnTimerEnd, OnTimerTick);
            lockedState.SetActive(true);
            unlockedState.SetActive(false);
            unlockAnimationContainer.SetActive(false);
            vipContent.SetActive(_isVipStatus);
        }
        
        /// <summary>
        /// When animating, fades the overlay in over 0.6 seconds, swaps the content beneath it,
        /// plays Jump, runs a 0.4 second pass with the last argument false, then hides the overlay.
        /// It finishes by completing the status task with whether the animation played, so code
        /// awaiting the unlock can continue.
        /// </summary>
        private async Task ShowUnlockedState(TrophyRoyaleStatus status, bool unlockAnimation, bool isRedDotAvailable)
        {
            unlockAnimationContainer.SetActive(false);
            _currentRank = status.Rank;
            
            if (unlockAnimation)
            {
                unlockAnimationCg.alpha = 0;
                unlockAnimationContainer.SetActive(true);
                await TaskHelper.ProgressInTime(0.6f, 
                    p => { unlockAnimationCg.alpha = p; }, true);
            }
            
            // Rank 0 means no rank yet, so the text reads Locked even in the unlocked view.
            rankText.text = _currentRank == 0 ? "Locked" : $"{_currentRank}";
            timerView.Init(status.EndDate, OnTimerEnd, OnTimerTick);
            unlockedState.SetActive(true);
            lockedState.SetActive(false);
            vipContent.SetActive(_isVipStatus);
            
            if (unlockAnimation)
            {
                animationState.Play(Jump);
                await TaskHelper.ProgressInTime(0.4f,
                    p => { unlockAnimationCg.alpha = p; }, false);
                unlockAnimationContainer.SetActive(false);
            }

            SetRedDotActive(isRedDotAvailable);
            status.UnlockAnimationTcs?.SetResult(unlockAnimation);
        }

        /// <summary>
        /// A refresh is requested only when more than 120 remain on the timer and the countdown has
        /// reached zero. Example: countdown at 0 with 500 remaining triggers a refresh and resets
        /// the countdown to 120. With 100 remaining, the countdown simply keeps decreasing, and the
        /// timer end handles the final update.
        /// </summary>
        private void OnTimerTick(double remainingTime)
        {
            if (remainingTime > NextTrophyStatusUpdateSec && _timeLeftToUpdateTrophyStatusSec <= 0)
            {
                _timeLeftToUpdateTrophyStatusSec = NextTrophyStatusUpdateSec;
                LazySingleton<TrophyRoyaleManager>.Instance.UpdateTrophyRoyaleStatus().FireAndForget();
            }
            else
            {
                _timeLeftToUpdateTrophyStatusSec--;
            }
        }
        
        /// <summary>
        /// When the unlocked view is showing, the caller decides what follows. When the locked
        /// view's time runs out, the icon asks the manager for fresh status instead.
        /// </summary>
        private void OnTimerEnd()
        {
            if (unlockedState.activeInHierarchy)
            {
                TimerEnded.Invoke(_isNeedToReveal, vipContent.activeSelf);
            }
            else
            {
                LazySingleton<TrophyRoyaleManager>.Instance.UpdateTrophyRoyaleStatus().FireAndForget();
            }
        }
        
        /// <summary>
        /// Item1 is the previous status and may be null on the first update; Item2 is the current
        /// one. The handler is async void, so the try/catch is the only place its exceptions are
        /// caught and logged.
        /// </summary>
        private async void OnTrophyRoyaleStatusUpdated((TrophyRoyaleStatus, TrophyRoyaleStatus) status)
        {
            try
            {
                _timeLeftToUpdateTrophyStatusSec = NextTrophyStatusUpdateSec;
                
                // The unlock animation plays only for a real locked-to-unlocked transition, never
                // on the first update.
                var showUnlock = status.Item1 is { IsLocked: true } && status.Item2.IsLocked == false;
                var showRedDot = false;

                if (status.Item1 != null)
                {
                    // The red dot stays on once lit, and lights when the rank goes from 0 to
                    // nonzero or the end date changes. Example: previous rank 0, current rank 5
                    // turns it on. On the first update it stays off.
                    showRedDot = _isRedDotActive || (status.Item2.Rank != 0 && status.Item1.Rank == 0) ||
                                 status.Item1.EndDate != status.Item2.EndDate;
                }
                
                // Stops the running timer before either Show method starts a new one.
                timerView.DisableTimerView();
                _isNeedToReveal = status.Item2.IsNeedToReveal;
                _endDate = status.Item2.EndDate;
                
                if (status.Item2.IsLocked)
                {
                    // No animation happens on the locked path, so any waiter is released with
                    // false.
                    status.Item2.UnlockAnimationTcs?.SetResult(false);
                    _lockedUntilLevel = status.Item2.Level;
                    ShowLockedState($"Level {_lockedUntilLevel}", status.Item2.EndDate);
                }
                else
                {
                    if (status.Item2.Rank != 0)
                    {
                        // Item1?.Rank == 0 is false when Item1 is null, so the event logs only on
                        // a seen rank change from 0.
                        if (status.Item1?.Rank == 0)
                        {
                            Analytics.Instance.LogEvent("unlocked_trophy_royale");
                        }
                    }
                    await ShowUnlockedState(status.Item2, showUnlock, showRedDot);
                }

                // After an unlock animation, the dot is cleared even if ShowUnlockedState just lit
                // it.
                if (showUnlock)
                {
                    SetRedDotActive(false);
                }
                
                // Applied after the Show methods, which used the previous VIP flag.
                _isVipStatus = status.Item2.IsVip;
                vipContent.SetActive(_isVipStatus);
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception on updating trophy royale status $" + ex.Message);
            }
        }

        private void LockedStateOnClick()
        {
            SendAnalyticsForState("locked");
            LockedStateClicked.Invoke(_lockedUntilLevel, _endDate);
        }
        
        /// <summary>
        /// Analytics are sent before the red dot is cleared, so "alerted" reports its state at
        /// click time. A positive rank goes to the active callback, and rank 0 goes to the inactive
        /// one.
        /// </summary>
        private void UnlockedStateOnClick()
        {
            SendAnalyticsForState(_currentRank > 0 ? "unlocked" : "locked");
            SetRedDotActive(false);
            
            if (_currentRank > 0)
            {
                ActiveStateClicked.Invoke(_endDate, vipContent.activeSelf);
            }
            else
            {
                InactiveStateClicked.Invoke(_endDate, vipContent.activeSelf);
            }
        }

        /// <summary>
        /// Builds the misc string from key-value pairs. VIP_Only comes from the user's data, not
        /// from the icon's VIP status.
        /// </summary>
        private void SendAnalyticsForState(string state)
        {
            var extraParams = new StringBuilder("")
                    .Append(Analytics.ToKvpFormat("alerted", _isRedDotActive? "on" : "off"))
                    .Append(Analytics.ToKvpFormat("time_left", TimeManager.GetTimeDefaultFormatted(timerView.RemainingTimeInSeconds)))
                    .Append(Analytics.ToKvpFormat("trophy_royale_rank", _currentRank))
                    .Append(Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip)).ToString();
            
            Analytics.Instance.LogEvent("clicked", "floating_icon", "home", "trophy_royale", state, misc:extraParams);
        }
        
        /// <summary>
        /// Intentionally empty; this view only supplies TargetRect for the step animation.
        /// </summary>
        public override void ApplyStepAmount(int stepNumber, bool withPopAnimation = false)
        {
        }
        
        /// <summary>
        /// Keeps the dot object and the flag read by analytics and by the next status update in
        /// step.
        /// </summary>
        private void SetRedDotActive(bool isActive)
        {
            unlockedStateRedDot.SetActive(isActive);
            _isRedDotActive = isActive;
        }
    }
}
