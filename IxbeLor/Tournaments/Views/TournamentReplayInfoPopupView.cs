/*
 * View for the replay prompt: it shows the tournament name in a fixed format, starts the countdown
 * timer when the intent asks for it, and relays its two button clicks as events to the controller.
 * Listeners are added and removed in matching pairs on subscribe and unsubscribe.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Tournaments.Views
{
    public class TournamentReplayInfoPopupView : NavView<TournamentReplayInfoPopupControllerIntent>
    {
        /// <summary>
        /// For example, a name of Daily Blitz becomes Daily Blitz tournament.
        /// </summary>
        private const string TournamentHowToReplayTextFormat = "{0} tournament";

        [SerializeField] private Button closeButton;
        [SerializeField] private Button playButton;
        [SerializeField] private TextMeshProUGUI tournamentText;
        [SerializeField] private Core.UI.TimerView timerView;

        /// <summary>
        /// Empty delegates let the handlers call Invoke without a null check.
        /// </summary>
        public event Action PlayClicked = delegate { };
        public event Action CloseClicked = delegate { };
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            playButton.onClick.AddListener(OnPlayClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            playButton.onClick.RemoveListener(OnPlayClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
        }
        
        public override void Initialize()
        {
            base.Initialize();
            tournamentText.text = string.Format(TournamentHowToReplayTextFormat, Intent.TournamentName);

            // Without the flag the timer is not initialized here.
            if (Intent.IsTimerNeeded)
            {
                timerView.Init(Intent.TimerEndDate, null, null);
            }
        }
        
        private void OnPlayClicked()
        {
            PlayClicked.Invoke();
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }

        /// <summary>
        /// Called by the controller's Dispose after each close.
        /// </summary>
        public void DisableTimerView()
        {
            timerView.DisableTimerView();
        }
    }
}
