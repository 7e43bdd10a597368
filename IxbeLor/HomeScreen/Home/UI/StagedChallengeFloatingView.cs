/*
 * Drives a home screen floating icon for an onboarding staged challenge. Show picks the sprite for
 * the first or second challenge, shows either a locked level label or a running timer, sets a red
 * dot for new unfinished progress and plays unlock or completion animations. Tapping a locked icon
 * opens a tooltip that closes after five seconds or on a touch outside the icon; tapping an
 * unlocked one clears the red dot and asks the challenges manager to open the challenge. The
 * onboarding data's IconUnlockTcs is completed when Show finishes, so callers can await the icon's
 * setup.
 */
using System;
using System.Collections;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Home.UI
{
    public class StagedChallengeFloatingView : BaseFloatingView
    {
        private const float TooltipDelaySec = 5f;

        private const string UnlockAnimation = "Unlock";
        private const string CompleteAnimation = "Complete";
        private const string ToCompleteAnimation = "ToComplete";
        
        [SerializeField] private Animation floatingAnimation;

        [SerializeField] private GameObject lockedContainer;
        [SerializeField] private TextMeshProUGUI lockedStateText;

        [SerializeField] private Sprite firstChallengeSprite;
        [SerializeField] private Sprite secondChallengeSprite;

        [Header("Tooltip")] [SerializeField] private GameObject tooltipContent;
        [SerializeField] private TextMeshProUGUI tooltipText;

        [SerializeField] private GameObject redDot;
        private StagedChallengeData _data;
        public StagedChallengeData Data => _data;

        /// <summary>
        /// Set by Show from the data and read on tap to choose between the tooltip and opening the
        /// challenge.
        /// </summary>
        public bool IsLocked { get; private set; }
        public bool IsRedDotActive { get; private set; }

        private Coroutine _showTooltipCoroutine;

        private void OnEnable()
        {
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
        }

        public override void UnsubscribeFromEvents()
        {
            rootButton.onClick.RemoveListener(OnRootClick);
        }

        /// <summary>
        /// Blanks the locked label and tooltip text and stops the timer after the base reset;
        /// IsLocked, the red dot and stored data keep their values.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            tooltipContent.SetActive(false);

            lockedStateText.text = "";
            tooltipText.SetText("");

            lockedContainer.SetActive(false);
            
            timerView.DisableTimerView();
        }

        protected override void OnRootClick()
        {
            if (IsLocked)
            {
                ShowTooltip();
            }
            else
            {
                SetRedDotActive(false);
                LazySingleton<ChallengesManager>.Instance.ShowStagedChallenge().FireAndForget();
            }
        }
        
        /// <summary>
        /// Starts the tooltip only when it is not already visible, the view is active and still
        /// locked, so repeated taps during the five seconds do nothing.
        /// </summary>
        private void ShowTooltip()
        {
            if (!tooltipContent.gameObject.activeSelf &&
                gameObject.activeSelf &&
                IsLocked)
            {
                _showTooltipCoroutine =
                    this.SafeStartCoroutine(ShowTooltip(TooltipDelaySec), ref _showTooltipCoroutine);
            }
        }

        /// <summary>
        /// Clears the stored handle before hiding so OnAnyTouchBegan knows no tooltip timer is
        /// running.
        /// </summary>
        IEnumerator ShowTooltip(float delay)
        {
            tooltipContent.SetActive(true);

            yield return new WaitForSeconds(delay);

            _showTooltipCoroutine = null;

            HideTooltip();
        }

        private void HideTooltip()
        {
            tooltipContent.SetActive(false);
        }

        private void Hide()
        {
            ResetState();
        }

        /// <summary>
        /// Runs as async void, so failures are caught and reported through IconUnlockTcs as false;
        /// an unavailable challenge is hidden and reported as true.
        /// </summary>
        public async void Show(StagedChallengeOnboardingData data, Action timerEnded)
        {
            try
            {
                if (!data.IsAvailable)
                {
                    Hide();
                    data.IconUnlockTcs.TrySetResult(true);
                    return;
                }

                switch (data.ChallengeType)
                {
                    case ChallengeType.OnboardingFirst3xTimes:
                        background.sprite = firstChallengeSprite;
                        break;
                    case ChallengeType.OnboardingSecond3xCashTimes:
                        // Logs the unlock event only while the preference flag is still set and
                        // then clears it, so later calls for the second challenge skip the event.
                        if (LazySingleton<Preferences>.Instance.SecondStagedChallengeLocked)
                        {
                            MonoSingleton<Analytics>.Instance.LogEvent("unlocked_second_challenge");
                            LazySingleton<Preferences>.Instance.SecondStagedChallengeLocked = false;
                        }
                        background.sprite = secondChallengeSprite;
                        break;
                    default:
                        return;
                }
                
                IsLocked = data.IsLocked;

                background.gameObject.SetActive(true);

                if (data.IsLocked)
                {
                    lockedContainer.SetActive(true);

                    lockedStateText.text = string.Format("Level {0}", data.Level);
                    tooltipText.text = $"Reach level {data.Level} to unlock.";

                    timerView.DisableTimerView();
                }
                else
                {
                    // The timer gets the caller's callback for when EndDate is reached, and the
                    // unlock animation is awaited before the locked container is hidden.
                    timerView.Init(data.EndDate, timerEnded);

                    if (data.ShowUnlock)
                    {
                        await floatingAnimation.PlayAsync(UnlockAnimation);
                    }

                    lockedContainer.SetActive(false);

                    lockedStateText.text = "";
                    tooltipText.text = "";
                }

                if (data.StagedChallengeData != null)
                {
                    _data = data.StagedChallengeData;

                    // The dot stays on once set and turns on for new progress, but completion
                    // forces it off; for example, already on with status Completed gives off, and
                    // off with new progress and another status gives on.
                    SetRedDotActive((IsRedDotActive || data.StagedChallengeData.IsNewProgress) &&
                                    data.StagedChallengeData.UserProgressStatus != ChallengeStatus.Completed);

                    // A completion seen for the first time plays ToComplete only when the data
                    // asks for it; an already known completion plays Complete.
                    if (data.StagedChallengeData.UserProgressStatus == ChallengeStatus.Completed)
                    {
                        if (data.StagedChallengeData.IsNewProgress)
                        {
                            if (data.ShowComplete)
                            {
                                await floatingAnimation.PlayAsync(ToCompleteAnimation);
                            }
                        }
                        else
                        {
                            await floatingAnimation.PlayAsync(CompleteAnimation);
                        }
                    }
                }

                data.IconUnlockTcs.TrySetResult(true);
            }
            catch (Exception e)
            {
                Debug.LogError(e);

                data.IconUnlockTcs.TrySetResult(false);
            }
        }

        private void StagedChallengeCompleted()
        {
            Hide();
        }

        /// <summary>
        /// While the tooltip timer runs, a touch inside this view's rectangle leaves the tooltip
        /// open; other touches stop the timer and hide it.
        /// </summary>
        protected override void OnAnyTouchBegan(Vector2 screenPoint)
        {
            if (_showTooltipCoroutine != null)
            {
                var recTransform = (RectTransform)transform;

                if (TouchOntInRectangle(recTransform, screenPoint))
                {
                    return;
                }

                this.SafeStopCoroutine(ref _showTooltipCoroutine);
            }

            if (tooltipContent.gameObject.activeSelf)
            {
                HideTooltip();
            }
        }

        /// <summary>
        /// Keeps the red dot object and IsRedDotActive in step; Show reads the property back to
        /// keep a dot that is already on.
        /// </summary>
        public void SetRedDotActive(bool status)
        {
            redDot.SetActive(status);
            IsRedDotActive = status;
        }
    }
}
