/*
 * Animates battle-pass win points: every point is set to the same score, scales in, then flies
 * along a path to the active step controller's target rect. Each arrival is counted and passed to
 * that controller as the new step amount. ShowWinPointsAnimation completes once every point has
 * arrived, and the first arrival raises FirstPointReachedTarget.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Tools;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.VIP.UI;
using UnityEngine;

namespace IxbeLor.VIP.Views
{
    /// <summary>
    /// Points is the number shown on each win point. ApplyStepController supplies the flight
    /// destination and receives the arrival counts.
    /// </summary>
    public class VipBattlePassWinPointsAnimationViewIntent
    {
        public int Points;
        public ApplyStepController ApplyStepController;
    }

    public class VipBattlePassPointsAnimationView : NavView<VipBattlePassWinPointsAnimationViewIntent>
    {
        public event Action FirstPointReachedTarget = () => { };
        
        [SerializeField] private List<VipBattlePassWinPoint> winPoints = new List<VipBattlePassWinPoint>();
        [SerializeField] private PathAnimationController pathAnimationController;
        [SerializeField] private ParticleSystem rootParticles;
        [SerializeField] private int delayBetweenPointsInMs = 75;
        
        /// <summary>
        /// Arrival-tracking state, reset by SetPathAnimationWaiter for each run and advanced only
        /// by OnPathFinishReached.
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

        /// <summary>
        /// Hides every point and moves it back to the local origin, so each run starts its flights
        /// from the same spot.
        /// </summary>
        public override void ResetState()
        {
            for (var i = 0; i < winPoints.Count; i++)
            {
                var winPoint = winPoints[i];
                winPoint.gameObject.SetActive(false);
                winPoint.transform.localPosition = Vector3.zero;
            }
        }

        public override void Initialize()
        {
            _currentActiveController = Intent.ApplyStepController;
            for (var i = 0; i < winPoints.Count; i++)
            {
                winPoints[i].ScoreText.text = Intent.Points.ToString();
            }
        }

        public async Task ShowWinPointsAnimation(CancellationToken ct)
        {
            // The counter and completion source must exist before any flight starts. Otherwise an
            // early PathFinishReached would use a stale or null completion source.
            SetPathAnimationWaiter(winPoints.Count);
            await pathAnimationController.UpdateDestinationPoint(_currentActiveController.TargetRect);
            
            for (var i = 0; i < winPoints.Count; i++)
            {
                var winPoint = winPoints[i];
                winPoint.gameObject.SetActive(true);
                winPoint.transform.localScale = Vector3.zero;
            }
            rootParticles.Play();
            await TaskHelper.ProgressInTime(0.25f, p =>
            {
                for (var i = 0; i < winPoints.Count; i++)
                {
                    // Clamping starts the scale at 0.2 rather than 0, so points pop in at a
                    // visible size, then grow to 1 over 0.25 s.
                    var scale = Mathf.Clamp(p, 0.2f, 1);
                    winPoints[i].transform.localScale = new Vector3(scale, scale, scale);
                }
            }, true, ct);
            await Task.Delay(200, ct);
            
            for (var i = 0; i < winPoints.Count; i++)
            {
                var winPoint = winPoints[i];

                // Flights are not awaited, so they overlap. With five points and
                // delayBetweenPointsInMs = 75, they launch at 0, 75, 150, 225 and 300 ms, and each
                // point's particles start 75 ms after its own launch.
                pathAnimationController.Animate(winPoint.transform, i, ct).FireAndForget();
                await Task.Delay(delayBetweenPointsInMs, ct);
                winPoints[i].StartParticles();
            }
            // Completion depends on PathFinishReached firing once per point. If fewer arrivals
            // happen, this await never finishes.
            await _iconsAnimationTcs.Task;
        }
        
        private void SetPathAnimationWaiter(int iconsAmount)
        {
            _animatedIconsCounter = 0;
            _iconsAmount = iconsAmount;
            _iconsAnimationTcs = new TaskCompletionSource<bool>();
        }
        
        /// <summary>
        /// The running count becomes the step amount. With three points, the controller receives 1,
        /// 2 and 3, the event fires on 1, and the completion source is set on 3.
        /// </summary>
        private void OnPathFinishReached()
        {
            _animatedIconsCounter++;
            _currentActiveController.ApplyStepAmount(_animatedIconsCounter, false);
            
            if (_animatedIconsCounter == _iconsAmount)
            {
                _iconsAnimationTcs.SetResult(true);
            }

            if (_animatedIconsCounter == 1)
            {
                FirstPointReachedTarget();
            }
        }
    }
}
