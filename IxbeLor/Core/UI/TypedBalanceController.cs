/*
 * Generic base for balance labels keyed by an enum type; subclasses only choose the text format.
 * AnimateProgress counts the label from the previous amount to the new one in steps through the
 * CountText coroutine. It awaits that count through a TaskCompletionSource, which ends true when
 * all steps ran. It ends false when the count is cancelled, replaced by a newer call or the object
 * is destroyed. A zero amount is ignored, and an inactive object gets the final amount at once.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.CurrencyAnimation.UI;
using TMPro;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public abstract class TypedBalanceController<T> : ApplyStepController where T : Enum
    {
        [SerializeField] [Range(0f, 1f)] private float duration = 1f;
        [SerializeField] protected T balanceType;
        [SerializeField] public TextMeshProUGUI text;
        [SerializeField] private Animation iconPopAnimation;
        [SerializeField] private RectTransform iconPopRectT;
#pragma warning disable IDE0060
        protected abstract string GetTypedBalanceValue(decimal value, bool isIconNeeded);
#pragma warning restore IDE0060
        public override RectTransform TargetRect => iconPopRectT;
        public T BalanceType => balanceType;
        private CurrencyUpdateData _updateData;
        private decimal _amount;
        private decimal _stepAmount;

        private int _stepCount;

        private Coroutine _countingCoroutine;
        private TaskCompletionSource<bool> _valueSetCompletionSource;

        private void OnDestroy()
        {
            _valueSetCompletionSource?.TrySetResult(false);
            this.SafeStopCoroutine(ref _countingCoroutine);
        }

        public void InitializeCounterData(CurrencyUpdateData updateData, int stepsCount)
        {
            _updateData = updateData;
            _amount = updateData.Amount;
            _stepCount = stepsCount;
            // Decimal division, so stepsCount must not be zero; 100 over 3 steps gives 33.33...,
            // and the last step uses the whole amount instead.
            _stepAmount = _amount / _stepCount;
        }

        public void SetValueWithoutAnim(decimal value) 
            => text.SetText(GetTypedBalanceValue(value, false), true);

        public async Task AnimateProgress(CurrencyUpdateData updateData, int stepsCount, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            if (updateData.Amount != decimal.Zero)
            {
                InitializeCounterData(updateData, stepsCount);
                // Resolves an earlier caller's wait with false before its coroutine is stopped, so
                // that caller does not wait forever.
                _valueSetCompletionSource?.TrySetResult(false);
                this.SafeStopCoroutine(ref _countingCoroutine);
                if (gameObject.activeInHierarchy)
                {
                    // Kept in a local so this call awaits its own source even if a later call
                    // replaces the field.
                    var valueSetCompletionSource = _valueSetCompletionSource = new TaskCompletionSource<bool>();
                    _countingCoroutine = this.SafeStartCoroutine(CountText(valueSetCompletionSource, ct), ref _countingCoroutine);
                    await valueSetCompletionSource.Task;
                    // A token cancelled during the count surfaces here as
                    // OperationCanceledException after the coroutine has ended with false.
                    ct.ThrowIfCancellationRequested();
                }
                else
                {
                    SetValueWithoutAnim(_updateData.CurrentAmount);
                }
            }
        }

        public override void ApplyStepAmount(int stepNumber, bool withPopAnimation = false)
        {
            
            // With a previous amount of 50, an amount of 100 and 4 steps, step 1 shows 75 and step
            // 4 shows exactly 150.
            var valueToSet = _updateData.PrevAmount + (_stepCount == stepNumber
                ? _amount
                : _stepAmount * ((decimal) stepNumber));
            text.SetText(GetTypedBalanceValue(valueToSet, false), true);
            if (withPopAnimation)
            {
                iconPopAnimation.Stop();
                iconPopAnimation.Play();
            }
        }

        private IEnumerator CountText(TaskCompletionSource<bool> tcs, CancellationToken ct)
        {
            var stepDuration = duration / (float)_stepCount;
            var wait = new WaitForSeconds(stepDuration);
            var stepCounter = 0;
            for (int i = 0; i < _stepCount; i++)
            {
                // Checked before each step, so a cancelled count leaves the last applied value on
                // screen.
                if (ct.IsCancellationRequested)
                {
                    tcs.TrySetResult(false);
                    yield break;
                }

                ApplyStepAmount(++stepCounter);
                yield return wait;
            }

            _countingCoroutine = null;
            tcs.TrySetResult(true);
        }
    }
}
