/*
 * A pooled reward bubble that counts up an amount and then flies into a target. ResetState returns
 * it to a zero-scale start under a parent; AnimateScale grows it in; AddValue adds to a running
 * total and animates the balance from the old value to the new one. AnimateToScreenObject moves
 * and shrinks the bubble into a target while callers await a task that the coroutine completes.
 * Any pending flight task is completed with false on reset, before a new flight and on destroy, so
 * awaiters are not left waiting.
 */
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.Quests.UI
{
    public class QuestReward : MonoBehaviour
    {
        [SerializeField] private Core.UI.RewardBalanceController balanceController;
        
        /// <summary>
        /// Running totals used by AddValue; ResetState sets both back to zero.
        /// </summary>
        private decimal _prevValue;
        private decimal _currentValue;

        private Coroutine _scaleCoroutine;
        private Coroutine _toObjectCoroutine;
        /// <summary>
        /// Completion source of the flight in progress, if any. The coroutine completes it with
        /// true on arrival and false on cancellation.
        /// </summary>
        private TaskCompletionSource<bool> _toObjectTcs;
        
        public RewardType RewardType => balanceController.BalanceType;
        
        /// <summary>
        /// Hides and reparents the bubble without stopping coroutines or completing a pending
        /// flight; ResetState does those.
        /// </summary>
        public void ReturnToPool(Transform parent)
        {
            gameObject.SetActive(false);
            transform.SetParent(parent);
        }

        private void OnDestroy()
        {
            CompleteToObjectTask();
        }

        private void CompleteToObjectTask()
        {
            _toObjectTcs?.TrySetResult(false);
            _toObjectTcs = null;
        }

        public void ResetState(Transform parent)
        {
            // Stopping the flight coroutine does not complete its task, which is why
            // CompleteToObjectTask follows.
            this.SafeStopCoroutine(ref _scaleCoroutine);
            this.SafeStopCoroutine(ref _toObjectCoroutine);
            CompleteToObjectTask();
            _prevValue = default;
            _currentValue = default;
            var rectTransform = transform;
            rectTransform.SetParent(parent);
            // The scale starts at zero so AnimateScale can grow the bubble from nothing; the
            // object stays active but invisible.
            rectTransform.localScale = new Vector3(0f, 0f, 0.0001f);
            rectTransform.localPosition = Vector3.zero;
            gameObject.SetActive(true);
        }
        
        public void AnimateScale(float time)
        {
            this.SafeStartCoroutine(AnimateScaleCor(time), ref _scaleCoroutine);
        }

        public async Task AddValue(decimal toAdd, CancellationToken ct)
        {
            // Totals accumulate across calls. For example, a current value of 50 plus 20 gives a
            // previous value of 50, a current value of 70 and an animated amount of 20.
            _prevValue = _currentValue;
            _currentValue = _prevValue + toAdd;
            await balanceController.AnimateProgress(new CurrencyUpdateData()
            {
                PrevAmount = _prevValue,
                CurrentAmount = _currentValue,
                Amount = _currentValue - _prevValue
            }, 10, ct);
        }

        public async Task AnimateToScreenObject(RectTransform targetRect, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // The target position is read once, so later moves of the target are not followed.
            var destination = targetRect.position;
            CompleteToObjectTask();
            var tcs = new TaskCompletionSource<bool>();
            _toObjectTcs = tcs;
            this.SafeStartCoroutine(AnimateToScreenObjectCor(destination, 0.4f, tcs, ct), ref _toObjectCoroutine);
            // A canceled flight completes with false rather than faulting; the check after the
            // await turns that into an OperationCanceledException.
            await tcs.Task;
            ct.ThrowIfCancellationRequested();
        }

        private IEnumerator AnimateToScreenObjectCor(Vector3 destination, float time, TaskCompletionSource<bool> tcs, CancellationToken ct)
        {
            var startPos = transform.position;
            var targetPos = destination;
            var startScale = Vector3.one;
            var targetScale = new Vector3(0f, 0f, 0.0001f);
            var t = 0f;
            while (t < time)
            {
                if (ct.IsCancellationRequested)
                {
                    tcs.TrySetResult(false);
                    _toObjectCoroutine = null;
                    yield break;
                }
                t += Time.deltaTime;
                // The clamp makes the last frame land exactly on the target. With a time of 0.4, a
                // step from 0.38 to 0.42 becomes 0.4, and InverseLerp gives 1.
                if (t > time)
                {
                    t = time;
                }

                var changeScale = Mathf.InverseLerp(0f, time, t);
                transform.position = Vector3.Lerp(startPos, targetPos, changeScale);
                transform.localScale = Vector3.Lerp(startScale, targetScale, changeScale);
                yield return null;
            }
            tcs.TrySetResult(true);
            _toObjectCoroutine = null;
        }
        
        private IEnumerator AnimateScaleCor(float time)
        {
            var startScale = new Vector3(0f, 0f, 0.0001f);
            var targetScale = Vector3.one;
            var t = 0f;
            while (t < time)
            {
                t += Time.deltaTime;
                if (t > time)
                {
                    t = time;
                }
                transform.localScale = Vector3.Lerp(startScale, targetScale, Mathf.InverseLerp(0f, time, t));
                yield return null;
            }

            // Clearing the handle records that no scale coroutine is running.
            _scaleCoroutine = null;
        }
    }
}
