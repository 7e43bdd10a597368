/*
 * Flies trophy royale win-point icons along a path into the target of an ApplyStepController.
 * Initialize subscribes to the path controller's finish event and sets every icon's score text;
 * ShowWinPointsAnimation reveals and scales the icons, launches each along the path in turn, and
 * waits until a finish has been counted for every icon. Each finish applies the running count to
 * the controller. Initialize must run before ShowWinPointsAnimation, and ResetState removes the
 * subscription Initialize added.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Tools;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.TrophyRoyale.UI;
using UnityEngine;

namespace IxbeLor.Leaderboard.UI
{
    public class LeaderboardTRBoosterPointsAnimation : MonoBehaviour
    {
        [SerializeField]
        private List<TrophyRoyaleWinPoint> winPoints = new List<TrophyRoyaleWinPoint>();

        [SerializeField]
        private PathAnimationController pathAnimationController;

        [SerializeField]
        private ParticleSystem rootParticles;

        [SerializeField]
        private int delayBetweenPointsInMs = 75;

        /// <summary>
        /// Per-run state, reset by SetPathAnimationWaiter at the start of each animation.
        /// </summary>
        private int _iconsAmount;
        private int _animatedIconsCounter;
        private TaskCompletionSource<bool> _iconsAnimationTcs;
        private ApplyStepController _currentActiveController;

        public int ElementsCount => winPoints.Count;

        /// <summary>
        /// Unsubscribes the finish handler, hides every icon and returns it to its local origin.
        /// </summary>
        public void ResetState()
        {
            pathAnimationController.PathFinishReached -= OnPathFinishReached;
            
            for (int i = 0; i < winPoints.Count; i++)
            {
                TrophyRoyaleWinPoint wp = winPoints[i];
                wp.gameObject.SetActive(false);
                wp.transform.localPosition = Vector3.zero;
            }
        }

        public void Initialize(ApplyStepController applyStepController, int pointsToAdd)
        {
            pathAnimationController.PathFinishReached += OnPathFinishReached;
            _currentActiveController = applyStepController;

            for (int i = 0; i < winPoints.Count; i++)
            {
                // Every icon shows the same pointsToAdd value.
                winPoints[i].ScoreText.text = pointsToAdd.ToString();
            }
        }

        public async Task ShowWinPointsAnimation(CancellationToken ct)
        {
            // Set before any icon starts moving, so each finish callback counts against this run.
            SetPathAnimationWaiter(winPoints.Count);
            await pathAnimationController.UpdateDestinationPoint(_currentActiveController.TargetRect);

            for (int i = 0; i < winPoints.Count; i++)
            {
                winPoints[i].gameObject.SetActive(true);
                winPoints[i].transform.localScale = Vector3.zero;
            }

            rootParticles.Play();

            await TaskHelper.ProgressInTime(0.25f,
                p =>
                {
                    for (int i = 0; i < winPoints.Count; i++)
                    {
                        // The clamp makes scale start at 0.2 instead of 0: p 0.1 gives 0.2, p 0.6
                        // gives 0.6.
                        float progress = Mathf.Clamp(p, 0.2f, 1.0f);
                        winPoints[i].transform.localScale = new Vector3(progress, progress, progress);
                    }
                }, true, ct);

            await Task.Delay(200, ct);

            for (int i = 0; i < winPoints.Count; i++)
            {
                TrophyRoyaleWinPoint wp = winPoints[i];
                // Not awaited; icons start delayBetweenPointsInMs apart, and each icon's particles
                // start after that delay.
                pathAnimationController.Animate(wp.transform, i, ct);

                await Task.Delay(delayBetweenPointsInMs, ct);
                wp.StartParticles();
            }

            // Completes when OnPathFinishReached has counted every icon.
            await _iconsAnimationTcs.Task;
        }

        private async Task AnimateFadeIn(CancellationToken ct)
        {
            List<Task> allTasks = new List<Task>();

            for (int i = 0; i < winPoints.Count; i++)
            {
                TrophyRoyaleWinPoint wp = winPoints[i];
                allTasks.Add(wp.StartFadeOut(ct));
            }

            await Task.WhenAll(allTasks);
        }

        private void SetPathAnimationWaiter(int iconsAmount)
        {
            _animatedIconsCounter = 0;
            _iconsAmount = iconsAmount;
            _iconsAnimationTcs = new TaskCompletionSource<bool>();
        }

        private void OnPathFinishReached()
        {
            _animatedIconsCounter++;
            // The cumulative count is applied, so the third arrival applies 3; when the count
            // equals the icon total, the waiting task completes.
            _currentActiveController.ApplyStepAmount(_animatedIconsCounter, false);

            if (_animatedIconsCounter == _iconsAmount)
            {
                _iconsAnimationTcs.SetResult(true);
            }
        }
    }
}
