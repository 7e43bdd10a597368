/*
 * Popup view with a countdown TimerView and a resume button. Initialize hands the intent's end
 * date and callbacks to the timer, and a button click is re-raised as OnResumeClick for the
 * controller to handle. The timer is disabled both on ResetState and whenever the component is
 * disabled.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxbeLor.PausedGameplay.Views
{
    public class PausedGameplayPopupViewIntent
    {
        public DateTime TimerEndDate;
        public Action OnTimerEnded;
        public Action<double> OnTimerUpdated;
    }

    public class PausedGameplayPopupView : NavView<PausedGameplayPopupViewIntent>
    {
        [Header("Timer")]
        [SerializeField] private TimerView timerView;
        
        [Header("Buttons")]
        [SerializeField] private Button resumeButton;
        
        /// <summary>
        /// The empty default delegate means Invoke never meets a null event.
        /// </summary>
        public event Action OnResumeClick = () => { };
        
        public override void SubscribeToUiEvents()
        {
            resumeButton.onClick.AddListener(OnResumeClicked);
            
            base.SubscribeToUiEvents();
        }

        public override void UnsubscribeFromUiEvents()
        {
            resumeButton.onClick.RemoveListener(OnResumeClicked);

            base.UnsubscribeFromUiEvents();
        }

        /// <summary>
        /// This stops the timer even when the object is disabled without going through ResetState.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public override void ResetState()
        {
            timerView.DisableTimerView();
            
            base.ResetState();
        }

        public override void Initialize()
        {
            // Intent must already be set when Initialize runs, since both the end date and the
            // callbacks are read from it here.
            var endDate = Intent.TimerEndDate;
            timerView.Init(endDate, Intent.OnTimerEnded, Intent.OnTimerUpdated);
            
            base.Initialize();
        }

        private void OnResumeClicked()
        {
            OnResumeClick.Invoke();
        }
    }
}
