/*
 * Animates trophy royale point icons flying to a target. Every icon shows the intent's points,
 * pops in, pauses, then launches in turn along a path to the active ApplyStepController's target
 * rect. Each arrival reported by PathAnimationController advances that controller's displayed
 * step, and the first arrival raises FirstPointReachedTarget. ShowWinPointsAnimation returns once
 * as many arrivals as icons have been counted. ResetState hides every icon and restores full
 * opacity for the next run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.Core.Tools;
using IxbeLor.Core.Utils;
using IxbeLor.TrophyRoyale.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleWinPointsAnimationView : NavView<TrophyRoyaleWinPointsAnimationViewIntent>
    {
        [SerializeField] private List<TrophyRoyaleWinPoint> winPoints = new();
        [SerializeField] private PathAnimationController pathAnimationController;
        [SerializeField] private ApplyStepController applyStepController;
        [SerializeField] private int delayBetweenPointsInMs = 60;
        [SerializeField] private ParticleSystem rootParticles;
        
        /// <summary>
        /// Starts with an empty handler, so Invoke needs no null check.
        /// </summary>
        public event Action FirstPointReachedTarget = () => { };
        
        private const int FirstPointIndex = 0;
        /// <summary>
        /// Index of the eighth serialized point, so the list must hold at least eight entries.
        /// </summary>
        private const int LastPointIndex = 7;
        /// <summary>
        /// Arrival bookkeeping, reset by SetPathAnimationWaiter at the start of each run.
        /// </summary>
        private int _iconsAmount;
        private int _animatedIconsCounter;
        private TaskCompletionSource<bool> _iconsAnimationTcs;
        private ApplyStepController _currentActiveController;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            pathAnimationController.PathFinishReached += OnPathFinishReached;
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            pathAnimationController.PathFinishReached -= OnPathFinishReached;
        }

        public override void ResetState()
        {
            for (int i = 0; i < winPoints.Count; i++)
            {
                TrophyRoyaleWinPoint winPoint = winPoints[i];
                winPoint.gameObject.SetActive(false);
                winPoint.CanvasGroup.alpha = 1;
            }
        }

        public override void Initialize()
        {
            _currentActiveController = applyStepController;
            for (int i = 0; i < winPoints.Count; i++)
            {
                winPoints[i].ScoreText.text = Intent.Points.ToString();
            }
        }

        public async Task ShowWinPointsAnimation(CancellationToken ct)
        {
            // Armed before any icon moves, so every arrival in this run counts toward a fresh
            // counter and a fresh completion source.
            SetPathAnimationWaiter(winPoints.Count);

            await pathAnimationController.UpdateDestinationPoint(_currentActiveController.TargetRect);
                
            // While the icons pop in, only the last point shows its score text. The swap below
            // moves the text back to the first point before launch.
            winPoints[FirstPointIndex].ScoreText.gameObject.SetActive(false);
            winPoints[LastPointIndex].ScoreText.gameObject.SetActive(true);
            
            for (int i = 0; i < winPoints.Count; i++)
            {
                winPoints[i].gameObject.SetActive(true);
                winPoints[i].transform.localScale = Vector3.zero;
            }
            
            rootParticles.Play();

            await TaskHelper.ProgressInTime(0.25f, (p) =>
            {
                for (int i = 0; i < winPoints.Count; i++)
                {
                    // Progress p is clamped so the icons start at 0.2 scale. For example, p = 0.1
                    // gives 0.2, p = 0.5 gives 0.5 and p = 1 gives full size.
                    float scaleVal = Mathf.Clamp(p, 0.2f, 1f);
                    winPoints[i].transform.localScale = new Vector3(scaleVal, scaleVal, scaleVal);

                }
            }, true, ct);

            await Task.Delay(500, ct);

            winPoints[FirstPointIndex].ScoreText.gameObject.SetActive(true);
            winPoints[LastPointIndex].ScoreText.gameObject.SetActive(false);
            
            for (int i = 0; i < winPoints.Count; i++)
            {
                TrophyRoyaleWinPoint currentWinPoint = winPoints[i];
                
                currentWinPoint.StartParticles();
                // Launches are not awaited. With the default 60 ms delay and eight points, the
                // last icon leaves about 420 ms after the first, and completion is tracked
                // separately through the arrival counter.
                pathAnimationController.Animate(currentWinPoint.transform, i, ct, true);
                
                await Task.Delay(delayBetweenPointsInMs, ct);
            }
            
            // Resolved only by OnPathFinishReached, not by ct.
            await _iconsAnimationTcs.Task;
        }

        private async Task AnimateFadeIn(CancellationToken ct)
        {
            List<Task> tasks = new List<Task>();

            for (int i = 0; i < winPoints.Count; i++)
            {
                TrophyRoyaleWinPoint currentPoint = winPoints[i];
                tasks.Add(currentPoint.StartFadeOut(ct));
            }

            await Task.WhenAll(tasks);
        }

        private void SetPathAnimationWaiter(int iconsAmount)
        {
            _animatedIconsCounter = 0;
            _iconsAmount = iconsAmount;
            _iconsAnimationTcs = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Runs once for each icon that reaches the path end. ApplyStepAmount receives the running
        /// count, so with eight icons it sees 1 through 8.
        /// </summary>
        private void OnPathFinishReached()
        {
            _animatedIconsCounter++;
            
            _currentActiveController.ApplyStepAmount(_animatedIconsCounter, false);
            
            if (_animatedIconsCounter == _iconsAmount)
                _iconsAnimationTcs.SetResult(true);

            if (_animatedIconsCounter == 1)
                FirstPointReachedTarget.Invoke();
        }
    }
}
