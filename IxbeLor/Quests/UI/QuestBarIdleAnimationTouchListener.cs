/*
 * Plays the quest progress bar's idle and icon-shine animations every five seconds while the
 * object is enabled, and restarts that wait whenever any touch begins. OnEnable and each touch
 * start StartIdleAnimationLoop without awaiting it. The loop first cancels any running loop
 * through the shared _localCts, then creates a fresh source and links its token with the app-close
 * token, so either one stops the loop. OnDisable cancels the current source. A cancellation ends
 * the loop quietly; any other exception cancels the loop and is logged.
 */
using UnityEngine;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Managers;
using IxbeLor.Core.UI;
using IxbeLor.Core.Extensions;

namespace IxbeLor.Quests.UI
{
    public class QuestBarIdleAnimationTouchListener : TouchListener
    {
        /// <summary>
        /// Pause before each animation pass; because a touch cancels and restarts the loop, each
        /// touch makes the next pass wait the full five seconds again.
        /// </summary>
        private const int DelayBetweenAnimationsAnimMS = 5000;

        [SerializeField] 
        private QuestsProgressBarView questsProgressBarView;

        [SerializeField] 
        private bool active;
        
        /// <summary>
        /// Belongs to the loop that is running now; each start replaces it, and
        /// ResetQuestIdleAnimation cancels it.
        /// </summary>
        private CancellationTokenSource _localCts;
        
        protected override void OnAnyTouchBegan(Vector2 screenPoint)
        {
            //Interrupt current animation
            ResetQuestIdleAnimation();
            
            //Start animation loop again
            StartIdleAnimationLoop()
                .FireAndForget();
        }
        
        private void OnEnable()
        {
            StartIdleAnimationLoop()
                .FireAndForget();
        }

        private void OnDisable()
        {
            ResetQuestIdleAnimation();
        }

        private async Task StartIdleAnimationLoop()
        {
            try
            {
                //Init Local Ct and reset animation in case there is some animation already running
                if (_localCts is {IsCancellationRequested: false})
                {
                    ResetQuestIdleAnimation();
                }

                _localCts = new CancellationTokenSource();

                // The linked token is cancelled when either the local source or the app-close
                // token is cancelled.
                var ct = CancellationTokenSource
                    .CreateLinkedTokenSource(_localCts.Token, GameServiceManager.Instance.AppCloseCT)
                    .Token;

                await StartQuestIdleAnimation(ct);
            }
            catch (System.OperationCanceledException) { }
            catch (System.Exception ex)
            {
                ResetQuestIdleAnimation();
                Debug.LogError(ex);
            }
        }
        
        private async Task StartQuestIdleAnimation(CancellationToken ct)
        {
            // With active off, the task completes at once and no loop runs.
            if (!active) return;
            
            while (!ct.IsCancellationRequested)
            {
                // Cancellation during the wait throws OperationCanceledException, which
                // StartIdleAnimationLoop catches and ignores.
                await Task.Delay(DelayBetweenAnimationsAnimMS, ct);
                if (questsProgressBarView != null && questsProgressBarView.gameObject != null)
                {
                    // An inactive view skips this pass, but the loop keeps waiting and checking.
                    if (questsProgressBarView.gameObject.activeSelf)
                    {
                        await Task.WhenAll(questsProgressBarView.ShowAnim(QuestsProgressAnimType.Idle),
                            questsProgressBarView.ShowAnim(QuestsProgressAnimType.IconShine));
                    }
                    
                    // Stops right after the animations if a touch or disable cancelled the loop
                    // while they played.
                    if(ct.IsCancellationRequested) throw new System.OperationCanceledException();
                } else
                {
                    // With no view, the loop ends and stays stopped until the next enable or
                    // touch.
                    return;
                }
            }
        }
        
        private void ResetQuestIdleAnimation()
        {
            _localCts?.Cancel();
        }
    }
}
