/*
 * Runs the end-of-game score sheet. It fills five score counters in a fixed order: score, time
 * bonus, their sum, best today and best all time. Each counter counts up while a looping sound
 * plays under a key made from that counter's hash code. Initialize creates the cancellation source
 * that ShowScoreAnimations reads. The continue button cancels that source before raising
 * ContinueClick, so leaving mid-sheet stops the remaining counters. ResetState disposes the source
 * and blanks every counter.
 */
using System;
using Core.Sound;
using Features.Gameplay;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.CurrencyAnimation.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Features.GameplayFinalScore
{
    public class GameplayFinalScorePopupView : NavView<GameplayFinalScoreIntent>
    {
        [SerializeField]
        private ScoreBalanceController yourScoreAmountText;
        
        [SerializeField]
        private ScoreBalanceController timeBonusAmountText;
        
        [SerializeField]
        private ScoreBalanceController totalScoreAmountText;

        [SerializeField]
        private ScoreBalanceController bestTodayAmountText;

        [SerializeField]
        private ScoreBalanceController bestAllTimeAmountText;
        
        [SerializeField]
        private Button continueButton;

        /// <summary>
        /// Starting with an empty lambda means Invoke never hits a null delegate when nobody has
        /// subscribed.
        /// </summary>
        public event Action ContinueClick = () => { };

        /// <summary>
        /// Owned by this view: created in Initialize, cancelled by the continue button and disposed
        /// in ResetState.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;
        /// <summary>
        /// Copied from _cts in Initialize; it is passed to every AnimateProgress call and checked
        /// before each counter starts. If Initialize has not run, this is the default token, which
        /// never reports cancellation.
        /// </summary>
        private System.Threading.CancellationToken _ctx;
        
        public override void ResetState()
        {
            base.ResetState();
            // Once the source is nulled, a later continue click only raises ContinueClick until
            // Initialize creates a new source.
            _cts?.Dispose();
            _cts = null;
            // The inner text is cleared directly, so the counters stay blank until the animation
            // fills them.
            yourScoreAmountText.text.text = string.Empty;
            timeBonusAmountText.text.text = string.Empty;
            totalScoreAmountText.text.text = string.Empty;
            bestTodayAmountText.text.text = string.Empty;
            bestAllTimeAmountText.text.text = string.Empty;
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            // Paired with RemoveListener below, so repeated show and hide cycles do not stack
            // handlers.
            continueButton.onClick.AddListener(OnContinueClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            continueButton.onClick.RemoveListener(OnContinueClicked);
        }
        
        public override void Initialize()
        {
            // A new source is made for each showing, so a cancel from a previous showing cannot
            // abort this one.
            _cts = new System.Threading.CancellationTokenSource();
            _ctx = _cts.Token;
            base.Initialize();
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it and exceptions do not reach
        /// them; the catch block below handles every failure.
        /// </summary>
        public async void ShowScoreAnimations()
        {
            try
            {
                // The same step count is passed to all five counters.
                var stepsAmount = 10;
                // A zero amount skips both the sound and the animation and sets the value at once.
                if (Intent.ScoreAmount == 0)
                {
                    yourScoreAmountText.SetValueWithoutAnim(0);
                }
                else
                {
                    // The check comes before the sound starts; throwing jumps to the catch block,
                    // which stops any sound still playing.
                    if (_ctx.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    // The sound key is this counter's hash code as a string, so the Play and Stop
                    // calls must be made on the same counter object to match.
                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.PlayScoreSheetStart(yourScoreAmountText.GetHashCode().ToString());
                    // PrevAmount is left at its default, while CurrentAmount and Amount both carry
                    // the target value for the count-up.
                    await yourScoreAmountText.AnimateProgress(
                        new CurrencyUpdateData
                        {
                            PrevAmount = default,
                            CurrentAmount = Intent.ScoreAmount,
                            Amount = Intent.ScoreAmount
                        }, stepsAmount, _ctx
                    );
                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(yourScoreAmountText.GetHashCode().ToString());
                }

                if (Intent.TimeBonusAmount == 0)
                {
                    timeBonusAmountText.SetValueWithoutAnim(0);
                }
                else
                {
                    if (_ctx.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.PlayScoreSheetStart(timeBonusAmountText.GetHashCode().ToString());
                    await timeBonusAmountText.AnimateProgress(
                        new CurrencyUpdateData
                        {
                            PrevAmount = default,
                            CurrentAmount = Intent.TimeBonusAmount,
                            Amount = Intent.TimeBonusAmount
                        }, stepsAmount, _ctx
                    );
                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(timeBonusAmountText.GetHashCode().ToString());
                }

                // The total is the plain sum; for example, score 1200 plus bonus 300 gives 1500.
                if (Intent.ScoreAmount + Intent.TimeBonusAmount == 0)
                {
                    totalScoreAmountText.SetValueWithoutAnim(0);
                }
                else
                {
                    if (_ctx.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.PlayScoreSheetStart(totalScoreAmountText.GetHashCode().ToString());
                    await totalScoreAmountText.AnimateProgress(
                        new CurrencyUpdateData
                        {
                            PrevAmount = default,
                            CurrentAmount = Intent.ScoreAmount + Intent.TimeBonusAmount,
                            Amount = Intent.ScoreAmount + Intent.TimeBonusAmount
                        }, stepsAmount, _ctx
                    );
                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(totalScoreAmountText.GetHashCode().ToString());
                }

                // With no stored best today, this game's total is shown instantly if it is
                // positive. Otherwise zero is shown, which also covers a negative total.
                if (Intent.BestTodayAmount == 0)
                {
                    if (Intent.ScoreAmount + Intent.TimeBonusAmount > 0)
                    {
                        bestTodayAmountText.SetValueWithoutAnim(Intent.ScoreAmount + Intent.TimeBonusAmount);
                    }
                    else
                    {
                        bestTodayAmountText.SetValueWithoutAnim(0);
                    }
                }
                else
                {
                    // The shown best is the larger of the stored best and this game's total. For
                    // example, stored 1000 with total 1500 shows 1500, and stored 2000 shows 2000.
                    var amount = Intent.BestTodayAmount;
                    if (amount < Intent.ScoreAmount + Intent.TimeBonusAmount)
                    {
                        amount = Intent.ScoreAmount + Intent.TimeBonusAmount;
                    }
                    if (_ctx.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.PlayScoreSheetStart(bestTodayAmountText.GetHashCode().ToString());
                    await bestTodayAmountText.AnimateProgress(
                        new CurrencyUpdateData
                        {
                            PrevAmount = default,
                            CurrentAmount = amount,
                            Amount = amount
                        }, stepsAmount, _ctx
                    );
                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(bestTodayAmountText.GetHashCode().ToString());
                }

                // Uses the same rules as best today: with no stored value the total is shown
                // instantly, otherwise the count-up goes to the larger of the stored value and the
                // total.
                if (Intent.BestAllTimeAmount == 0)
                {
                    if (Intent.ScoreAmount + Intent.TimeBonusAmount > 0)
                    {
                        bestAllTimeAmountText.SetValueWithoutAnim(Intent.ScoreAmount + Intent.TimeBonusAmount);
                    }
                    else
                    {
                        bestAllTimeAmountText.SetValueWithoutAnim(0);
                    }
                }
                else
                {
                    var amount = Intent.BestAllTimeAmount;
                    if (amount < Intent.ScoreAmount + Intent.TimeBonusAmount)
                    {
                        amount = Intent.ScoreAmount + Intent.TimeBonusAmount;
                    }
                    if (_ctx.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.PlayScoreSheetStart(bestAllTimeAmountText.GetHashCode().ToString());
                    await bestAllTimeAmountText.AnimateProgress(
                        new CurrencyUpdateData
                        {
                            PrevAmount = default,
                            CurrentAmount = amount,
                            Amount = amount
                        }, stepsAmount, _ctx
                    );
                    MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(bestAllTimeAmountText.GetHashCode().ToString());
                }
                
                // This sound plays only when every step finished without an exception.
                MonoSingleton<SolitaireAudioPlaybackManager>.Instance.PlayScoreSheetEnd();
            }
            catch (Exception)
            {
                // Any exception lands here, including the cancellation thrown after a continue
                // click or by AnimateProgress on the cancelled token. The stop calls run for all
                // five keys because it is unknown which counter was playing. The end sound does
                // not play on this path.
                MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(yourScoreAmountText.GetHashCode().ToString());
                MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(timeBonusAmountText.GetHashCode().ToString());
                MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(totalScoreAmountText.GetHashCode().ToString());
                MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(bestTodayAmountText.GetHashCode().ToString());
                MonoSingleton<SolitaireAudioPlaybackManager>.Instance.StopScoreSheetStart(bestAllTimeAmountText.GetHashCode().ToString());
            }
        }

        private void OnContinueClicked()
        {
            // Cancelling before raising the event stops the counters before listeners react; when
            // _cts is null, only the event fires.
            _cts?.Cancel();
            ContinueClick.Invoke();
        }
    }
}
