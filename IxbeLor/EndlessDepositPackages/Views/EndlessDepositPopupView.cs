/*
 * Displays the endless deposit popup. Initialize starts the countdown, applies the header and
 * timer sprites, and binds each serialized package item to the package at the same index. Close
 * and timer-end events are forwarded for the controller to handle. The view also runs
 * animator-driven unlock animations that the controller awaits. Its input blocker either dismisses
 * a tooltip or blocks input during payment, and tooltips hide themselves after five seconds unless
 * cancelled first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.EndlessDepositPackages.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.EndlessDepositPackages.Views
{
    public class EndlessDepositPopupView : NavView<EndlessDepositPopupViewIntent>
    {
        /// <summary>
        /// Trigger hashes are computed once per instance; the idle state is matched by name through
        /// IsName instead.
        /// </summary>
        private readonly int UnlockStateNameId = Animator.StringToHash("Unlock");
        private readonly int UnlockCompletedStateNameId = Animator.StringToHash("UnlockCompleted");
        private readonly string IdleStateNameId = "Idle";
        
        [SerializeField] private Image title;
        [SerializeField] private Image timerBackground;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button inputBlocker;
        [SerializeField] private TimerView timerView;
        [SerializeField] private EndlessDepositPackitem[] endlessDepositPackages;

        public event Action InputBlockerClicked = () => { };
        public event Action TimerEnded = () => { };
        public event Action CloseClicked = () => { };
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseClicked);
            inputBlocker.onClick.AddListener(OnInputBlockerClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseClicked);
            inputBlocker.onClick.RemoveListener(OnInputBlockerClicked);
        }

        public override void ResetState()
        {
            foreach (var package in endlessDepositPackages)
            {
                package.ResetState();
            }
            inputBlocker.gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();
            timerView.Init(Intent.EndAt, OnTimerEnded);
            title.sprite = Intent.AssetsData.Header;
            timerBackground.sprite = Intent.AssetsData.Timer;

            // Loops over the serialized items, so Intent.Packages needs at least as many entries
            // as there are items; packages beyond that count are not shown.
            for (var i = 0; i < endlessDepositPackages.Length; i++)
            {
                endlessDepositPackages[i].Initialize(Intent.Packages[i], Intent.OnItemClick, i);
            }
        }

        private void OnTimerEnded()
        {
            TimerEnded.Invoke();
        }

        public async Task ShowUnlockAnimation()
        {
            animator.SetTrigger(UnlockStateNameId);
            // The short delay lets the animator enter the triggered state before normalizedTime is
            // polled. The loop then yields until the current state on layer 0 reaches 1, meaning
            // one full play.
            await Task.Delay(100);
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                await Task.Yield();
            }
        }

        public async Task ShowUnlockDepositPackAnimation()
        {
            animator.SetTrigger(UnlockCompletedStateNameId);
            // Waits for the animator to return to Idle before animating the first package item.
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName(IdleStateNameId))
            {
                await Task.Yield();
            }
            await endlessDepositPackages[0].ShowUnlockAnimation();
        }

        private void OnInputBlockerClicked()
        {
            // A click toggles the blocker and reports it; the controller responds by cancelling
            // any pending tooltip.
            inputBlocker.gameObject.SetActive(!inputBlocker.gameObject.activeSelf);
            InputBlockerClicked.Invoke();
        }
        
        public void ChangeInputBlockerState(bool state)
        {
            inputBlocker.gameObject.SetActive(state);
            // While payment runs, the blocker is shown with its Button component disabled, so it
            // blocks input without raising InputBlockerClicked. Passing false hides it and turns
            // the button back on.
            inputBlocker.enabled = !state;
        }

        /// <summary>
        /// Shows the blocker and toggles the item's tooltip on, then toggles both back after 5000
        /// ms. Cancellation skips to the catch, which undoes the same two changes early.
        /// </summary>
        public async void ShowTooltip(CancellationToken ct, int itemId)
        {
            try
            {
                inputBlocker.gameObject.SetActive(true);
                endlessDepositPackages[itemId].ChangeTooltipState();
                await Task.Delay(5000, ct);
                if (!ct.IsCancellationRequested)
                {
                    inputBlocker.gameObject.SetActive(false);
                    endlessDepositPackages[itemId].ChangeTooltipState();
                }
            }
            catch (OperationCanceledException e)
            {
                inputBlocker.gameObject.SetActive(false);
                endlessDepositPackages[itemId].ChangeTooltipState();
                // The log is written only when cancellation arrives after the application has
                // stopped playing, such as through the app-close token.
                if (!Application.isPlaying)
                {
                    Debug.LogError("Trying to hide input blocked in dead application " + e.Message);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                // Being async void, the rethrown exception goes to the synchronization context
                // rather than to any caller.
                throw;
            }
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }
    }
}
