/*
 * Leaderboard popup that reuses the base view's participant list and adds a countdown to
 * TimerEndDate, VIP content, a close button and a how-to-win panel. The panel raises
 * HowToWinOpened only after its show animation finishes and HowToWinClosed only after it has been
 * hidden, so listeners see completed transitions. The countdown is stopped both in ResetState and
 * on disable.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyalePendingPopupView : IxbeLor.TrophyRoyale.Views.TrophyRoyalePopupsBaseView
    {
        /// <summary>
        /// Each event starts with an empty handler so it can be raised with no subscribers.
        /// </summary>
        public event Action CloseClicked = () => { };
        public event Action HowToWinOpened = () => { };
        public event Action HowToWinClosed = () => { };

        [SerializeField]
        private Button infoButton;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private GameObject howToWinContent;
        [SerializeField]
        private Animator howToWinContentAnimator;
        [SerializeField]
        private Button closeHowToWinButton;
        [SerializeField]
        private Button continueHowToWinButton;
        [SerializeField]
        private IxbeLor.Core.UI.TimerView timerView;
        [SerializeField]
        private GameObject vipContent;

        /// <summary>
        /// Stops the countdown whenever the object is disabled, regardless of whether ResetState
        /// runs.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            infoButton.onClick.AddListener(OnInfoClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
            closeHowToWinButton.onClick.AddListener(OnCloseHowToWinClicked);
            continueHowToWinButton.onClick.AddListener(OnCloseHowToWinClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            infoButton.onClick.RemoveListener(OnInfoClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
            closeHowToWinButton.onClick.RemoveListener(OnCloseHowToWinClicked);
            continueHowToWinButton.onClick.RemoveListener(OnCloseHowToWinClicked);
        }

        public override void ResetState()
        {
            // The base reset destroys the leaderboard rows before the timer is stopped.
            base.ResetState();
            timerView.DisableTimerView();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Close is handed to the timer as a callback.
            timerView.Init(Intent.TimerEndDate, Close, null);
            vipContent.SetActive(Intent.IsVip);
        }

        private async void OnInfoClicked()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // The panel is activated before the animation is awaited, so it is visible while it
            // animates in.
            howToWinContent.SetActive(true);
            await howToWinContentAnimator.ShowAnimation();
            HowToWinOpened();
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }

        private async void OnCloseHowToWinClicked()
        {
            await howToWinContentAnimator.CloseAnimation();
            // The panel is hidden before HowToWinClosed fires.
            howToWinContent.SetActive(false);
            HowToWinClosed();
        }
    }
}
