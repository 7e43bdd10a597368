/*
 * Streak info popup view with a countdown. The continue and close buttons both raise the same
 * CloseClicked event for the controller. Initialize starts the timer toward TimerEndDate with the
 * view's own Close as its end callback, and ResetState disables the timer between showings.
 */
using System;
using IxbeLor.Core.Interfaces;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Streaks.Views
{
    public class StreaksPopupViewIntent
    {
        public DateTime TimerEndDate;
    }
    
    public class StreaksPopupView : NavView<StreaksPopupViewIntent>
    {
        public event Action CloseClicked = () => { };

        [SerializeField] private Button continueButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private TimerView timerView;
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            continueButton.onClick.AddListener(OnCloseClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            continueButton.onClick.RemoveListener(OnCloseClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        public override void ResetState()
        {
            base.ResetState();
            
            timerView.DisableTimerView();
        }

        public override void Initialize()
        {
            // When the timer ends, the view closes itself through Close rather than raising
            // CloseClicked, so the controller's OnClose does not run on that path.
            timerView.Init(Intent.TimerEndDate, Close);
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }
    }
}
