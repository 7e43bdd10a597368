/*
 * Moves transforms by coroutine along a quadratic Bezier arc from a start point to a destination.
 * Each call returns a task that completes when its item lands. Callers can set the ends first with
 * UpdateWholePathPoints or UpdateDestinationPoint. Otherwise the start is the target's own
 * position and the end is the serialized destination rect. Items in a series are staggered by
 * index, and each landing raises PathFinishReached. Unfinished tasks are tracked, so destroying
 * the component still completes them and raises the event for each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Core.Tools
{
    /// <summary>
    /// Flies objects (currency icons, points) along a curved path from where they are to a destination,
    /// raising <see cref="PathFinishReached"/> for each one that arrives.
    /// </summary>
    public class PathAnimationController : MonoBehaviour
    {
        [SerializeField] private RectTransform destinationPoint;
        [SerializeField] private float duration = 0.6f;
        [SerializeField] private float delayBetweenItems = 0.05f;
        [SerializeField] private float curveHeight = 150f;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no subscriber.
        /// </summary>
        public event Action PathFinishReached = () => { };

        /// <summary>
        /// Positions are read once when set, so later movement of the start or destination rects is
        /// not followed; a null value falls back to other positions at animation time.
        /// </summary>
        private Vector3? _startPosition;
        private Vector3? _destinationPosition;
        /// <summary>
        /// Tasks not yet completed. OnDestroy completes them because coroutines stop with the
        /// object, which would otherwise leave callers that await these tasks waiting.
        /// </summary>
        private readonly List<TaskCompletionSource<bool>> _pending = new List<TaskCompletionSource<bool>>();

        private void OnDestroy()
        {
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var pendingTcs in pending)
            {
                // TrySetResult fails for tasks that already finished or were cancelled, so the
                // event is raised only for items that never arrived.
                if (pendingTcs.TrySetResult(true))
                {
                    PathFinishReached?.Invoke();
                }
            }
        }

        /// <summary>Sets both ends of the path from two rects.</summary>
        public Task UpdateWholePathPoints(RectTransform startPoint, RectTransform endPoint)
        {
            // A null start rect clears the stored start, so each item starts from where it is. A
            // null end keeps the previous destination.
            _startPosition = startPoint != null ? startPoint.position : (Vector3?)null;
            return UpdateDestinationPoint(endPoint);
        }

        public Task UpdateDestinationPoint(RectTransform destination)
        {
            if (destination != null)
            {
                destinationPoint = destination;
                _destinationPosition = destination.position;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Moves the target to the destination (the index-th of a series starts a little later); finishes when it arrives.
        /// </summary>
        public Task Animate(Transform target, int index, CancellationToken cancellationToken, bool hideOnFinish = false)
        {
            var tcs = new TaskCompletionSource<bool>();
            // With no target, or with the component inactive, no coroutine can run, so the event
            // is raised and the task is completed at once.
            if (target == null || !isActiveAndEnabled)
            {
                PathFinishReached?.Invoke();
                tcs.TrySetResult(true);
                return tcs.Task;
            }

            // Removing finished tasks here keeps the list from growing across many animations.
            _pending.RemoveAll(p => p.Task.IsCompleted);
            _pending.Add(tcs);
            StartCoroutine(AnimateRoutine(target, index, cancellationToken, hideOnFinish, tcs));
            return tcs.Task;
        }

        private IEnumerator AnimateRoutine(Transform target, int index, CancellationToken cancellationToken,
            bool hideOnFinish, TaskCompletionSource<bool> tcs)
        {
            // Stagger: with the default 0.05 s, the item at index 4 waits 0.2 s. Cancellation
            // during the wait cancels the task without raising the event.
            var delay = delayBetweenItems * index;
            while (delay > 0f)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                    yield break;
                }

                delay -= Time.deltaTime;
                yield return null;
            }

            var start = _startPosition ?? target.position;
            var end = _destinationPosition ?? (destinationPoint != null ? destinationPoint.position : target.position);
            // The control point sits curveHeight units above the midpoint and bends the path
            // upward; from (0,0) to (200,0) with height 150, the control point is (100,150).
            var control = (start + end) / 2f + Vector3.up * curveHeight;
            var elapsed = 0f;

            while (elapsed < duration)
            {
                if (cancellationToken.IsCancellationRequested || target == null)
                {
                    tcs.TrySetCanceled();
                    yield break;
                }

                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(duration > 0f ? elapsed / duration : 1f);
                // Two nested lerps evaluate the quadratic curve at t. At t = 0.5 in the example
                // above, the inner points are (50,75) and (150,75), so the target is placed at
                // (100,75).
                target.position = Vector3.Lerp(Vector3.Lerp(start, control, t), Vector3.Lerp(control, end, t), t);
                yield return null;
            }

            // Snapping to the end covers a zero or negative duration, where the loop never runs.
            if (target != null)
            {
                target.position = end;
                if (hideOnFinish)
                {
                    target.gameObject.SetActive(false);
                }
            }

            PathFinishReached?.Invoke();
            tcs.TrySetResult(true);
        }
    }
}
