/*
 * Shows a challenge floating icon from DynamicChallengeData and reacts to ChallengesManager events
 * for the same tournament. Show stores the data and starts the timer, whose expiry refreshes
 * dynamic challenges. For a completed challenge, Show either plays the fade-out and fade-in
 * completion animation or goes straight to the "1 prize" counter.
 * Preferences.ChallengesWithShownAnimation records which challenge ids have already animated, so
 * each challenge animates once. The red dot is kept across Show calls through IsRedDotActive, and
 * a click or a claim event leads back to ChallengesManager.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.User.Managers;
using TMPro;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.UI
{
    public class DynamicChallengeFloatingView : BaseDynamicFloatingView<DynamicChallengeData>
    {
        /// <summary>
        /// Clip names passed to itemAnimation.PlayAsync, so they must match the clips on that
        /// component.
        /// </summary>
        private const string HideAfterClaimName = "HideAfrerClaim";
        private const string FadeOutToCompleteAnimation = "FadeOutToCompleteAnimation";
        private const string FadeInToCompleteAnimation = "FadeInToCompleteAnimation";
        
        [SerializeField] private GameObject counter;
        [SerializeField] private TextMeshProUGUI prizesToCollectText;
        [SerializeField] private GameObject fakeButton;
        [SerializeField] private Animation itemAnimation;
        [SerializeField] private GameObject redDot;
        [SerializeField] private AppLaunchFloatingNotificationView appLaunchNotification;

        public DynamicChallengeData Data => _data;
        /// <summary>
        /// Mirrors redDot's active state. Show reads it back, so a dot stays lit across refreshes
        /// until a click clears it.
        /// </summary>
        public bool IsRedDotActive { get; private set; }
        
        private DynamicChallengeData _data;
        
        /// <summary>
        /// Called from the base OnEnable and mirrored on disable. It also wires the embedded
        /// app-launch notification, which Show initializes with the challenge id.
        /// </summary>
        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            LazySingleton<ChallengesManager>.Instance.OnChallengeCompleted += OnChallengeCompleted;
            LazySingleton<ChallengesManager>.Instance.OnChallengeClaimed += OnChallengeClaimed;
            appLaunchNotification.SubscribeToEvents();
        }
        
        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            LazySingleton<ChallengesManager>.Instance.OnChallengeCompleted -= OnChallengeCompleted;
            LazySingleton<ChallengesManager>.Instance.OnChallengeClaimed -= OnChallengeClaimed;
            appLaunchNotification.UnsubscribeFromEvents();
        }
        
        public override void Show(DynamicChallengeData dynamicFloatingData, bool isNeedToUpdateUi = true)
        {
            _data = dynamicFloatingData;
            appLaunchNotification.Initialize(dynamicFloatingData.ChallengeId);
            background.sprite = _data.FloatingSprite;
            // When the timer ends, the whole dynamic challenge list is refreshed rather than just
            // this icon.
            timerView.Init(
                _data.EndDate,
                () => LazySingleton<ChallengesManager>.Instance.UpdateDynamicChallenges().FireAndForget());

            if (_data.UserProgressStatus == ChallengeStatus.Completed)
            {
                // With isNeedToUpdateUi false, the completed visuals are skipped, but the
                // analytics event below is still logged.
                if (isNeedToUpdateUi)
                {
                    if (!LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation.Contains(_data.ChallengeId))
                        ShowChallengeCompletedAnimation().FireAndForget();
                    else
                        UpdateCompletedFloatingIconUi();
                }
                
                // Logged on every Show of a completed challenge, not once per challenge.
                MonoSingleton<Analytics>.Instance.LogEvent("completed_challenge_metagame");
            }
            
            // Example: dot already on, no new progress, challenge in progress gives on; new
            // progress on a fresh icon gives on; a completed challenge always gives off.
            SetRedDotActive((IsRedDotActive || _data.IsNewProgress) && _data.UserProgressStatus != ChallengeStatus.Completed);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Final look of a completed challenge: a counter reading 1 and the fake button. This runs
        /// between the two fade clips, or directly when the animation was already shown.
        /// </summary>
        private void UpdateCompletedFloatingIconUi()
        {
            prizesToCollectText.text = "1";
            counter.SetActive(true);
            fakeButton.SetActive(true);
        }
        
        protected override void OnRootClick()
        {
            OnRootClickTask().FireAndForget();
        }

        protected override async Task OnRootClickTask()
        {
            // The "alerted" value is read here, before the click clears the red dot, so it records
            // whether the dot was lit at the time of the click.
            MonoSingleton<Analytics>.Instance.LogEvent(
                "clicked",
                "floating_icon",
                "home",
                "challenge",
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                new StringBuilder()
                    .Append(Analytics.ToKvpFormat("alerted", redDot.activeSelf ? "on" : "off"))
                    .Append(Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString());
            
            SetRedDotActive(false);
            
            await LazySingleton<ChallengesManager>.Instance.ShowDynamicChallenge(_data);
        }
        
        /// <summary>
        /// Event handler entry point. It runs the async completion flow without awaiting it, and
        /// the flow itself always settles tcs.
        /// </summary>
        private void OnChallengeCompleted(string tournamentId, TaskCompletionSource<bool> tcs)
        {
            ChallengeComplete(tournamentId, tcs).FireAndForget();
        }

        private async Task ChallengeComplete(string tournamentId, TaskCompletionSource<bool> tcs)
        {
            // Events are matched by TournamentId, while the shown-animation record is keyed by
            // ChallengeId.
            if (_data.TournamentId != tournamentId)
                return;

            // tcs receives true only when the animation plays now. It receives false when the
            // animation was shown before or when it throws, and in the throwing case the exception
            // is then rethrown.
            if (!LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation.Contains(_data.ChallengeId))
            {
                try
                {
                    await ShowChallengeCompletedAnimation();
                    tcs.TrySetResult(result: true);
                }
                catch (Exception e)
                {
                    tcs.TrySetResult(result: false);
                    Debug.LogError(e);
                    throw;
                }
            }
            else
                tcs.TrySetResult(result: false);
        }

        private async Task ShowChallengeCompletedAnimation()
        {
            try
            {
                await itemAnimation.PlayAsync(FadeOutToCompleteAnimation);
            
                UpdateCompletedFloatingIconUi();
            
                await itemAnimation.PlayAsync(FadeInToCompleteAnimation);
                // A short 150 ms pause after the fade-in before the challenge is recorded and
                // floating updates are re-enabled.
                await Task.Delay(150);
                
                // The collection is assigned back to the property so the Preferences setter
                // receives the updated set. Marking it here prevents a replay on later Show calls.
                var ids = LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation;
                ids.Add(_data.ChallengeId);
                LazySingleton<Preferences>.Instance.ChallengesWithShownAnimation = ids;
                // Runs only after the full animation succeeds, so a failed animation leaves
                // floating UI updates as they were.
                LazySingleton<ChallengesManager>.Instance.SetUpdateFloatingUiEnabled(true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        
        public void SetRedDotActive(bool status)
        {
            redDot.SetActive(status);
            IsRedDotActive = status;
        }
        
        /// <summary>
        /// async void lets the event raiser continue without waiting for the hide animation. A
        /// rethrown exception cannot be awaited or caught by the raiser.
        /// </summary>
        private async void OnChallengeClaimed(string tournamentId)
        {
            try
            {
                if (_data.TournamentId != tournamentId)
                    return;

                await itemAnimation.PlayAsync(HideAfterClaimName);
                // Floating updates are re-enabled before the refresh, presumably so the claimed
                // challenge's icon can be rebuilt or removed.
                LazySingleton<ChallengesManager>.Instance.SetUpdateFloatingUiEnabled(true);
                await LazySingleton<ChallengesManager>.Instance.UpdateDynamicChallenges();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
