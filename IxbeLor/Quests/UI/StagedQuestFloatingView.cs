/*
 * Shows the staged-quest floating icon in one of three looks driven by onboarding data: hidden,
 * locked with a level requirement, or unlocked with a countdown timer. OnStagedQuestsUpdated picks
 * the look and completes the data's IconUnlockTcs, with true only after the unlock clip has
 * played. While the view is locked, a tap shows a tooltip that hides after five seconds or on a
 * touch outside the view; while unlocked, a tap opens the quests screen. When the timer expires,
 * the view refreshes the onboarding states and then the active quest.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.Managers;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;
using TMPro;
using UnityEngine;

namespace IxbeLor.Quests.UI
{
    public class StagedQuestFloatingView : BaseFloatingView
    {
        /// <summary>
        /// How long the tooltip stays up after a tap on the locked view.
        /// </summary>
        private const float TooltipDelaySec = 5f;
        private const string UnlockAnimation = "Unlock";
        
        [Header("Staged Quest")]
        [SerializeField]
        private GameObject lockedStateContainer;
        
        [SerializeField]
        private TextMeshProUGUI lockedStateText;
        
        [SerializeField]
        private Animation floatingAnimation;
        
        [Header("Tooltip")]
        [SerializeField]
        private GameObject tooltipContent;
        
        [SerializeField]
        private TextMeshProUGUI tooltipText;

        /// <summary>
        /// Follows the onboarding data's IsLocked flag and decides whether a tap shows the tooltip
        /// or opens quests.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Non-null while the tooltip's timed display is running; OnAnyTouchBegan reads it to
        /// decide how to treat a touch.
        /// </summary>
        private Coroutine _showTooltipCoroutine;
        
        /// <summary>
        /// Returns the view to its hidden look: it clears the lock flag, hides the background,
        /// timer, tooltip and locked container, and empties both texts.
        /// </summary>
        public override void ResetState()
        {
            _isLocked = false;
            background.gameObject.SetActive(false);
            timerView.DisableTimerView();
            timerView.gameObject.SetActive(false);
            tooltipContent.SetActive(false);
            lockedStateText.text = "";
            tooltipText.SetText("");
            lockedStateContainer.SetActive(false);
        }
        
        /// <summary>
        /// Base subscriptions come first, and UnsubscribeFromEvents removes the same handlers in
        /// the same order.
        /// </summary>
        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated += OnStagedQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.ActiveQuestsUpdated += OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.TriggerUiUpdate += OnActiveQuestsUpdated;
        }
        
        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated -= OnStagedQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.ActiveQuestsUpdated -= OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.TriggerUiUpdate -= OnActiveQuestsUpdated;
        }

        /// <summary>
        /// A locked view shows the tooltip instead of opening the quests screen.
        /// </summary>
        protected override void OnRootClick()
        {
            if (_isLocked)
            {
                ShowTooltip();
                return;
            }
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<QuestsManager>.Instance.ShowQuests(false).FireAndForget();
        }

        /// <summary>
        /// Shows the tooltip if it's not already shown, the root is active and the view is locked.
        /// The tooltip will be displayed for a specified delay before hiding automatically.
        /// </summary>
        private void ShowTooltip()
        {
            // Only show when the tooltip is hidden, the root is active and the view is locked
            if (!tooltipContent.gameObject.activeSelf && gameObject.activeSelf && _isLocked)
            {
                // Start coroutine for displaying tooltip with a delay
                _showTooltipCoroutine = this.SafeStartCoroutine(ShowTooltip(TooltipDelaySec), ref _showTooltipCoroutine);
            }
        }
        
        private IEnumerator ShowTooltip(float delay)
        {
            tooltipContent.SetActive(true);
            
            // Wait for a certain delay before hiding the tooltip
            yield return new WaitForSeconds(delay);
            
            // The handle is cleared before hiding, so later touches no longer treat the tooltip as
            // running.
            _showTooltipCoroutine = null;
            HideTooltip();
        }
        
        private void HideTooltip()
        {
            tooltipContent.SetActive(false);
        }
        
        /// <summary>
        /// Ignores other onboarding data types. Every path that returns normally completes
        /// IconUnlockTcs, and TrySetResult keeps a repeated call from throwing.
        /// </summary>
        private async void OnStagedQuestsUpdated(BaseOnboardingData data)
        {
            try
            {
                if (data is not StagedQuestOnboardingData stagedQuestData)
                {
                    return;
                }

                if (!stagedQuestData.IsAvailable)
                {
                    data.IconUnlockTcs.TrySetResult(false);
                    ResetState();
                    return;
                }

                // The preference flag limits the event to one log each time the flag is set. The
                // flag is cleared whenever available data arrives, whether locked or not.
                if (LazySingleton<Preferences>.Instance.StagedQuestLocked)
                {
                    Analytics.Instance.LogEvent("unlocked_first_quest");
                    LazySingleton<Preferences>.Instance.StagedQuestLocked = false;
                }
                
                // The background shows for both the locked and the unlocked look.
                _isLocked = stagedQuestData.IsLocked;
                background.gameObject.SetActive(true);

                if (stagedQuestData.IsLocked)
                {
                    lockedStateContainer.SetActive(true);
                    timerView.gameObject.SetActive(false);
                    // The same level appears in the locked badge and in the tooltip text.
                    lockedStateText.text =  $"Level {stagedQuestData.Level}";
                    tooltipText.text =  $"Reach level {stagedQuestData.Level} to unlock.";
                }
                else
                {
                    // When the countdown ends, the onboarding states and the active quest are
                    // refreshed.
                    timerView.Init(stagedQuestData.EndAt, () => UpdatedData().FireAndForget());
                    
                    // With ShowUnlock, IconUnlockTcs is completed with true after the clip, and
                    // the method returns. The locked container and timer visibility lines below
                    // don't run on that path.
                    if (data.ShowUnlock)
                    {
                        await floatingAnimation.PlayAsync(UnlockAnimation);
                        data.IconUnlockTcs.TrySetResult(true);
                        return;
                    }

                    lockedStateContainer.SetActive(false);
                    timerView.gameObject.SetActive(true);
                }
                
                data.IconUnlockTcs.TrySetResult(false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A failed onboarding refresh is only logged; the active quest update starts either way.
        /// </summary>
        private async Task UpdatedData()
        {
            try
            {
                await LazySingleton<UserOnboardingManager>.Instance.UpdateOnboardingStates();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            LazySingleton<QuestsManager>.Instance.UpdateActiveQuestAsync().FireAndForget();
        }
        
        /// <summary>
        /// Resets only once onboarding reports the quest unlocked and the active quest is missing
        /// or expired.
        /// </summary>
        private void OnActiveQuestsUpdated(ActiveQuestData activeQuestData)
        {
            if (LazySingleton<UserOnboardingManager>.Instance.IsQuestUnlocked && (activeQuestData == null || activeQuestData.IsExpired))
            {
                ResetState();
            }
        }
        
        /// <summary>
        /// During the timed display, a touch inside the view leaves the tooltip running, while a
        /// touch outside stops the timer. Any visible tooltip is then hidden.
        /// </summary>
        protected override void OnAnyTouchBegan(Vector2 screenPoint)
        {
            // Check if the tooltip coroutine is running, then handle hiding the tooltip.
            if (_showTooltipCoroutine != null)
            {
                RectTransform rt = (RectTransform)transform;
                
                // Ignore input if the touch is within the root area to prevent re-triggering tooltip.
                if (TouchOntInRectangle(rt, screenPoint))
                {
                    return;
                }
                
                this.SafeStopCoroutine(ref _showTooltipCoroutine);
            }

            // If tooltip is active and touch is outside, deactivate tooltip.
            if (tooltipContent.gameObject.activeSelf)
            {
                HideTooltip();
            }
        }
    }
}
